// Plays the phone's part of the launch as far as it runs here: the stand-in API as the proxy,
// then the app's own launch code (MainViewModel.Init, then MainViewModel.NavigationRoot).
using System.Net;
using Pelretix.Data;
using Pelretix.ViewModel;

using var server = Pelretix.ApiServer.ApiServer.Start();
WebRequest.DefaultWebProxy = new WebProxy(server.ProxyUrl);
Pelretix.ApiServer.ApiServer.TrustCertificate(); // the API's urls are https

var main = new MainViewModel();
main.Init();
WaitFor(() => main.PopularTwitters != null);
Console.WriteLine("access token: " + DataStore.Read<string>("AccessToken"));
Console.WriteLine("popular posts:");
foreach (var twitter in main.PopularTwitters)
{
    Console.WriteLine($"  {twitter.TwitterId} {twitter.Author.NickName}: {twitter.Content} ({twitter.CountLike} likes)");
}

main.NavigationRoot();
WaitFor(() => main.NavigationList != null && main.NavigationList.All(n => !string.IsNullOrEmpty(n.Pic)));
Console.WriteLine("categories:");
foreach (var navigation in main.NavigationList)
{
    Console.WriteLine($"  {navigation.Nid} {navigation.WordName} {navigation.Pic}");
}

static void WaitFor(Func<bool> condition)
{
    for (int i = 0; i < 200 && !condition(); i++)
    {
        Thread.Sleep(50);
    }
}
