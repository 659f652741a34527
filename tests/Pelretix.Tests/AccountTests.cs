/*
 * Exercises APIAgent's account calls against the ApiServer that JobTest starts for each test:
 * sign-in and register errors, sign-in through another site, sign-out, linking other-site
 * accounts, editing the profile and avatar, posting with an uploaded photo, and feedback. Most
 * calls go through JobTest.Call, which waits up to ten seconds for requestReceived and parses its
 * JSON. An error such as invalid_username_password therefore arrives as a received ErrorMsg, not
 * as a failure. SignIn stores the user id for the calls that follow, and every call passes the
 * token that JobTest's constructor obtained.
 */
using System.Net;
using Pelretix.API;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Utils;
using Xunit;

namespace Pelretix.Tests;

public class AccountTests : JobTest
{
    /// <summary>
    /// Sent as the avatar. The test checks only that the upload reports code 1 and that the
    /// profile's avatar URL then contains the returned picture id.
    /// </summary>
    private static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAIAAAADCAYAAAC56t6BAAAAEUlEQVR42mP4nzbzPwgzYDAA8Y8R71NY/AUAAAAASUVORK5CYII=");

    // A JPEG header (SOI, a 336x560 SOF0, EOI): the phone uploads JPEG.
    private static readonly byte[] Jpeg = Convert.FromBase64String("/9j/wAARCAIwAVADASIAAhEBAxEB/9k=");

    [Fact]
    public void SignInAndRegisterAnswerTheErrorsThePageNames()
    {
        // A wrong password is an answer, not a failure: Call parses the received body as ErrorMsg,
        // and its Error names the reason.
        var wrong = Call<ErrorMsg>((s, r, f) => Agent.AccountLogin("u1@example.com", "bad", Token, s, r, f));
        Assert.Equal("invalid_username_password", wrong.Error);
        // SignIn logs in with the password 123456 and returns the account's user.
        Assert.Equal("小美", SignIn("u1@example.com").NickName);

        // Each rejection gives its own error code: an email already in use, a nickname already
        // taken, and the nickname "a!".
        Assert.Equal("email_not_available", Call<ErrorMsg>((s, r, f) => Agent.AccountRegister("u2@example.com", "新人", "pw", Token, s, r, f)).Error);
        Assert.Equal("nickname_not_available", Call<ErrorMsg>((s, r, f) => Agent.AccountRegister("new@example.com", "阿紫", "pw", Token, s, r, f)).Error);
        Assert.Equal("invalid_nickname", Call<ErrorMsg>((s, r, f) => Agent.AccountRegister("new@example.com", "a!", "pw", Token, s, r, f)).Error);
        // With a free email and nickname the same call succeeds, and the new password then signs
        // in at once.
        var account = Call<Account>((s, r, f) => Agent.AccountRegister("new@example.com", "新人", "pw", Token, s, r, f));
        Assert.Equal("新人", account.User.NickName);
        Assert.Equal("新人", Call<Account>((s, r, f) => Agent.AccountLogin("new@example.com", "pw", Token, s, r, f)).User.NickName);

        // the password goes only to a service that shows a trusted certificate
        ServicePointManager.ServerCertificateValidationCallback = null;
        WebRequest.DefaultWebProxy = new WebProxy("http://localhost:" + Server.Port); // a connection of its own
        // Call turns requestFailed into a faulted task, and waiting on that task throws. ThrowsAny
        // therefore passes only if the login never reaches requestReceived.
        Assert.ThrowsAny<Exception>(() => Call((s, r, f) => Agent.AccountLogin("new@example.com", "pw", Token, s, r, f)));
    }

