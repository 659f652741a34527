/*
 * Tests the private-message and search view models against the API server. Constructing each view
 * model here starts its load, so each test polls with Until until the list shows. DataShare holds
 * the other user or the keyword that a view model reads when created.
 */
using Pelretix.Data;
using Pelretix.Model;
using Pelretix.ViewModel;
using Xunit;

namespace Pelretix.Tests;

public class MessageTests : JobTest
{
    [Fact]
    public void MessageListThenDeleteAConversation()
    {
        SignIn("u1@example.com");
        var list = new PrivateMessageListViewModel();
        // isGetNew being false means the first load has finished.
        Until(() => list.Messages != null && !list.isGetNew);
        Assert.Equal(new[] { "Lily", "糖糖", "阿紫" }, list.Messages.Select(m => m.FromNickname));
        // Deleting the conversation with user 3 removes it from the list and from the server's
        // next reply.
        list.PrivateMsgDeleteMsg("3");
        Until(() => list.Messages.Count == 2);
        var again = Call<PrivateMessages>((s, r, f) => Agent.PrivateMsgList(0, Token, s, r, f));
        Assert.DoesNotContain(again.PrivateMsg, m => m.FromUserId == "3");
    }

    [Fact]
    public void ConversationLoadsThenSendReloadsIt()
    {
        SignIn("u1@example.com");
        // The conversation view model reads the other user from DataShare, so these are written
        // before it is created.
        DataShare.Write("UserId", "2");
        DataShare.Write("NickName", "阿紫");
        var talk = new PrivateTalkMessageViewModel();
        Until(() => talk.Messages.Count == 2);
        Assert.Equal(new[] { "你好呀", "你好" }, talk.Messages.Select(m => m.MessageContent));
        Assert.Equal("阿紫", talk.Messages[0].FromNickname);
        talk.PrivateMsgSend(new PrivateMessage { ToUserId = "2", MessageContent = "明天见" });
        Until(() => talk.Messages.Count == 3);
        Assert.Equal(("明天见", "小美"), (talk.Messages[2].MessageContent, talk.Messages[2].FromNickname));

        // With the service unreachable, a send reports the failure as a toast.
        StopService();
        talk.PrivateMsgSend(new PrivateMessage { ToUserId = "2", MessageContent = "在吗" });
        UntilToast("网络连接失败");
    }

    [Fact]
    public void SearchSuggestsWordsThenFindsGoodsAndUsers()
    {
        var words = Call<SearchRecommends>((s, r, f) => Agent.SearchRecommend(Token, s, r, f));
        string word = words.Groups[0].Words[0].Title;
        var goods = Call<TwitterList>((s, r, f) => Agent.SearchTwitter(word, 0, Token, s, r, f));
        Assert.NotEmpty(goods.Data);
        // Each result holds the word in its content or its goods title.
        Assert.All(goods.Data, t => Assert.Contains(word, t.Content + t.Goods?.GoodsTitle));

        DataShare.Write("Keyword", "粉丝");
        var users = new SearchUserResultViewModel();
        Until(() => users.Users != null && !users.isSearching);
        Assert.Equal(("粉丝", 20), (users.Title, users.Users.Count));
        users.SearchUser();
        // A second SearchUser call adds the next page: 2 more users, 22 in all.
        Until(() => users.Users.Count == 22);
    }
}
