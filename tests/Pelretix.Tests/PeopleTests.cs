/*
 * Tests item and people pages against the API server. It covers an item's replies, likes and
 * shares, another user's profile and follow state, and posts that mention the signed-in user. It
 * also covers the fans, following and liked-items view models. Direct calls go through
 * JobTest.Call. The view models are created after the user to show is written into DataShare, and
 * are polled with Until until their lists load.
 */
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.ViewModel;
using Xunit;

namespace Pelretix.Tests;

public class PeopleTests : JobTest
{
    [Fact]
    public void ItemPageShowsRepliesLikesRepliesAndShares()
    {
        SignIn("u1@example.com");
        // Item 2 starts unliked, so the like below can be seen to flip BeautyMe and raise the
        // count by one.
        var item = Call<TwitterList>((s, r, f) => Agent.TwitterShow("2", Token, s, r, f)).Data[0];
        Assert.False(item.BeautyMe);
        Assert.True(new Uri(item.Goods.GoodsUrl, UriKind.Absolute).IsAbsoluteUri);
        // Replies page by offset: item 1 has 22, with 20 at offset 0 and the remaining 2 at offset
        // 20.
        Assert.Equal(20, Call<TwitterList>((s, r, f) => Agent.TwitterReplyAll("1", 0, Token, s, r, f)).Data.Length);
        Assert.Equal(2, Call<TwitterList>((s, r, f) => Agent.TwitterReplyAll("1", 20, Token, s, r, f)).Data.Length);

        Call((s, r, f) => Agent.LikeAdd("2", Token, s, r, f));
        var liked = Call<TwitterList>((s, r, f) => Agent.TwitterShow("2", Token, s, r, f)).Data[0];
        Assert.True(liked.BeautyMe);
        Assert.Equal(int.Parse(item.CountLike) + 1, int.Parse(liked.CountLike));
        Call((s, r, f) => Agent.LikeDelete("2", Token, s, r, f));
        Assert.False(Call<TwitterList>((s, r, f) => Agent.TwitterShow("2", Token, s, r, f)).Data[0].BeautyMe);

        // The reply names the item's author and id. It then comes first in item 2's replies, with
        // the signed-in nickname.
        Assert.Equal("回复成功", Call<ErrorMsg>((s, r, f) => Agent.TwitterReply("真好看", item.Author.UserId, item.TwitterId, Token, s, r, f)).Message);
        var reply = Call<TwitterList>((s, r, f) => Agent.TwitterReplyAll("2", 0, Token, s, r, f)).Data[0];
        Assert.Equal(("真好看", "小美"), (reply.Content, reply.Author.NickName));
        // Sharing to qzone without a bound account gives not_connected.
        Assert.Equal("not_connected", Call<ErrorMsg>((s, r, f) => Agent.ConnectShare("qzone", "2", Token, "", "", s, r, f)).Error);
    }

    [Fact]
    public void HerProfileFollowAndHerWalls()
    {
        SignIn("u1@example.com");
        var her = Call<ProfileStats>((s, r, f) => Agent.ProfileStats(null, "Lily", Token, s, r, f));
        // Followed is the string true or false, not a bool.
        Assert.Equal("false", her.Followed);
        Call((s, r, f) => Agent.FollowAdd(her.Profile.UserId, Token, s, r, f));
        Assert.Equal("true", Call<ProfileStats>((s, r, f) => Agent.ProfileStats(null, "Lily", Token, s, r, f)).Followed);
        Call((s, r, f) => Agent.FollowDelete(her.Profile.UserId, Token, s, r, f));
        Assert.Equal("false", Call<ProfileStats>((s, r, f) => Agent.ProfileStats(null, "Lily", Token, s, r, f)).Followed);

        // Every post on Lily's own wall has her as author, and her like wall is empty.
        var posts = Call<TwitterList>((s, r, f) => Agent.ProfileFeed(null, "Lily", 0, Token, "all", "book", s, r, f));
        Assert.All(posts.Data, t => Assert.Equal("Lily", t.Author.NickName));
        var likes = Call<TwitterList>((s, r, f) => Agent.ProfileFeed(null, "Lily", 0, Token, "like", null, s, r, f));
        Assert.Empty(likes.Data);
    }