    [Fact]
    public void OtherSiteSignInRegistersThenLogsInAndBinds()
    {
        // OtherSiteAuth follows the other site's redirects and returns the final URL. Its query
        // carries isNewUser, gender, type and auth, which the app reads from connect/got_auth.
        string gotAuth = OtherSiteAuth("weibo", "w1");
        Assert.Contains("connect/got_auth", gotAuth);
        Assert.Equal("1", gotAuth.GetUrlParamValue("isNewUser"));
        Assert.Equal("f", gotAuth.GetUrlParamValue("gender"));
        string type = gotAuth.GetUrlParamValue("type"), auth = gotAuth.GetUrlParamValue("auth");

        // NoBindAccountView: register, then log in
        var registered = Call<Account>((s, r, f) => Agent.ConnectRegister(type, auth, Token, s, r, f));
        // Registering and then logging in with the same type and auth give the same user id.
        var loggedIn = Call<Account>((s, r, f) => Agent.ConnectLogin(type, auth, Token, s, r, f));
        Assert.Equal(registered.User.UserId, loggedIn.User.UserId);
        // Once the weibo account is registered, a fresh auth for it reports isNewUser 0.
        Assert.Equal("0", OtherSiteAuth("weibo", "w1").GetUrlParamValue("isNewUser"));
        Assert.Equal("invalid_auth", Call<ErrorMsg>((s, r, f) => Agent.ConnectLogin(type, "nope", Token, s, r, f)).Error);

        // BindAccountView: bind another site account to an existing account
        string other = OtherSiteAuth("qzone", "q1").GetUrlParamValue("auth");
        // Binding needs the existing account's email and password. A wrong password is refused,
        // and the right one binds the qzone account to u2. A second bind of it to u3 is refused,
        // and logging in with it afterwards yields u2's nickname.
        Assert.Equal("invalid_username_password", Call<ErrorMsg>((s, r, f) => Agent.ConnectBind("qzone", other, "u2@example.com", "bad", Token, s, r, f)).Error);
        Assert.Equal("绑定成功", Call<ErrorMsg>((s, r, f) => Agent.ConnectBind("qzone", other, "u2@example.com", "123456", Token, s, r, f)).Message);
        Assert.Equal("bound_to_another_account", Call<ErrorMsg>((s, r, f) => Agent.ConnectBind("qzone", other, "u3@example.com", "123456", Token, s, r, f)).Error);
        Assert.Equal("阿紫", Call<Account>((s, r, f) => Agent.ConnectLogin("qzone", other, Token, s, r, f)).User.NickName);
    }

    [Fact]
    public void SignOutEndsTheSignedInCalls()
    {
        SignIn("u1@example.com");
        // While signed in, the home feed has items. After logout the same token is answered with
        // not_logged_in.
        Assert.NotEmpty(Call<TwitterList>((s, r, f) => Agent.TwitterHomeFeed(0, Token, s, r, f)).Data);
        Call((s, r, f) => Agent.AccountLogout(Token, s, r, f));
        Assert.Equal("not_logged_in", Call<ErrorMsg>((s, r, f) => Agent.TwitterHomeFeed(0, Token, s, r, f)).Error);
    }

    [Fact]
    public void LinkedAccountsBindShareAndUnbind()
    {
        SignIn("u1@example.com");
        Assert.Equal("0", Call<ConnectStats>((s, r, f) => Agent.ConnectStatus(Token, s, r, f)).Status.Weibo);
        // Sharing to weibo fails with not_connected until the weibo account is bound.
        Assert.Equal("not_connected", Call<ErrorMsg>((s, r, f) => Agent.ConnectShare("weibo", "1", Token, "", "", s, r, f)).Error);
        string auth = OtherSiteAuth("weibo", "mine").GetUrlParamValue("auth");
        // An empty email and password bind the other site's account to the account already signed
        // in. The Weibo status string goes from 0 to 1, then back to 0 after unbinding.
        Assert.Equal("绑定成功", Call<ErrorMsg>((s, r, f) => Agent.ConnectBind("weibo", auth, "", "", Token, s, r, f)).Message);
        Assert.Equal("1", Call<ConnectStats>((s, r, f) => Agent.ConnectStatus(Token, s, r, f)).Status.Weibo);
        Assert.Equal("分享成功", Call<ErrorMsg>((s, r, f) => Agent.ConnectShare("weibo", "1", Token, "", "", s, r, f)).Message);
        Assert.Equal("解除绑定成功", Call<ErrorMsg>((s, r, f) => Agent.ConnectUnBind("weibo", Token, s, r, f)).Message);
        Assert.Equal("0", Call<ConnectStats>((s, r, f) => Agent.ConnectStatus(Token, s, r, f)).Status.Weibo);
    }

