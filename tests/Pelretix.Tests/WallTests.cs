/*
 * Exercises the wall features end to end through view models and direct Agent calls: launch,
 * popular and latest paging, category navigation, the followed feed, profile counters, likes,
 * image caching and failure handling. Each test leans on the inherited helpers: Call runs one
 * Agent request and returns its typed result, Until polls for asynchronous results, and
 * StopService and WebRequest.DefaultWebProxy make the network fail or come back.
 */
using System.Net;
using Pelretix.API;
using Pelretix.Cache;
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.Utils;
using Pelretix.ViewModel;
using Xunit;

namespace Pelretix.Tests;

public class WallTests : JobTest
{
    [Fact]
    public void LaunchGetsAnAccessTokenThenThePopularWall()
    {
        // Clearing the stored token makes Init fetch a new one before it loads the wall, which is
        // why Token is checked afterwards.
        DataStore.Write<string>("AccessToken", null);
        var main = new MainViewModel();
        main.Init();
        // Init answers asynchronously, so the test polls until the list arrives; 20 is one full
        // page.
        Until(() => main.PopularTwitters != null);
        Assert.False(string.IsNullOrEmpty(Token));
        Assert.Equal(20, main.PopularTwitters.Count);

        // no network at launch: the failure is shown
        StopService();
        // The token is cleared again so this launch must reach the stopped network and raise the
        // failure toast.
        DataStore.Write<string>("AccessToken", null);
        new MainViewModel().Init();
        UntilToast("网络连接失败");
    }

    [Fact]
    public void PopularWallPagesAndTellsWhenItHasNew()
    {
        // Offsets 0 and 20 page the wall: a full page of 20, then 10 left, so 30 posts in all.
        var first = Call<TwitterList>((s, r, f) => Agent.TwitterPopular(0, Token, s, r, f));
        var second = Call<TwitterList>((s, r, f) => Agent.TwitterPopular(20, Token, s, r, f));
        Assert.Equal(20, first.Data.Length);
        Assert.Equal(10, second.Data.Length);
        // The two pages must not share an id, and the most liked post of page one has at least the
        // likes of the first post on page two.
        Assert.Empty(first.Data.Select(t => t.TwitterId).Intersect(second.Data.Select(t => t.TwitterId)));
        Assert.True(int.Parse(first.Data[0].CountLike) >= int.Parse(second.Data[0].CountLike));
        // HasNew compares against a given post id: the head of page one reports "0", while the
        // head of page two lies behind it and reports "1".
        Assert.Equal("0", Call<HasNewResponse>((s, r, f) => Agent.TwitterPopularHasNew(first.Data[0].TwitterId, Token, s, r, f)).HasNew);
        Assert.Equal("1", Call<HasNewResponse>((s, r, f) => Agent.TwitterPopularHasNew(second.Data[0].TwitterId, Token, s, r, f)).HasNew);
    }

    [Fact]
    public void LatestWallIsNewestFirstAndPages()
    {
        var first = Call<TwitterList>((s, r, f) => Agent.TwitterLatest(0, Token, s, r, f));
        var second = Call<TwitterList>((s, r, f) => Agent.TwitterLatest(20, Token, s, r, f));
        // Newest first means post "30", the last of 30, heads page one.
        Assert.Equal("30", first.Data[0].TwitterId);
        Assert.True(long.Parse(first.Data[19].TwitterCreateTime) < long.Parse(second.Data[0].TwitterCreateTime));
        Assert.Equal(10, second.Data.Length);
    }

    [Fact]
    public void CategoriesLeadToSubCategoriesAndTheirItems()
    {
        var main = new MainViewModel();
        main.NavigationRoot();
        // The root list can arrive before its pictures, so the wait lasts until every entry has a
        // Pic.
        Until(() => main.NavigationList != null && main.NavigationList.All(n => !string.IsNullOrEmpty(n.Pic)));
        Assert.Equal(new[] { "衣服", "包包", "鞋子" }, main.NavigationList.Select(n => n.WordName));

        // SubCategoryView, then ItemCategoryView with the tapped child's url
        var tree = Call<NavigationTree>((s, r, f) => Agent.NavigationTree(main.NavigationList[0].Nid, Token, s, r, f));
        foreach (var child in tree.Data[0].Children)
        {
            string url = child.Info.Url;
            // The child's url carries URL-encoded JSON in its json_params value, and once decoded
            // its Title must match the child's name.
            var param = JsonUtil.Parse<UrlParams>(HttpUtility.UrlDecode(StringUtil.GetUrlParamValue(url, "json_params")));
            Assert.Equal(child.Info.WordName, param.Title);
            // Poster children load through NavigationPoster by Nid. Any other child calls the
            // method named in its params directly, page 0, limit 20.
            TwitterList items = url.Contains("navigation_poster.pelretix")
                ? Call<TwitterList>((s, r, f) => Agent.NavigationPoster(param.Nid, 0, Token, s, r, f))
                : Call<TwitterList>((s, r, f) => WebRequestHelper.DoGetRequest("https://mobapi.pelretix.com/2.0/" + param.Method,
                    new Dictionary<string, string> { { "access_token", Token }, { "attr_id", param.Params.AttrId }, { "type", param.Params.Type }, { "page", "0" }, { "limit", "20" } }, s, r, f));
            Assert.NotEmpty(items.Data);
            Assert.Contains(child.Info.WordName, items.Data[0].Content);
        }

        // the trees fail: each is asked again a few times, not without end
        using var closing = new ClosingProxy();
        // Blocking the UI dispatcher lets the root response arrive while its list waits, so only
        // the subtree requests go through the closing proxy.
        var gate = new ManualResetEventSlim();
        UIDispatcher.BeginInvoke(gate.Wait);
        main.NavigationRoot();
        Thread.Sleep(2000); // the root is answered; its list waits on the UI thread
        WebRequest.DefaultWebProxy = new WebProxy(closing.Url);
        gate.Set();
        // After three failed connections, two samples taken one second apart must match, which
        // shows the retries stop.
        Until(() => closing.Connections >= 3);
        Thread.Sleep(1000);
        int asked = closing.Connections;
        Thread.Sleep(1000);
        Assert.Equal(asked, closing.Connections);
    }

