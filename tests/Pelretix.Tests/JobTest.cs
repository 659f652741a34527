using System.Net;
using Pelretix.API;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelretix.Tests;

// Each job test gets a fresh stand-in API as the app's HTTP proxy, as the phone's proxy setting would.
public abstract class JobTest : IDisposable
{
    protected readonly ApiServer.ApiServer Server = ApiServer.ApiServer.Start();
    protected static readonly APIAgent Agent = APIAgent.CreateInstance();
    private readonly TextWriter stdout = Console.Out;
    private readonly StringWriter toasts = new StringWriter();

    protected JobTest()
    {
        WebRequest.DefaultWebProxy = new WebProxy(Server.ProxyUrl) { BypassProxyOnLocal = true };
        ApiServer.ApiServer.TrustCertificate();
        Console.SetOut(TextWriter.Synchronized(toasts));
        DataStore.Write<string>("UserId", null);
        var code = Call<AccessCode>((s, r, f) => Agent.OauthAuthorize("90001", s, r, f));
        DataStore.Write("AccessToken", Call<AccessToken>((s, r, f) => Agent.OauthAccessToken("90001", code.Code, s, r, f)).Token);
    }

    protected static string Token => DataStore.Read<string>("AccessToken");

    /// <summary>Points the app at a service that can't be reached.</summary>
    protected static void StopService() => WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Listener.FreePort());

    /// <summary>Waits for the phone's toast (the stand-in writes it to standard output) to show text.</summary>
    protected void UntilToast(string text) => Until(() =>
    {
        lock (Console.Out)
        {
            return toasts.ToString().Contains("ToastPrompt: " + text);
        }
    });

    /// <summary>Runs one APIAgent call and returns what reached requestReceived.</summary>
    protected static string Call(Action<Action, Action<string>, Action<string>> request)
    {
        var done = new TaskCompletionSource<string>();
        request(() => { }, done.SetResult, error => done.SetException(new Exception(error)));
        Assert.True(done.Task.Wait(10000), "no answer");
        return done.Task.Result;
    }

    protected static T Call<T>(Action<Action, Action<string>, Action<string>> request) => JsonUtil.Parse<T>(Call(request));

    protected static void Until(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++)
        {
            Thread.Sleep(50);
        }
        Assert.True(condition(), "condition not reached");
        // let the UI thread finish what it has queued (a page counter moves on after the list is set)
        var idle = new ManualResetEventSlim();
        UIDispatcher.BeginInvoke(idle.Set);
        Assert.True(idle.Wait(5000));
    }

    /// <summary>Signs in as LoginView does.</summary>
    protected static User SignIn(string userName)
    {
        var account = Call<Account>((s, r, f) => Agent.AccountLogin(userName, "123456", Token, s, r, f));
        DataStore.Write("UserId", account.User.UserId);
        DataStore.Write("NickName", account.User.NickName);
        return account.User;
    }

    /// <summary>The other site's sign-in page, as WebLoginRegisterView's browser follows it to connect/got_auth.</summary>
    protected static string OtherSiteAuth(string type, string account)
    {
        var request = WebRequest.CreateHttp("http://mobapi.pelretix.com/2.0/connect/auth?type=" + type + "&account=" + account + "&gender=f");
        using var response = request.GetResponse();
        return response.ResponseUri.ToString();
    }

    public void Dispose()
    {
        Console.SetOut(stdout);
        Server.Dispose();
    }
}
