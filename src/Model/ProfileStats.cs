/*
 * Models a user profile reply: ProfileStats joins a Profile with its Stats counters and two
 * relationship flags. Every field is a string, counters included, so any arithmetic or ordering
 * must parse the value first. A key the reply leaves out gives null rather than zero. Profile
 * holds identity and display fields, among them five avatar keys and a background picture. Stats
 * holds a couple of dozen counters plus a last_twitter_time string. No member computes or checks a
 * value, so whether the counters agree with each other depends only on the reply.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class ProfileStats
    {
        [DataMember(Name = "profile")]
        public Profile Profile { get; set; }

        [DataMember(Name = "stats")]
        public Stats Stats { get; set; }

        /// <summary>
        /// Followed and BeFollowed come from different keys and are read independently; nothing
        /// here turns them into bools.
        /// </summary>
        [DataMember(Name = "followed")]
        public string Followed { get; set; }

        [DataMember(Name = "beFollowed")]
        public string BeFollowed { get; set; }
    }

    [DataContract]
    public class Profile
    {
        [DataMember(Name = "user_id")]
        public string UserId { get; set; }

        [DataMember(Name = "nickname")]
        public string Nickname { get; set; }

        [DataMember(Name = "last_logindate")]
        public string LastLogindate { get; set; }

        /// <summary>
        /// IsBusiness, like IsTaobaoSeller and IsTaobaoBuyer below, stays a string, so test it as
        /// text rather than as a bool.
        /// </summary>
        [DataMember(Name = "isBusiness")]
        public string IsBusiness { get; set; }

        [DataMember(Name = "gender")]
        public string Gender { get; set; }

        [DataMember(Name = "birthday")]
        public string Birthday { get; set; }

        [DataMember(Name = "about_me")]
        public string AboutMe { get; set; }

        /// <summary>
        /// The five avatar keys are read independently, and any of them may be null if the reply
        /// omits it.
        /// </summary>
        [DataMember(Name = "avatar_a")]
        public string AvatarA { get; set; }

        [DataMember(Name = "avatar_b")]
        public string AvatarB { get; set; }

        [DataMember(Name = "avatar_c")]
        public string AvatarC { get; set; }

        [DataMember(Name = "avatar_d")]
        public string AvatarD { get; set; }

        [DataMember(Name = "avatar_e")]
        public string AvatarE { get; set; }

        [DataMember(Name = "is_taobao_seller")]
        public string IsTaobaoSeller { get; set; }

        [DataMember(Name = "is_taobao_buyer")]
        public string IsTaobaoBuyer { get; set; }

        [DataMember(Name = "verify_msg")]
        public string VerifyMsg { get; set; }

        [DataMember(Name = "background_picture")]
        public string BackgroundPicture { get; set; }
    }

    [DataContract]
    public class Stats
    {
        /// <summary>
        /// Repeats a user id at this level; nothing here checks it against Profile.UserId.
        /// </summary>
        [DataMember(Name = "user_id")]
        public string UserId { get; set; }

        [DataMember(Name = "reply_num")]
        public string ReplyNum { get; set; }

        [DataMember(Name = "twitter_num")]
        public string TwitterNum { get; set; }

        [DataMember(Name = "following_num")]
        public string FollowingNum { get; set; }

        [DataMember(Name = "follower_num")]
        public string FollowerNum { get; set; }

        [DataMember(Name = "message_num")]
        public string MessageNum { get; set; }

        [DataMember(Name = "picture_num")]
        public string PictureNum { get; set; }

        [DataMember(Name = "goods_num")]
        public string GoodsNum { get; set; }

        [DataMember(Name = "question_num")]
        public string QuestionNum { get; set; }

        [DataMember(Name = "answer_num")]
        public string AnswerNum { get; set; }

        [DataMember(Name = "best_answer_num")]
        public string BestAnswerNum { get; set; }

        [DataMember(Name = "report_num")]
        public string ReportNum { get; set; }

        /// <summary>
        /// Maps "streetpic_num" to StreetpicNum, while "goodspic_num" and the keys after it map to
        /// names ending in PicNum; only the keys decide the match, so the mixed casing has no
        /// effect.
        /// </summary>
        [DataMember(Name = "streetpic_num")]
        public string StreetpicNum { get; set; }

        [DataMember(Name = "goodspic_num")]
        public string GoodsPicNum { get; set; }

        [DataMember(Name = "otherpic_num")]
        public string OtherPicNum { get; set; }

        [DataMember(Name = "lookpic_num")]
        public string LookPicNum { get; set; }

        [DataMember(Name = "alert_num")]
        public string AlertNum { get; set; }

        /// <summary>
        /// A string like the counters; no date parsing is done here.
        /// </summary>
        [DataMember(Name = "last_twitter_time")]
        public string LastTwitterTime { get; set; }

        [DataMember(Name = "heart_num")]
        public string HeartNum { get; set; }

        [DataMember(Name = "groups_num")]
        public string GroupsNum { get; set; }

        [DataMember(Name = "topic_picture_num")]
        public string TopicPictureNum { get; set; }

        [DataMember(Name = "joined_groups_num")]
        public string JoinedGroupsNum { get; set; }

        [DataMember(Name = "like_num")]
        public string LikeNum { get; set; }
    }
}