    [Fact]
    public void FollowedWallShowsPostsOfThoseIFollow()
    {
        SignIn("u1@example.com");
        var feed = Call<TwitterList>((s, r, f) => Agent.TwitterHomeFeed(0, Token, s, r, f));
        Assert.NotEmpty(feed.Data);
        // The followed feed may only hold posts by users 1, 2 and 3, and at least one of them must
        // be by user 2.
        Assert.All(feed.Data, t => Assert.Contains(t.Author.UserId, new[] { "1", "2", "3" }));
        Assert.Contains(feed.Data, t => t.Author.UserId == "2");
    }

    [Fact]
    public void MyProfileTileShowsMyCounters()
    {
        var me = SignIn("小美");
        var stats = Call<ProfileStats>((s, r, f) => Agent.ProfileStats(me.UserId, null, Token, s, r, f));
        Assert.Equal("小美", stats.Profile.Nickname);
        Assert.Equal("23", stats.Stats.FollowerNum);
        Assert.Equal("2", stats.Stats.FollowingNum);
        Assert.StartsWith("http://", stats.Profile.AvatarA);
    }

    [Fact]
    public void MyPostsAndMyLikes()
    {
        var me = SignIn("u1@example.com");
        var mine = Call<TwitterList>((s, r, f) => Agent.ProfileFeed(me.UserId, null, 0, Token, "all", "book", s, r, f));
        Assert.All(mine.Data, t => Assert.Equal(me.UserId, t.Author.UserId));
        // After post "2" is liked, the "like" feed holds exactly that post.
        Call((s, r, f) => Agent.LikeAdd("2", Token, s, r, f));
        var liked = Call<TwitterList>((s, r, f) => Agent.ProfileFeed(me.UserId, null, 0, Token, "like", null, s, r, f));
        Assert.Equal("2", Assert.Single(liked.Data).TwitterId);
    }

    [Fact]
    public void WallImagesAreCachedByUrl()
    {
        // The Guid query makes the url unique, so no earlier cache entry can answer it.
        string url = "http://img.example/pic/3_j.jpg?" + Guid.NewGuid();
        Assert.IsType<System.Windows.Media.Imaging.BitmapImage>(ImageCacher.GetCacheImage(url));
        Until(() => CacheStore.FileExists(url));
        // A relative path is not fetched, and the given fallback is returned unchanged.
        Assert.Equal("/Resource/none.png", ImageCacher.GetCacheImage("relative.png", "/Resource/none.png"));

        // two images of one url share a request (the first try failed, the second caller restarts it): each is drawn
        string shared = "http://img.example/pic/4_j.jpg?" + Guid.NewGuid();
        // The first request fails on the stopped service. After the proxy is restored, the second
        // caller restarts the shared request, and both bitmaps must load.
        StopService();
        var first = (System.Windows.Media.Imaging.BitmapImage)ImageCacher.GetCacheImage(shared);
        Thread.Sleep(1000);
        WebRequest.DefaultWebProxy = new WebProxy(Server.ProxyUrl);
        var second = (System.Windows.Media.Imaging.BitmapImage)ImageCacher.GetCacheImage(shared);
        Until(() => first.PixelWidth == 1);
        Until(() => second.PixelWidth == 1);
    }

    [Fact]
    public void AStoppedServiceReachesRequestFailedAndClearsTheFlag()
    {
        StopService();
        DataShare.Write("UserId", "1");
        var fans = new FansViewModel();
        var main = new MainViewModel();
        main.NavigationRoot();
        Until(() => !fans.isGetNew);
        // The half-second pause gives late callbacks time to set Fans or NavigationList, which
        // must both stay null.
        Thread.Sleep(500);
        Assert.Null(fans.Fans);
        Assert.Null(main.NavigationList);
    }
}