    [Fact]
    public void EditMyProfileAndAvatar()
    {
        var me = SignIn("u1@example.com");
        // Taking another user's nickname is refused. A free nickname is saved together with the
        // about-me text.
        Assert.Equal("nickname_not_available", Call<ErrorMsg>((s, r, f) => Agent.AccountEdit("阿紫", "", Token, s, r, f)).Error);
        Assert.Equal("修改成功", Call<ErrorMsg>((s, r, f) => Agent.AccountEdit("小美美", "每天都开心", Token, s, r, f)).Message);

        var upload = new TaskCompletionSource<string>();
        // The upload takes its own callbacks rather than Call. A failure completes the task with
        // null instead of faulting it.
        Agent.AccountUploadAvatar(Png, Token, () => { }, upload.SetResult, e => upload.SetResult(null));
        Assert.True(upload.Task.Wait(10000));
        var uploaded = JsonUtil.Parse<UploadResponse>(upload.Task.Result);
        Assert.Equal("1", uploaded.Code);

        // The profile read back by user id shows the new nickname, the about-me text and an avatar
        // URL that holds the uploaded picture id.
        var profile = Call<ProfileStats>((s, r, f) => Agent.ProfileStats(me.UserId, null, Token, s, r, f)).Profile;
        Assert.Equal("小美美", profile.Nickname);
        Assert.Equal("每天都开心", profile.AboutMe);
        Assert.Contains(uploaded.PictureId, profile.AvatarA);
    }

    [Fact]
    public void NewShareUploadsThePhotoAndPosts()
    {
        var me = SignIn("u1@example.com");
        Assert.Equal("0", Call<ConnectStats>((s, r, f) => Agent.ConnectStatus(Token, s, r, f)).Status.Qzone);
        var upload = new TaskCompletionSource<string>();
        Agent.PictureUpload(Jpeg, Token, () => { }, upload.SetResult, e => upload.SetResult(null));
        Assert.True(upload.Task.Wait(10000));
        var picture = JsonUtil.Parse<UploadResponse>(upload.Task.Result);
        Assert.Equal("1", picture.Code);

        // The post refers to the photo only by the picture id the upload returned.
        Assert.Equal("发布成功", Call<ErrorMsg>((s, r, f) => Agent.TwitterAdd("新裙子", me.UserId, picture.PictureId, "weibo", Token, s, r, f)).Message);
        // TwitterLatest lists newest first, so item 0 is the post just made.
        var latest = Call<TwitterList>((s, r, f) => Agent.TwitterLatest(0, Token, s, r, f)).Data[0];
        Assert.Equal("新裙子", latest.Content);
        // The width and height, as strings, come from the JPEG header uploaded above.
        Assert.Equal(("336", "560"), (latest.PicWidth, latest.PicHeight));
        // The picture URL serves back exactly the uploaded bytes.
        Assert.Equal(Jpeg, new WebClient().DownloadData(latest.JPicUrl));
    }

    [Fact]
    public void FeedbackIsSent()
    {
        // The text holds an ampersand, so it is URL-encoded before the call. Only a non-null
        // message is checked.
        Assert.NotNull(Call<ErrorMsg>((s, r, f) => Agent.ActivityOpinion(HttpUtility.UrlEncode("很好用 & 谢谢"), Token, s, r, f)).Message);
    }
}