    [Fact]
    public void PostsThatAtMeReachMe()
    {
        SignIn("u1@example.com");
        // A post with no picture or share site that mentions @Lily appears in her at-me list once
        // she signs in.
        Assert.Equal("发布成功", Call<ErrorMsg>((s, r, f) => Agent.TwitterAdd("@Lily 周末见", null, null, null, Token, s, r, f)).Message);
        SignIn("Lily");
        var atme = Call<TwitterList>((s, r, f) => Agent.TwitterAtme(0, Token, s, r, f));
        Assert.Equal("@Lily 周末见", Assert.Single(atme.Data).Content);
        // The create time converts to 刚刚, the text that the 1 and 59 second cases give, so the
        // post is under a minute old.
        Assert.Equal("刚刚", new Converters.TwitterCreateTime2String().Convert(atme.Data[0].TwitterCreateTime, null, null, null));
    }

    [Fact]
    public void FansPageByPageThenFollowOne()
    {
        // The fans view model reads whose fans to list from DataShare. The signed-in user's own id
        // gives the own-fans title.
        DataShare.Write("UserId", SignIn("u1@example.com").UserId);
        var fans = new FansViewModel();
        Until(() => fans.Fans != null && !fans.isGetNew);
        Assert.Equal("我的粉丝", fans.Title);
        Assert.Equal(20, fans.Fans.Count);
        fans.GetFollowFollowers();
        // A second call loads the next page: 3 more fans after the first 20.
        Until(() => fans.Fans.Count == 23);
        string fan = fans.Fans.First(u => u.FollowStatus == "0").UserId;
        // Following back a fan whose status was 0 turns it to 1 in the list.
        fans.FollowAdd(fan);
        Until(() => fans.Fans.First(u => u.UserId == fan).FollowStatus == "1");
    }

    [Fact]
    public void FollowingListThenUnfollow()
    {
        DataShare.Write("UserId", SignIn("u1@example.com").UserId);
        var following = new FollowingListViewModel();
        // The load is started by hand from offset 0.
        following.offset = 0;
        following.GetFollowFollowing();
        Until(() => following.Followers != null);
        Assert.All(following.Followers, u => Assert.Equal("1", u.FollowStatus));
        // Unfollowing user 2 sets the first entry's FollowStatus to 0 without removing it. On the
        // server the following count drops to 1 of the 2 listed.
        following.FollowDelete("2");
        Until(() => following.Followers[0].FollowStatus == "0");
        // the page's load is the only one: each user once, and the next page starts at 20
        Assert.Equal(new[] { "阿紫", "糖糖" }, following.Followers.Select(u => u.NickName));
        Assert.Equal(20, following.offset);
        Assert.Equal("1", Call<ProfileStats>((s, r, f) => Agent.ProfileStats("1", null, Token, s, r, f)).Stats.FollowingNum);
    }

    [Fact]
    public void SmallHeartsListHerLikedItems()
    {
        SignIn("u1@example.com");
        // User 5 is not the signed-in user, so the title is the third-person one.
        DataShare.Write("UserId", "5");
        var hearts = new SmallHeartViewModel();
        Until(() => hearts.LikedData != null);
        Assert.Equal("她的小红心", hearts.Title);
        // Each liked item carries its post, whose TwitterId matches the item's.
        Assert.All(hearts.LikedData, item => Assert.Equal(item.TwitterId, item.TwitterInfo.TwitterId));
        Assert.Equal(20, hearts.LikedData.Count);
        hearts.LikeGetLikedList();
        Until(() => hearts.LikedData.Count > 20);
        // After two pages the list holds every liked item: its count equals HeartNum in user 5's
        // stats.
        Assert.Equal(Call<ProfileStats>((s, r, f) => Agent.ProfileStats("5", null, Token, s, r, f)).Stats.HeartNum, hearts.LikedData.Count.ToString());
    }
}
