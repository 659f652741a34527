/*
 * Reads a liked-items reply: LikedData holds an array under "likedData", and each LikedItem pairs
 * user and time fields with a nested post under "twitter_info". That nested post uses the same
 * Twitter contract as post lists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class LikedData
    {
        /// <summary>
        /// The key is camel-case, "likedData", unlike the snake-case keys elsewhere, so it must be
        /// matched exactly.
        /// </summary>
        [DataMember(Name = "likedData")]
        public LikedItem[] Data { get; set; }
    }

    [DataContract]
    public class LikedItem
    {
        [DataMember(Name = "twitter_id")]
        public string TwitterId { get; set; }

        [DataMember(Name = "user_id")]
        public string UserId { get; set; }

        [DataMember(Name = "update_time")]
        public string UpdateTime { get; set; }

        [DataMember(Name = "nickname")]
        public string NickName { get; set; }

        [DataMember(Name = "pic_url")]
        public string PicUrl { get; set; }

        [DataMember(Name = "twitter_info")]
        public Twitter TwitterInfo { get; set; }
    }
}
