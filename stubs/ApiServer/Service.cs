/*
 * The stand-in service's state and answers (see ApiServer.cs): users, posts with pictures, goods
 * and replies, likes, follows, private messages, linked accounts and the category tree, all in
 * memory and seeded at start. Every answer is computed from the request and that state; API
 * errors come back as 200 replies with error, error_code and message, as the app expects.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using MetadataExtractor;
using MetadataExtractor.Formats.FileType;
using MetadataExtractor.Formats.Jpeg;
using MetadataExtractor.Formats.Png;

namespace Pelretix.ApiServer;

internal sealed class Service
{
    private const string Img = "http://img.example/";
    private static readonly string[] ConnectTypes = { "weibo", "qzone", "mtaobao", "txweibo", "mtaobao_client" };

    private sealed class UserRec
    {
        public string Id, Nickname, Email, Password, AboutMe, Birthday, Avatar;
        public readonly Dictionary<string, string> Connections = new Dictionary<string, string>();
    }

    private sealed class PostRec
    {
        public string Id, AuthorId, Content, Picture, Nid, SourceId, GoodsTitle, GoodsPrice;
        public int Width, Height;
        public DateTime Created;
        public readonly HashSet<string> Likers = new HashSet<string>();
        public readonly List<ReplyRec> Replies = new List<ReplyRec>();
    }

    private sealed class ReplyRec
    {
        public string Id, AuthorId, Content, Source;
        public DateTime Created;
    }

    private sealed class MessageRec
    {
        public string Id, From, To, Content;
        public DateTime Time;
        public readonly HashSet<string> DeletedFor = new HashSet<string>();
    }

    private sealed class NavRec
    {
        public string Nid, Name, ParentNid, Method;
    }

    /// <summary>An uploaded picture, its type and size as read from the image itself.</summary>
    public sealed class PictureRec
    {
        public byte[] Bytes;
        public string ContentType;
        public int Width, Height;
    }

    private readonly List<UserRec> users = new List<UserRec>();
    private readonly List<PostRec> posts = new List<PostRec>();
    private readonly HashSet<(string Follower, string Followee)> follows = new HashSet<(string, string)>();
    private readonly List<MessageRec> messages = new List<MessageRec>();
    private readonly List<NavRec> navigation = new List<NavRec>();
    private readonly HashSet<string> codes = new HashSet<string>();
    private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
    private readonly Dictionary<string, (string Type, string Account)> auths = new Dictionary<string, (string, string)>();
    private readonly Dictionary<string, PictureRec> pictures = new Dictionary<string, PictureRec>();
    private readonly List<string> opinions = new List<string>();
    private int nextId = 1000;

    public Service()
    {
        DateTime now = DateTime.UtcNow;
        string[] names = { "小美", "阿紫", "糖糖", "Lily" };
        for (int i = 1; i <= 26; i++)
        {
            string name = i <= names.Length ? names[i - 1] : "粉丝" + (i - names.Length);
            users.Add(new UserRec { Id = i.ToString(), Nickname = name, Email = "u" + i + "@example.com", Password = "123456",
                AboutMe = "爱逛街的" + name, Birthday = "1990-5-" + (i % 28 + 1), Avatar = Img + "avatar/" + i });
            if (i > names.Length)
            {
                follows.Add((i.ToString(), "1"));
            }
        }
        follows.Add(("1", "2"));
        follows.Add(("1", "3"));
        follows.Add(("2", "1"));

        foreach (var (nid, name, parent, method) in new[]
        {
            ("1", "衣服", null, null), ("11", "连衣裙", "1", "twitter/attr_list"), ("12", "外套", "1", "navigation/poster"),
            ("2", "包包", null, null), ("21", "单肩包", "2", "twitter/attr_list"), ("22", "双肩包", "2", "navigation/poster"),
            ("3", "鞋子", null, null), ("31", "高跟鞋", "3", "twitter/attr_list"), ("32", "平底鞋", "3", "navigation/poster"),
        })
        {
            navigation.Add(new NavRec { Nid = nid, Name = name, ParentNid = parent, Method = method });
        }

        string[] leaves = navigation.Where(n => n.ParentNid != null).Select(n => n.Nid).ToArray();
        for (int i = 1; i <= 30; i++)
        {
            NavRec leaf = navigation.First(n => n.Nid == leaves[i % leaves.Length]);
            var post = new PostRec
            {
                Id = i.ToString(), AuthorId = ((i - 1) % 4 + 1).ToString(), Content = "今天的" + leaf.Name + "搭配 #" + i,
                Picture = Img + "pic/" + i, Width = 400 + i * 10, Height = 500 + (i % 5) * 60, Nid = leaf.Nid,
                Created = now.AddMinutes(-10 * (31 - i)), SourceId = i > 25 ? (i - 20).ToString() : null,
                GoodsTitle = i % 2 == 0 ? "新款" + leaf.Name : null, GoodsPrice = (59 + i * 10) + ".00",
            };
            for (int f = 0; f < (i * 7) % 13; f++)
            {
                post.Likers.Add((5 + f).ToString());
            }
            posts.Add(post);
        }
        for (int r = 0; r < 22; r++)
        {
            posts[0].Replies.Add(new ReplyRec { Id = "r" + r, AuthorId = (5 + r).ToString(), Content = "好看! " + r,
                Source = r == 0 ? "taobao" : "feed", Created = now.AddMinutes(-200 + r) });
        }

        AddMessage("2", "1", "你好呀", now.AddMinutes(-20));
        AddMessage("1", "2", "你好", now.AddMinutes(-10));
        AddMessage("3", "1", "在吗", now.AddMinutes(-5));
        AddMessage("4", "1", "周末逛街吗", now.AddMinutes(-3));
    }

    private void AddMessage(string from, string to, string content, DateTime time)
    {
        messages.Add(new MessageRec { Id = "m" + (nextId++), From = from, To = to, Content = content, Time = time });
    }

    public PictureRec Picture(string path)
    {
        lock (this)
        {
            Match upload = Regex.Match(path ?? "", @"^/upload/(p\d+)");
            PictureRec picture;
            return upload.Success && pictures.TryGetValue(upload.Groups[1].Value, out picture) ? picture : null;
        }
    }

    /// <summary>The third-party sign-in page: a form for the other site's account, then on to got_auth.</summary>
    public string AuthPage(string method, string host, Dictionary<string, string> p, out string redirect)
    {
        lock (this)
        {
            redirect = null;
            if (method == "connect/got_auth")
            {
                return "<html><body>授权成功</body></html>";
            }
            string type = Get(p, "type");
            string account = Get(p, "account");
            if (string.IsNullOrEmpty(account))
            {
                return "<html><body><form action=\"auth\" method=\"get\">" +
                    "<input type=\"hidden\" name=\"type\" value=\"" + System.Net.WebUtility.HtmlEncode(type) + "\"/>" +
                    "<input name=\"account\"/><select name=\"gender\"><option value=\"f\">女</option><option value=\"m\">男</option></select>" +
                    "<button type=\"submit\">授权</button></form></body></html>";
            }
            string auth = "a" + Guid.NewGuid().ToString("N");
            auths[auth] = (type, account);
            bool isNew = BoundUser(type, account) == null;
            redirect = "http://" + host + "/2.0/connect/got_auth?auth=" + auth + "&type=" + Uri.EscapeDataString(type)
                + "&isNewUser=" + (isNew ? "1" : "0") + "&gender=" + (Get(p, "gender") ?? "f");
            return null;
        }
    }

    public string Handle(string method, Dictionary<string, string> p, List<byte[]> uploads, out int status)
    {
        lock (this)
        {
            status = 200;
            object reply = Answer(method, p, uploads);
            if (reply == null)
            {
                status = 404;
                reply = Error("unknown_method", "40400", "没有这个接口");
            }
            return JsonSerializer.Serialize(reply);
        }
    }

    private object Answer(string method, Dictionary<string, string> p, List<byte[]> uploads)
    {
        if (method == "oauth/authorize")
        {
            if (Get(p, "response_type") != "code" || string.IsNullOrEmpty(Get(p, "client_id")))
            {
                return Error("invalid_request", "40001", "参数错误");
            }
            string code = "c" + Guid.NewGuid().ToString("N");
            codes.Add(code);
            return new { code, expiration = "600" };
        }
        if (method == "oauth/access_token")
        {
            if (Get(p, "grant_type") != "authorization_code" || !codes.Remove(Get(p, "code") ?? ""))
            {
                return Error("invalid_code", "40002", "授权码无效");
            }
            string token = "t" + Guid.NewGuid().ToString("N");
            sessions[token] = null;
            return new { access_token = token, expiration = "86400" };
        }

        string accessToken = Get(p, "access_token") ?? "";
        if (!sessions.ContainsKey(accessToken))
        {
            return Error("invalid_access_token", "40003", "access_token 无效");
        }
        UserRec me = User(sessions[accessToken]);
        int offset = Int(p, "offset", 0), limit = Int(p, "limit", 20);
        if (p.ContainsKey("page"))
        {
            offset = Int(p, "page", 0) * limit;
        }

        switch (method)
        {
            case "twitter/popular":
                return Posts(Popular(), offset, limit, me);
            case "twitter/popular_has_new":
                return new { has_new = Popular().First().Id == Get(p, "first_twitter_id") ? "0" : "1" };
            case "twitter/latest":
                return Posts(Walls().OrderByDescending(t => t.Created), offset, limit, me);
            case "twitter/show":
                string[] tids = (Get(p, "tids") ?? "").Split(',');
                return Posts(posts.Where(t => tids.Contains(t.Id)), 0, tids.Length, me);
            case "twitter/reply_all":
            case "twitter/reply_feed":
            case "twitter/reply_taobao":
                PostRec replied = Post(Get(p, "twitter_id"));
                if (replied == null)
                {
                    return Error("invalid_twitter", "40004", "分享不存在");
                }
                string source = method == "twitter/reply_all" ? null : method.Substring("twitter/reply_".Length);
                return new
                {
                    message = "",
                    data = replied.Replies.Where(r => source == null || r.Source == source).OrderByDescending(r => r.Created)
                        .Skip(offset).Take(limit).Select(r => new Dictionary<string, object>
                        {
                            { "twitter_id", r.Id }, { "twitter_create_time", Age(r.Created) }, { "twitter_author_uid", r.AuthorId },
                            { "author", UserJson(User(r.AuthorId), me) }, { "content", r.Content },
                        }).ToArray(),
                };
            case "category/list_catalog":
                return new
                {
                    data = navigation.Where(n => n.ParentNid == null).Select(root => new
                    {
                        title = root.Name, category_id = root.Nid, method = "category/feed", @params = new { category_id = root.Nid },
                        catalog = navigation.Where(n => n.ParentNid == root.Nid).Select(n => new
                        {
                            pic = NavPic(n.Nid), title = n.Name, type = "attr", method = "category/feed",
                            @params = new { category_id = n.Nid }, is_hot = "0", url = NavUrl(n),
                        }).ToArray(),
                    }).ToArray(),
                };
            case "category/feed":
                string category = Get(p, "category_id");
                return Posts(Order(Walls().Where(t => t.Nid != null && (t.Nid == category || Nav(t.Nid).ParentNid == category)),
                    Get(p, "type")), offset, limit, me);
            case "navigation/root":
                return new { data = navigation.Where(n => n.ParentNid == null).Select(n => NavJson(n, null)).ToArray() };
            case "navigation/tree":
                NavRec branch = Nav(Get(p, "nid"));
                return new
                {
                    r = "",
                    data = branch == null ? new object[0] : new object[]
                    {
                        new
                        {
                            info = NavJson(branch, null),
                            children = navigation.Where(n => n.ParentNid == branch.Nid)
                                .Select(n => new { info = NavJson(n, NavPic(n.Nid)), children = new object[0] }).ToArray(),
                        },
                    },
                };
            case "navigation/poster":
                return Posts(Walls().Where(t => t.Nid == Get(p, "nid")).OrderByDescending(t => t.Created), offset, limit, me);
            case "twitter/attr_list":
                return Posts(Order(Walls().Where(t => t.Nid == Get(p, "attr_id")), Get(p, "type")), offset, limit, me);
            case "profile/stats":
                UserRec shown = Profiled(p);
                if (shown == null)
                {
                    return Error("user_not_exist", "40005", "用户不存在");
                }
                return new Dictionary<string, object>
                {
                    { "profile", ProfileJson(shown) },
                    { "stats", new Dictionary<string, string>
                        {
                            { "user_id", shown.Id },
                            { "twitter_num", posts.Count(t => t.AuthorId == shown.Id).ToString() },
                            { "following_num", follows.Count(f => f.Follower == shown.Id).ToString() },
                            { "follower_num", follows.Count(f => f.Followee == shown.Id).ToString() },
                            { "heart_num", posts.Count(t => t.Likers.Contains(shown.Id)).ToString() },
                            { "like_num", posts.Where(t => t.AuthorId == shown.Id).Sum(t => t.Likers.Count).ToString() },
                            { "message_num", messages.Count(m => m.To == shown.Id).ToString() },
                        }
                    },
                    { "followed", (me != null && follows.Contains((me.Id, shown.Id))) ? "true" : "false" },
                    { "beFollowed", (me != null && follows.Contains((shown.Id, me.Id))) ? "true" : "false" },
                };
            case "profile/feed":
                UserRec owner = Profiled(p);
                if (owner == null)
                {
                    return Error("user_not_exist", "40005", "用户不存在");
                }
                IEnumerable<PostRec> feed = Get(p, "type") == "like"
                    ? Walls().Where(t => t.Likers.Contains(owner.Id)) : Walls().Where(t => t.AuthorId == owner.Id);
                return Posts(feed.OrderByDescending(t => t.Created), offset, limit, me);
            case "like/get_liked_list":
                UserRec liker = User(Get(p, "user_id"));
                return new
                {
                    likedData = Walls().Where(t => liker != null && t.Likers.Contains(liker.Id)).OrderByDescending(t => t.Created)
                        .Skip(offset).Take(limit).Select(t => new Dictionary<string, object>
                        {
                            { "twitter_id", t.Id }, { "user_id", liker.Id }, { "update_time", Age(t.Created) },
                            { "nickname", User(t.AuthorId).Nickname }, { "pic_url", t.Picture + "_j.jpg" },
                            { "twitter_info", PostJson(t, me, true) },
                        }).ToArray(),
                };
            case "search/recommend":
                // each root category a group, its children the words; the most liked child is the hot one
                return new
                {
                    r = "",
                    groups = navigation.Where(n => n.ParentNid == null).Select(root =>
                    {
                        var children = navigation.Where(n => n.ParentNid == root.Nid).ToList();
                        NavRec hot = children.OrderByDescending(n => posts.Where(t => t.Nid == n.Nid).Sum(t => t.Likers.Count)).First();
                        return new { title = root.Name, words = children.Select(n => new { title = n.Name, color = n == hot ? "#ff6699" : "#666666" }).ToArray() };
                    }).ToArray(),
                };
            case "search/twitter":
                string keyword = Get(p, "keyword") ?? "";
                return Posts(Walls().Where(t => (Get(p, "filter") != "goods" || t.GoodsTitle != null)
                    && (t.Content.Contains(keyword) || (t.GoodsTitle ?? "").Contains(keyword))).OrderByDescending(t => t.Likers.Count), offset, limit, me);
            case "search/user":
                return new { users = users.Where(u => u.Nickname.Contains(Get(p, "keyword") ?? "")).Skip(offset).Take(limit).Select(u => UserJson(u, me)).ToArray() };
            case "follow/followers":
            case "follow/following":
                string whose = Get(p, "user_id");
                var related = method == "follow/followers"
                    ? follows.Where(f => f.Followee == whose).Select(f => f.Follower) : follows.Where(f => f.Follower == whose).Select(f => f.Followee);
                var relatedUsers = related.Select(User).Where(u => u != null).OrderBy(u => int.Parse(u.Id)).ToList();
                return new { count = relatedUsers.Count, users = relatedUsers.Skip(offset).Take(limit).Select(u => UserJson(u, me)).ToArray() };
            case "activity/opinion":
                opinions.Add(Get(p, "text"));
                return new { message = "感谢您的反馈" };
            case "account/login":
                UserRec signedIn = Credentials(p);
                if (signedIn == null)
                {
                    return Error("invalid_username_password", "40010", "用户名或密码错误");
                }
                sessions[accessToken] = signedIn.Id;
                return new { message = "登录成功", user = UserJson(signedIn, signedIn) };
            case "account/register":
                string email = Get(p, "email") ?? "", nickname = Get(p, "nickname") ?? "";
                if (users.Any(u => u.Email == email))
                {
                    return Error("email_not_available", "40011", "邮箱已被使用");
                }
                object badName = CheckNickname(nickname, null);
                if (badName != null)
                {
                    return badName;
                }
                UserRec created = NewUser(nickname, email, Get(p, "password"));
                sessions[accessToken] = created.Id;
                return new { message = "注册成功", user = UserJson(created, created) };
            case "connect/bind":
            case "connect/login":
            case "connect/register":
                (string Type, string Account) external;
                if (!auths.TryGetValue(Get(p, "auth") ?? "", out external) || external.Type != Get(p, "type"))
                {
                    return Error("invalid_auth", "40020", "auth 无效");
                }
                UserRec bound = BoundUser(external.Type, external.Account);
                if (method == "connect/login")
                {
                    if (bound == null)
                    {
                        return Error("not_connected", "40021", "该账号还没有绑定");
                    }
                    sessions[accessToken] = bound.Id;
                    return new { message = "登录成功", user = UserJson(bound, bound) };
                }
                if (method == "connect/register")
                {
                    if (bound != null)
                    {
                        return Error("bound_to_another_account", "40022", "已经绑定了其它账号");
                    }
                    // the nickname rule's characters and length (CheckNickname), a number added while it is taken
                    string name = Regex.Replace(external.Type + "_" + external.Account, @"[^\p{L}\p{N}_]", "_");
                    name = name.Substring(0, Math.Min(name.Length, NicknameLength));
                    string generated = name;
                    for (int n = 2; users.Any(u => u.Nickname == generated); n++)
                    {
                        generated = name.Substring(0, Math.Min(name.Length, NicknameLength - n.ToString().Length - 1)) + "_" + n;
                    }
                    UserRec registered = NewUser(generated, null, null);
                    registered.Connections[external.Type] = external.Account;
                    return new { message = "注册成功", user = UserJson(registered, registered) };
                }
                UserRec owning = me;
                if (!string.IsNullOrEmpty(Get(p, "username")))
                {
                    owning = Credentials(p);
                    if (owning == null)
                    {
                        return Error("invalid_username_password", "40010", "用户名或密码错误");
                    }
                }
                if (owning == null)
                {
                    return NotSignedIn();
                }
                if (bound != null && bound != owning)
                {
                    return Error("bound_to_another_account", "40022", "已经绑定了其它账号");
                }
                owning.Connections[external.Type] = external.Account;
                return new { message = "绑定成功" };
        }

        if (me == null)
        {
            return NotSignedIn();
        }
        switch (method)
        {
            case "twitter/home_feed":
                return Posts(Walls().Where(t => t.AuthorId == me.Id || follows.Contains((me.Id, t.AuthorId)))
                    .OrderByDescending(t => t.Created), offset, limit, me);
            case "twitter/atme":
                return Posts(posts.Where(t => t.Content.Contains("@" + me.Nickname)).OrderByDescending(t => t.Created), offset, limit, me);
            case "twitter/reply":
                PostRec target = Post(Get(p, "stid"));
                if (target == null)
                {
                    return Error("invalid_twitter", "40004", "分享不存在");
                }
                target.Replies.Add(new ReplyRec { Id = "r" + (nextId++), AuthorId = me.Id, Content = Get(p, "tContent"), Source = "feed", Created = DateTime.UtcNow });
                return new { message = "回复成功" };
            case "twitter/add":
                var post = new PostRec { Id = (nextId++).ToString(), AuthorId = me.Id, Content = Get(p, "tContent") ?? "", Created = DateTime.UtcNow };
                string pid = Get(p, "pid");
                if (!string.IsNullOrEmpty(pid))
                {
                    PictureRec picture;
                    if (!pictures.TryGetValue(pid, out picture))
                    {
                        return Error("invalid_picture", "40030", "图片不存在");
                    }
                    post.Picture = Img + "upload/" + pid;
                    post.Width = picture.Width;
                    post.Height = picture.Height;
                }
                posts.Add(post);
                return new { message = "发布成功" };
            case "picture/upload":
            case "account/upload_avatar":
                PictureRec uploaded = uploads.Count == 0 ? null : Measure(uploads[0]);
                if (uploaded == null)
                {
                    return new { code = "0", message = "上传失败" };
                }
                string pictureId = "p" + (nextId++);
                pictures[pictureId] = uploaded;
                if (method == "account/upload_avatar")
                {
                    me.Avatar = Img + "upload/" + pictureId;
                }
                return new { code = "1", message = "上传成功", picture_id = pictureId };
            case "account/logout":
                sessions[accessToken] = null;
                return new { message = "退出成功" };
            case "account/edit":
                string newName = Get(p, "nickname") ?? me.Nickname;
                object invalid = CheckNickname(newName, me);
                if (invalid != null)
                {
                    return invalid;
                }
                me.Nickname = newName;
                me.AboutMe = Get(p, "about_me") ?? me.AboutMe;
                return new { message = "修改成功" };
            case "like/add":
            case "like/delete":
                PostRec liked = Post(Get(p, "twitterId"));
                if (liked == null)
                {
                    return Error("invalid_twitter", "40004", "分享不存在");
                }
                if (method == "like/add")
                {
                    liked.Likers.Add(me.Id);
                    return new { message = "添加喜欢成功" };
                }
                liked.Likers.Remove(me.Id);
                return new { message = "删除喜欢成功" };
            case "connect/status":
                return new { status = ConnectTypes.ToDictionary(t => t, t => me.Connections.ContainsKey(t) ? "1" : "0"), info = "" };
            case "connect/unbind":
                if (!me.Connections.Remove(Get(p, "type") ?? ""))
                {
                    return Error("not_connected", "40021", "还没有绑定");
                }
                return new { message = "解除绑定成功" };
            case "connect/share":
                string shareType = Get(p, "type") ?? "";
                if (!me.Connections.ContainsKey(shareType))
                {
                    return Error("not_connected", "40021", "还没有绑定");
                }
                if (Post(Get(p, "twitter_id")) == null)
                {
                    return Error("invalid_twitter", "40004", "分享不存在");
                }
                return new { message = "分享成功" };
            case "follow/add":
            case "follow/delete":
                UserRec other = User(Get(p, "user_id"));
                if (other == null || other == me)
                {
                    return Error("user_not_exist", "40005", "用户不存在");
                }
                if (method == "follow/add")
                {
                    follows.Add((me.Id, other.Id));
                    return new { message = "关注成功" };
                }
                follows.Remove((me.Id, other.Id));
                return new { message = "取消关注成功" };
            case "private_msg/list":
                var inbox = messages.Where(m => m.To == me.Id && !m.DeletedFor.Contains(me.Id))
                    .GroupBy(m => m.From).Select(g => g.OrderByDescending(m => m.Time).First()).OrderByDescending(m => m.Time);
                return new { message = "", private_msg = inbox.Skip(Int(p, "pageNum", 0) * limit).Take(limit).Select(m => MessageJson(m)).ToArray() };
            case "private_msg/talklist":
                UserRec her = User(Get(p, "her_userId"));
                if (her == null)
                {
                    return Error("user_not_exist", "40005", "用户不存在");
                }
                int num = Int(p, "num", 20);
                return new Dictionary<string, object>
                {
                    { "talk_msg", Talk(me, her).OrderByDescending(m => m.Time).Skip(Int(p, "pageNum", 0) * num).Take(num).Select(m => MessageJson(m)).ToArray() },
                    { "userInfo", new[] { UserJson(me, me), UserJson(her, me) } },
                };
            case "private_msg/deleteMsg":
                UserRec partner = User(Get(p, "user_id"));
                foreach (MessageRec m in partner == null ? new List<MessageRec>() : Talk(me, partner).ToList())
                {
                    m.DeletedFor.Add(me.Id);
                }
                return new { message = "删除成功" };
            case "private_msg/send":
                UserRec to = User(Get(p, "account"));
                if (to == null)
                {
                    return Error("user_not_exist", "40005", "用户不存在");
                }
                AddMessage(me.Id, to.Id, Get(p, "text"), DateTime.UtcNow);
                return new { message = "发送成功" };
        }
        return null;
    }

    private static string Get(Dictionary<string, string> p, string key)
    {
        string value;
        return p.TryGetValue(key, out value) ? value : null;
    }

    private static int Int(Dictionary<string, string> p, string key, int fallback)
    {
        int value;
        return int.TryParse(Get(p, key), out value) ? value : fallback;
    }

    private static object Error(string error, string code, string message)
    {
        return new { error, error_code = code, message };
    }

    private static object NotSignedIn()
    {
        return Error("not_logged_in", "40006", "请先登录");
    }

    private static string Age(DateTime time)
    {
        return ((long)Math.Max(0, (DateTime.UtcNow - time).TotalSeconds)).ToString();
    }

    private UserRec User(string id)
    {
        return users.FirstOrDefault(u => u.Id == id);
    }

    /// <summary>The user named by username (email or nickname) and password, or null.</summary>
    private UserRec Credentials(Dictionary<string, string> p)
    {
        return users.FirstOrDefault(u => (u.Email == Get(p, "username") || u.Nickname == Get(p, "username")) && u.Password == Get(p, "password"));
    }

    /// <summary>The user a profile call names, by userid or else by nickname.</summary>
    private UserRec Profiled(Dictionary<string, string> p)
    {
        return User(Get(p, "userid")) ?? users.FirstOrDefault(u => u.Nickname == Get(p, "nickname"));
    }

    private PostRec Post(string id)
    {
        return posts.FirstOrDefault(t => t.Id == id);
    }

    private NavRec Nav(string nid)
    {
        return navigation.FirstOrDefault(n => n.Nid == nid);
    }

    private UserRec BoundUser(string type, string account)
    {
        return users.FirstOrDefault(u => u.Connections.ContainsKey(type) && u.Connections[type] == account);
    }

    private UserRec NewUser(string nickname, string email, string password)
    {
        var user = new UserRec { Id = (nextId++).ToString(), Nickname = nickname, Email = email, Password = password, AboutMe = "", Birthday = "1990-1-1" };
        user.Avatar = Img + "avatar/" + user.Id;
        users.Add(user);
        return user;
    }

    private const int NicknameLength = 20;

    private object CheckNickname(string nickname, UserRec self)
    {
        if (!Regex.IsMatch(nickname, @"^[\p{L}\p{N}_]{2," + NicknameLength + "}$"))
        {
            return Error("invalid_nickname", "40012", "昵称有非法字符");
        }
        if (users.Any(u => u.Nickname == nickname && u != self))
        {
            return Error("nickname_not_available", "40013", "昵称已被使用");
        }
        return null;
    }

    /// <summary>Posts with a picture: the photo walls show only those.</summary>
    private IEnumerable<PostRec> Walls()
    {
        return posts.Where(t => t.Picture != null);
    }

    private IEnumerable<PostRec> Popular()
    {
        return Order(Walls(), "hot");
    }

    /// <summary>Newest first, or with type=hot the most liked first (then newest).</summary>
    private static IEnumerable<PostRec> Order(IEnumerable<PostRec> list, string type)
    {
        return type == "hot" ? list.OrderByDescending(t => t.Likers.Count).ThenByDescending(t => t.Created) : list.OrderByDescending(t => t.Created);
    }

    /// <summary>An upload as a picture with its type and size read from the image itself (JPEG or PNG), or null if it is neither.</summary>
    private static PictureRec Measure(byte[] bytes)
    {
        try
        {
            IReadOnlyList<MetadataExtractor.Directory> directories = ImageMetadataReader.ReadMetadata(new MemoryStream(bytes));
            JpegDirectory jpeg = directories.OfType<JpegDirectory>().FirstOrDefault(d => d.ContainsTag(JpegDirectory.TagImageWidth));
            PngDirectory png = directories.OfType<PngDirectory>().FirstOrDefault(d => d.ContainsTag(PngDirectory.TagImageWidth));
            if (jpeg == null && png == null)
            {
                return null;
            }
            return new PictureRec
            {
                Bytes = bytes, ContentType = directories.OfType<FileTypeDirectory>().First().GetString(FileTypeDirectory.TagDetectedFileMimeType),
                Width = jpeg != null ? jpeg.GetImageWidth() : png.GetInt32(PngDirectory.TagImageWidth),
                Height = jpeg != null ? jpeg.GetImageHeight() : png.GetInt32(PngDirectory.TagImageHeight),
            };
        }
        catch (Exception)
        {
            return null; // a file the reader can't parse is not a picture
        }
    }

    private IEnumerable<MessageRec> Talk(UserRec me, UserRec her)
    {
        return messages.Where(m => !m.DeletedFor.Contains(me.Id) && ((m.From == me.Id && m.To == her.Id) || (m.From == her.Id && m.To == me.Id)));
    }

    private object Posts(IEnumerable<PostRec> list, int offset, int limit, UserRec me)
    {
        return new { message = "", data = list.Skip(offset).Take(limit).Select(t => PostJson(t, me, true)).ToArray() };
    }

    private Dictionary<string, object> PostJson(PostRec t, UserRec me, bool withSource)
    {
        var json = new Dictionary<string, object>
        {
            { "twitter_id", t.Id }, { "twitter_create_time", Age(t.Created) }, { "twitter_show_type", t.Picture == null ? "1" : "2" },
            { "twitter_source_tid", t.SourceId ?? "0" }, { "twitter_author_uid", t.AuthorId },
            { "count_like", t.Likers.Count.ToString() }, { "count_reply", t.Replies.Count.ToString() },
            { "count_forward", posts.Count(o => o.SourceId == t.Id).ToString() }, { "count_images", t.Picture == null ? "0" : "1" },
            { "author", UserJson(User(t.AuthorId), me) }, { "content", t.Content }, { "beauty_me", me != null && t.Likers.Contains(me.Id) },
        };
        if (t.Picture != null)
        {
            foreach (char size in "bdjqmnlu")
            {
                json[size + "_pic_url"] = t.Picture + "_" + size + ".jpg";
            }
            json["pic_url"] = t.Picture + "_b.jpg";
            json["pic_width"] = t.Width.ToString();
            json["pic_height"] = t.Height.ToString();
            json["pic_nwidth"] = t.Width;
            json["pic_nheight"] = t.Height;
        }
        if (t.GoodsTitle != null)
        {
            json["twitter_goods_id"] = "g" + t.Id;
            json["goods"] = new Dictionary<string, string>
            {
                { "goods_id", "g" + t.Id }, { "goods_title", t.GoodsTitle }, { "goods_price", t.GoodsPrice },
                { "goods_url", "http://item.example/goods/" + t.Id }, { "goods_web_url", "http://item.example/goods/" + t.Id + "?web=1" },
            };
        }
        if (withSource && t.SourceId != null && Post(t.SourceId) != null)
        {
            json["source"] = PostJson(Post(t.SourceId), me, false);
        }
        return json;
    }

    private Dictionary<string, string> UserJson(UserRec u, UserRec me)
    {
        var json = new Dictionary<string, string>
        {
            { "user_id", u.Id }, { "nickname", u.Nickname }, { "about_me", u.AboutMe }, { "avatar", u.Avatar + "_a.jpg" }, { "birthday", u.Birthday },
            { "followStatus", me != null && follows.Contains((me.Id, u.Id)) ? "1" : "0" },
            { "beFollowed", me != null && follows.Contains((u.Id, me.Id)) ? "1" : "0" },
        };
        foreach (char size in "abcde")
        {
            json["avatar_" + size] = u.Avatar + "_" + size + ".jpg";
        }
        return json;
    }

    private Dictionary<string, string> ProfileJson(UserRec u)
    {
        var json = UserJson(u, null);
        json.Remove("followStatus");
        json.Remove("beFollowed");
        json["gender"] = "f";
        json["isBusiness"] = "0";
        return json;
    }

    private Dictionary<string, string> MessageJson(MessageRec m)
    {
        UserRec from = User(m.From);
        return new Dictionary<string, string>
        {
            { "message_id", m.Id }, { "from_user_id", m.From }, { "to_user_id", m.To }, { "message_content", m.Content },
            { "message_time", Age(m.Time) }, { "from_nickname", from.Nickname }, { "from_avatar", from.Avatar + "_b.jpg" },
        };
    }

    private object NavJson(NavRec n, string pic)
    {
        return new { nid = n.Nid, word_name = n.Name, url = n.Method == null ? "" : NavUrl(n), pic = pic ?? "" };
    }

    private string NavPic(string nid)
    {
        PostRec first = Walls().FirstOrDefault(t => t.Nid == nid);
        return first == null ? Img + "nav/" + nid + ".jpg" : first.Picture + "_j.jpg";
    }

    /// <summary>A category's link: its title, method, nid and params as url-encoded json_params.</summary>
    private string NavUrl(NavRec n)
    {
        string json = JsonSerializer.Serialize(new { title = n.Name, method = n.Method, nid = n.Nid, @params = new { attr_id = n.Nid, type = "hot" } });
        string host = n.Method == "navigation/poster" ? "http://navigation_poster.pelretix/" : "http://mobapi.pelretix.com/2.0/";
        return host + n.Method + "?json_params=" + Uri.EscapeDataString(json);
    }
}
