/*
 * Builds the requests for the client's HTTP API and sends them through shared helpers. Each
 * URL-encoded call starts from GetFormData, which supplies a device id, a fixed qudaoid value and
 * a new GUID. The method then adds its own parameters and the caller's access token. It passes the
 * dictionary, the full URL and the three callbacks to WebRequestHelper as a GET or a POST. The two
 * upload methods instead build an object-valued dictionary holding a FileParameter and hand it to
 * UploadFileRequest.HttpMultipartFormRequest. The instance holds no request state, and every
 * method returns void, so results reach the caller only through the callbacks, as strings.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using Pelretix.Constant;

namespace Pelretix.API
{
    public class APIAgent
    {

        #region API Version
        /// <summary>
        /// Both base URLs end in a slash, so each relative path below is joined by plain
        /// concatenation. For example, BASE_API_URL + "twitter/popular" gives the full endpoint. In
        /// this class only CategoryListCatalog and CategoryFeed build on this prefix instead of
        /// BASE_API_URL.
        /// </summary>
        public const string BASE_API_URL_PRE = "https://apiserver.example/1.0/";
        /// <summary>
        /// Every other method in this class builds its URL on this base.
        /// </summary>
        public const string BASE_API_URL = "https://mobapi.example/2.0/";

        /// <summary>
        /// Relative endpoint paths are written without a leading slash so they join cleanly to
        /// either base URL; a new path should follow the same form.
        /// </summary>
        private static string OAUTH_AUTHORIZE = "oauth/authorize";
        private static string OAUTH_ACCESS_TOKEN = "oauth/access_token";
        private static string TWITTER_POPULAR = "twitter/popular";
        private static string TWITTER_LATEST = "twitter/latest";
        private static string TWITTER_HOME_FEED = "twitter/home_feed";
        private static string TWITTER_REPLY_TAOBAO = "twitter/reply_taobao";
        private static string TWITTER_REPLY_FEED = "twitter/reply_feed";
        private static string TWITTER_REPLY = "twitter/reply";
        private static string TWITTER_ADD = "twitter/add";
        private static string TWITTER_ATME = "twitter/atme";
        private static string TWITTER_POPULAR_HAS_NEW = "twitter/popular_has_new";
        private static string TWITTER_SHOW = "twitter/show";
        private static string TWITTER_REPLY_ALL = "twitter/reply_all";
        private static string CATEGORY_LIST_CATALOG = "category/list_catalog";
        private static string CATEGORY_FEED = "category/feed";
        private static string PROFILE_STATS = "profile/stats";
        private static string PROFILE_FEED = "profile/feed";
        private static string ACTIVITY_OPINION = "activity/opinion";
        private static string ACCOUNT_LOGIN = "account/login";
        private static string ACCOUNT_LOGOUT = "account/logout";
        private static string ACCOUNT_REGISTER = "account/register";
        private static string ACCOUNT_EDIT = "account/edit";
        private static string ACCOUNT_UPLOAD_AVATAR = "account/upload_avatar";

        private static string LIKE_DELETE = "like/delete";
        private static string LIKE_ADD = "like/add";
        private static string LIKE_GET_LIKED_LIST = "like/get_liked_list";

        private static string CONNECT_SHARE = "connect/share";
        private static string CONNECT_BIND = "connect/bind";
        private static string CONNECT_UNBIND = "connect/unbind";
        private static string CONNECT_LOGIN = "connect/login";
        private static string CONNECT_REGISTER = "connect/register";
        private static string CONNECT_STATUS = "connect/status";

        private static string SEARCH_RECOMMEND = "search/recommend";
        private static string SEARCH_TWITTER = "search/twitter";
        private static string SEARCH_USER = "search/user";

        private static string FOLLOW_FOLLOWERS = "follow/followers";
        private static string FOLLOW_FOLLOWING = "follow/following";
        private static string FOLLOW_ADD = "follow/add";
        private static string FOLLOW_DELETE = "follow/delete";

        private static string PRIVATE_MSG_LIST = "private_msg/list";
        private static string PRIVATE_MSG_TALK_LIST = "private_msg/talklist";
        private static string PRIVATE_MSG_DELETE_MSG = "private_msg/deleteMsg";
        private static string PRIVATE_MSG_SEND = "private_msg/send";

        private static string PICTURE_UPLOAD = "picture/upload";

        private static string NAVIGATION_ROOT = "navigation/root";
        private static string NAVIGATION_TREE = "navigation/tree";
        private static string NAVIGATION_POSTER = "navigation/poster";
        #endregion


        /// <summary>
        /// The private constructor routes creation through CreateInstance. The class has no
        /// instance fields, so any two instances behave the same.
        /// </summary>
        private APIAgent () 
        {
            //Do Nothing
        }

        /// <summary>
        /// Returns a new agent on each call rather than a shared one. Because nothing is stored per
        /// instance, callers may keep one agent or create one per use.
        /// </summary>
        public static APIAgent CreateInstance ()
        {
            return new APIAgent ();
        }

        #region OAuth
        /// <summary>
        /// Posts an authorization request with response_type fixed to code for the given clientId.
        /// Unlike nearly every other method here, it sends no access_token field.
        /// </summary>
        public void OauthAuthorize (string clientId, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("response_type", "code");
            formData.Add ("client_id", clientId);
            formData.Add ("redirect_uri", "");

            WebRequestHelper.DoPostRequest (BASE_API_URL + OAUTH_AUTHORIZE,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Exchanges accessCode using grant_type authorization_code. clientId and redirect_uri are
        /// sent with the same values OauthAuthorize uses.
        /// </summary>
        public void OauthAccessToken (string clientId, string accessCode, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("grant_type", "authorization_code");
            formData.Add ("client_id", clientId);
            formData.Add ("code", accessCode);
            formData.Add ("redirect_uri", "");

            WebRequestHelper.DoPostRequest (BASE_API_URL + OAUTH_ACCESS_TOKEN,
                formData, RequestSent, RequestReceived, RequestFailed);
        }
        #endregion

        #region Twitter
        /// <summary>
        /// Fetches one page of the popular list by GET, with the page size fixed at 20. The offset
        /// is sent as its decimal string; for example, offset 40 goes out as "40" beside limit
        /// "20".
        /// </summary>
        public void TwitterPopular (int offset, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("offset", offset.ToString());
            formData.Add ("limit", "20");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + TWITTER_POPULAR,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Takes the same parameters as TwitterPopular; the two calls differ only in the path they
        /// hit.
        /// </summary>
        public void TwitterLatest (int offset, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("offset", offset.ToString());
            formData.Add ("limit", "20");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + TWITTER_LATEST,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Sent to BASE_API_URL_PRE, so this call goes to the other host and version. It carries
        /// only the base fields and the token.
        /// </summary>
        public void CategoryListCatalog (string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL_PRE + CATEGORY_LIST_CATALOG,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Works like TwitterPopular but also fixes show_type to poster. Callers cannot pick
        /// another show type here, whereas ProfileFeed lets them.
        /// </summary>
        public void TwitterHomeFeed (int offset, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("offset", offset.ToString());
            formData.Add ("limit", "20");
            formData.Add ("show_type", "poster");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + TWITTER_HOME_FEED,
                formData, RequestSent, RequestReceived, RequestFailed);
        }
        #endregion

        #region Profile
        /// <summary>
        /// Either identifier may be null or empty and is then left out. If both are given, both are
        /// sent. If both are empty, only the base fields and the token are posted.
        /// </summary>
        public void ProfileStats (string userId, string nickName, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            if (! string.IsNullOrEmpty (userId))
            {
                formData.Add ("userid", userId);
            }
            if (! string.IsNullOrEmpty (nickName))
            {
                formData.Add ("nickname", nickName);
            }
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + PROFILE_STATS,
                formData, RequestSent, RequestReceived, RequestFailed);
        }
        #endregion

        #region Activity
        /// <summary>
        /// Posts the text exactly as given, with no length or emptiness check in this method.
        /// </summary>
        public void ActivityOpinion (string text, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("text", text);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + ACTIVITY_OPINION,
                formData, RequestSent, RequestReceived, RequestFailed);
        }
        #endregion

        #region Account
        /// <summary>
        /// Posts username and password as ordinary form fields through the same helper used by the
        /// other calls. Any check for empty input has to happen before this method is called.
        /// </summary>
        public void AccountLogin (string userName, string passWord, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("username", userName);
            formData.Add ("password", passWord);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + ACCOUNT_LOGIN,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        public void AccountLogout (string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + ACCOUNT_LOGOUT,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// There is no gender parameter: every registration sends the same fixed gender literal,
        /// whatever else the caller passes.
        /// </summary>
        public void AccountRegister (string email, string nickName, string password, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("email", email);
            formData.Add ("nickname", nickName);
            formData.Add ("password", password);
            formData.Add ("gender", "女");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + ACCOUNT_REGISTER,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Unlike ProfileStats, empty values are not filtered here. Both nickname and about_me are
        /// always added, even when empty or null.
        /// </summary>
        public void AccountEdit (string nickName, string aboutMe, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("nickname", nickName);
            formData.Add ("about_me", aboutMe);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + ACCOUNT_EDIT,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Builds a multipart form instead of the URL-encoded dictionary. The image bytes go into a
        /// FileParameter under attach[] with a fixed file name, and the token is a plain field.
        /// GetFormData is not called, so udid, qudaoid and guid are not part of this request.
        /// </summary>
        public void AccountUploadAvatar (byte[] b, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            
            // Values are typed as object so a string and a FileParameter can sit in one
            // dictionary.
            Dictionary<string, object> formData = new Dictionary<string, object> ();
            formData.Add ("access_token", accessToken);
            formData.Add ("attach[]", new UploadFileRequest.FileParameter (b, "nofilename"));
            
            // A new multipart request object is created per upload, and the reply string is routed
            // to RequestReceived.
            UploadFileRequest.HttpMultipartFormRequest req = new UploadFileRequest.HttpMultipartFormRequest ();
            req.AsyncHttpRequest (BASE_API_URL + ACCOUNT_UPLOAD_AVATAR, formData,
                RequestReceived);
        }

        #endregion

        #region Like
        /// <summary>
        /// The key here is twitterId in camel case, whereas ConnectShare and the reply calls send
        /// twitter_id. Each key is sent exactly as written.
        /// </summary>
        public void LikeDelete (string twitterId, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("twitterId", twitterId);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + LIKE_DELETE,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Builds the same two fields as LikeDelete; only the path differs.
        /// </summary>
        public void LikeAdd (string twitterId, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("twitterId", twitterId);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + LIKE_ADD,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Pages by page number rather than offset, and uses the key user_id, not userid as the
        /// profile calls do. The page is turned into a string by concatenating it with an empty
        /// string, which gives the same digits as ToString; for example, page 3 is sent as "3".
        /// </summary>
        public void LikeGetLikedList (string userId, int page, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("user_id", userId);
            formData.Add ("limit", "20");
            formData.Add ("page", page + "");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + LIKE_GET_LIKED_LIST,
                formData, RequestSent, RequestReceived, RequestFailed);
        }
        #endregion

        #region Connect

        /// <summary>
        /// group_name is added only when non-empty. type, twitter_id, text and the token are always
        /// added, even when null.
        /// </summary>
        public void ConnectShare (string type, string twitterId, string accessToken, string groupName, string text, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("type", type);
            formData.Add ("twitter_id", twitterId);
            formData.Add ("access_token", accessToken);
            if (!string.IsNullOrEmpty (groupName))
            {
                formData.Add ("group_name", groupName);
            }
            formData.Add ("text", text);

            WebRequestHelper.DoPostRequest (BASE_API_URL + CONNECT_SHARE,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// type, auth and the token are always sent. username and password are each added only when
        /// non-empty, so one may be present without the other.
        /// </summary>
        public void ConnectBind (string type, string auth, string userName, string password, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("type", type);
            formData.Add ("auth", auth);
            formData.Add ("access_token", accessToken);
            if (!string.IsNullOrEmpty (userName))
            {
                formData.Add ("username", userName);
            }
            if (!string.IsNullOrEmpty (password))
            {
                formData.Add ("password", password);
            }

            WebRequestHelper.DoPostRequest (BASE_API_URL + CONNECT_BIND,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Sends only the type and the token besides the base fields.
        /// </summary>
        public void ConnectUnBind (string type, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("type", type);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + CONNECT_UNBIND,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Unlike ConnectBind, this call never adds username or password; it sends only type, auth
        /// and the token.
        /// </summary>
        public void ConnectLogin (string type, string auth, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("type", type);
            formData.Add ("auth", auth);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + CONNECT_LOGIN,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Sends auto_generate_nickname as 1 together with a nickname field set to string.Empty, so
        /// the caller supplies no name of its own.
        /// </summary>
        public void ConnectRegister (string type, string auth, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("type", type);
            formData.Add ("auth", auth);
            formData.Add ("nickname", string.Empty);
            formData.Add ("auto_generate_nickname", "1");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + CONNECT_REGISTER,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Posts only the base fields and the token.
        /// </summary>
        public void ConnectStatus (string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + CONNECT_STATUS,
                formData, RequestSent, RequestReceived, RequestFailed);
        }
        #endregion

        #region Search
        /// <summary>
        /// Sent by POST, although it carries nothing beyond the base fields and the token.
        /// </summary>
        public void SearchRecommend (string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + SEARCH_RECOMMEND,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Fixes filter to goods and semode to 0, so only the keyword and offset vary between
        /// calls. The keyword is passed through unchanged, even when empty.
        /// </summary>
        public void SearchTwitter (string keyword, int offset, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("keyword", keyword);
            formData.Add ("filter", "goods");
            formData.Add ("semode", "0");
            formData.Add ("offset", offset.ToString());
            formData.Add ("limit", "20");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + SEARCH_TWITTER,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Has the same shape as SearchTwitter minus the filter and semode fields, with a page size
        /// of 20.
        /// </summary>
        public void SearchUser (string keyword, int offset, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("keyword", keyword);
            formData.Add ("offset", offset.ToString());
            formData.Add ("limit", "20");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + SEARCH_USER,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        #endregion

        #region Follow

        /// <summary>
        /// Sent by POST, whereas the matching FollowFollowing uses GET. When editing, keep each
        /// method's own verb.
        /// </summary>
        public void FollowFollowers (string userId, int offset, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("user_id", userId);
            formData.Add ("offset", offset.ToString());
            formData.Add ("limit", "20");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + FOLLOW_FOLLOWERS,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        // 关注某人
        public void FollowAdd (string userId, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            // Posts only the target user_id and the token. Repeating the call sends requests that
            // differ only in their guid.
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("user_id", userId);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + FOLLOW_ADD,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        // 取消关注某人
        public void FollowDelete (string userId, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            // Builds the same fields as FollowAdd; only the path differs.
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("user_id", userId);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + FOLLOW_DELETE,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        // 关注列表
        public void FollowFollowing (string userId, int offset, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            // Offset-based like FollowFollowers but sent by GET.
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("user_id", userId);
            formData.Add ("offset", offset.ToString());
            formData.Add ("limit", "20");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + FOLLOW_FOLLOWING,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        #endregion
        #region Category
        /// <summary>
        /// Uses BASE_API_URL_PRE like CategoryListCatalog, pages by page number rather than offset,
        /// and fixes type to hot.
        /// </summary>
        public void CategoryFeed (string categoryId, int page, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("category_id", categoryId);
            formData.Add ("type", "hot");
            formData.Add ("page", page.ToString ());
            formData.Add ("limit", "20");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL_PRE + CATEGORY_FEED, 
                formData, RequestSent, RequestReceived, RequestFailed);
        }
        #endregion

        #region Profile

        /// <summary>
        /// userid, nickname and show_type are added only when non-empty, while type is always
        /// added, even when null. The offset goes out as a string; for example, offset 20 becomes
        /// "20" beside limit "20".
        /// </summary>
        public void ProfileFeed (string userId, string nickName, int offset, string accessToken, string type, string showType, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            if (!string.IsNullOrEmpty (userId))
            {
                formData.Add ("userid", userId);
            }
            if (!string.IsNullOrEmpty (nickName))
            {
                formData.Add ("nickname", nickName);
            }
            formData.Add ("offset", offset + "");
            formData.Add ("limit", "20");
            formData.Add ("type", type);
            if (!string.IsNullOrEmpty (showType))
            {
                formData.Add ("show_type", showType);
            }

            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + PROFILE_FEED,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        #endregion

        #region PrivateMessage

        /// <summary>
        /// Pages with the key pageNum, not page or offset.
        /// </summary>
        public void PrivateMsgList (int page, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("pageNum", page + "");
            formData.Add ("limit", "20");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + PRIVATE_MSG_LIST,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Uses num rather than limit for the page size and her_userId for the other party. The key
        /// names differ from PrivateMsgList even where they mean the same setting.
        /// </summary>
        public void PrivateMsgTalkList (string herUserId, int page, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("her_userId", herUserId);
            formData.Add ("pageNum", page + "");
            formData.Add ("num", "20");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + PRIVATE_MSG_TALK_LIST,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Sends user_id and the token by GET.
        /// </summary>
        public void PrivateMsgDeleteMsg (string userId, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("user_id", userId);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + PRIVATE_MSG_DELETE_MSG,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// herUserId travels under the key account, with accountType fixed at 2, and the message
        /// text is sent by GET.
        /// </summary>
        public void PrivateMsgSend (string herUserId, string text, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("account", herUserId);
            formData.Add ("accountType", "2");
            formData.Add ("text", text);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + PRIVATE_MSG_SEND,
                formData, RequestSent, RequestReceived, RequestFailed);
        }
        #endregion

        #region Twitter

        /// <summary>
        /// Always asks for the first 20 items from offset 0; the method has no paging parameter.
        /// </summary>
        public void TwitterReplyTaobao (string twitterId, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("twitter_id", twitterId);
            formData.Add ("offset", "0");
            formData.Add ("limit", "20");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + TWITTER_REPLY_TAOBAO,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Uses the same fixed first page as TwitterReplyTaobao, against the reply_feed path.
        /// </summary>
        public void TwitterReplyFeed (string twitterId, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("twitter_id", twitterId);
            formData.Add ("offset", "0");
            formData.Add ("limit", "20");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + TWITTER_REPLY_FEED,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// The content goes under tContent. suid and stid are always sent, and pid is fixed at 0.
        /// </summary>
        public void TwitterReply (string content, string suid, string stid, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("tContent", content);
            formData.Add ("suid", suid);
            formData.Add ("stid", stid);
            formData.Add ("pid", "0");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + TWITTER_REPLY,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Shares the tContent key with TwitterReply, but suid, pid and shareTypes are optional
        /// here and each is added only when non-empty. No stid is sent.
        /// </summary>
        public void TwitterAdd (string content, string suid, string pid, string shareTypes, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            if (!string.IsNullOrEmpty (suid))
            {
                formData.Add ("suid", suid);
            }
            if (!string.IsNullOrEmpty (pid))
            {
                formData.Add ("pid", pid);
            }
            if (!string.IsNullOrEmpty (shareTypes))
            {
                formData.Add ("shareTypes", shareTypes);
            }
            formData.Add ("tContent", content);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoPostRequest (BASE_API_URL + TWITTER_ADD,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Sends only the page number; unlike most list calls, no limit is given.
        /// </summary>
        public void TwitterAtme (int page, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("page", page.ToString ());
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + TWITTER_ATME,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// tids is sent as a single value; this method does no splitting or joining.
        /// </summary>
        public void TwitterShow (string tids, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("tids", tids);
            formData.Add ("access_token", accessToken);
            WebRequestHelper.DoGetRequest (BASE_API_URL + TWITTER_SHOW,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Pages through replies with a caller-supplied offset, unlike the two fixed-offset reply
        /// calls above.
        /// </summary>
        public void TwitterReplyAll (string twitterId, int offset, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("twitter_id", twitterId);
            formData.Add ("offset", offset.ToString());
            formData.Add ("limit", "20");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + TWITTER_REPLY_ALL,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Sends firstTwitterId and the token by GET; the server's reply reaches RequestReceived as
        /// a string.
        /// </summary>
        public void TwitterPopularHasNew (string firstTwitterId, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("first_twitter_id", firstTwitterId);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + TWITTER_POPULAR_HAS_NEW,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        #endregion


        #region Picture

        /// <summary>
        /// Follows the same multipart build as AccountUploadAvatar, aimed at the picture/upload
        /// path, and likewise skips GetFormData.
        /// </summary>
        public void PictureUpload (byte[] b, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {

            Dictionary<string, object> formData = new Dictionary<string, object> ();
            formData.Add ("access_token", accessToken);

            
            formData.Add ("attach[]", new UploadFileRequest.FileParameter (b, "nofilename"));

            UploadFileRequest.HttpMultipartFormRequest req = new UploadFileRequest.HttpMultipartFormRequest ();
            req.AsyncHttpRequest (BASE_API_URL + PICTURE_UPLOAD, formData,
                RequestReceived);
        }

        #endregion


        #region Navigation

        /// <summary>
        /// Sends only the base fields and the token by GET.
        /// </summary>
        public void NavigationRoot (string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("access_token", accessToken);
            WebRequestHelper.DoGetRequest (BASE_API_URL + NAVIGATION_ROOT,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// nid selects the node whose tree is requested, and is sent unchanged.
        /// </summary>
        public void NavigationTree (string nid, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("nid", nid);
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + NAVIGATION_TREE,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        /// <summary>
        /// Pages within the node given by nid, using a caller offset and a fixed limit of 20.
        /// </summary>
        public void NavigationPoster (string nid, int offset, string accessToken, Action RequestSent, Action<string> RequestReceived, Action<string> RequestFailed)
        {
            Dictionary<string, string> formData = GetFormData ();
            formData.Add ("nid", nid);
            formData.Add ("offset", offset.ToString());
            formData.Add ("limit", "20");
            formData.Add ("access_token", accessToken);

            WebRequestHelper.DoGetRequest (BASE_API_URL + NAVIGATION_POSTER,
                formData, RequestSent, RequestReceived, RequestFailed);
        }

        #endregion

        // 禁止外部调用
        private Dictionary<string, string> GetFormData ()
        {
            // Every URL-encoded call starts from this dictionary, so callers must not add udid,
            // qudaoid or guid again. Dictionary.Add throws ArgumentException on a duplicate key.
            Dictionary<string, string> formData = new Dictionary<string, string> ();
            // AppConfig.DEVICE_ID is read on every call, so a later change to it applies to the
            // requests that follow.
            formData.Add ("udid", AppConfig.DEVICE_ID);
            // A fixed literal added to every request built from this dictionary.
            formData.Add ("qudaoid", "90001");
            // 此处guid代表一个对象, 防止数据被缓存的
            formData.Add ("guid", Guid.NewGuid().ToString());

            // A new dictionary is returned per call, so one method's added keys never leak into
            // another request.
            return formData;
        }
    }
}
