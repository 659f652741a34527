/*
 * Reads a list of shared posts: TwitterList wraps a message string and an array of Twitter
 * entries. Each Twitter carries ids, counters, an author User, a set of picture URLs and sizes,
 * goods data and three GoEntity links. A Twitter can nest another Twitter under "source", so a
 * post can contain its source post, and that nesting can go as deep as the reply does. LikedItem
 * reuses this same contract under its "twitter_info" key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class TwitterList
    {    
        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "data")]
        public Twitter[] Data { get; set; }
    }

    [DataContract]
    public class Twitter
    {
        [DataMember(Name = "twitter_id")]
        public string TwitterId { get; set; }

        [DataMember(Name = "twitter_create_time")]
        public string TwitterCreateTime { get; set; }

        [DataMember(Name = "twitter_show_type")]
        public string TwitterShowType { get; set; }

        [DataMember(Name = "twitter_source_tid")]
        public string TwitterSourceTid { get; set; }

        [DataMember(Name = "twitter_author_uid")]
        public string TwitterAuthorUid { get; set; }

        [DataMember(Name = "twitter_images_id")]
        public string TwitterImagesId { get; set; }

        [DataMember(Name = "twitter_goods_id")]
        public string TwitterGoodsId { get; set; }

        /// <summary>
        /// The counters are strings, not numbers, so parse them before any arithmetic and expect
        /// null when a key is missing.
        /// </summary>
        [DataMember(Name = "count_like")]
        public string CountLike { get; set; }

        [DataMember(Name = "count_reply")]
        public string CountReply { get; set; }

        [DataMember(Name = "count_forward")]
        public string CountForward { get; set; }

        [DataMember(Name = "count_images")]
        public string CountImages { get; set; }

        [DataMember(Name = "author")]
        public User Author { get; set; }

        [DataMember(Name = "b_pic_url")]
        public string BPicUrl { get; set; }

        [DataMember(Name = "d_pic_url")]
        public string DPicUrl { get; set; }

        [DataMember(Name = "j_pic_url")]
        public string JPicUrl { get; set; }

        [DataMember(Name = "q_pic_url")]
        public string QPicUrl { get; set; }

        [DataMember(Name = "m_pic_url")]
        public string MPicUrl { get; set; }

        [DataMember(Name = "n_pic_url")]
        public string NPicUrl { get; set; }

        [DataMember(Name = "l_pic_url")]
        public string LPicUrl { get; set; }

        [DataMember(Name = "u_pic_url")]
        public string UPicUrl { get; set; }

        [DataMember(Name = "pic_url")]
        public string PicUrl { get; set; }

        /// <summary>
        /// PicWidth and PicHeight are strings, whereas PicNwidth and PicNheight below are ints. A
        /// missing int key leaves 0, so an aspect ratio computed as PicNwidth over PicNheight must
        /// handle a zero height.
        /// </summary>
        [DataMember(Name = "pic_width")]
        public string PicWidth { get; set; }

        [DataMember(Name = "pic_height")]
        public string PicHeight { get; set; }

        [DataMember(Name = "pic_url_b")]
        public string PicUrlB { get; set; }


        [DataMember(Name = "pic_nwidth")]
        public int PicNwidth { get; set; }

        [DataMember(Name = "pic_nheight")]
        public int PicNheight { get; set; }

        [DataMember(Name = "goods")]
        public Goods Goods { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "source_group_id")]
        public string SourceGroupId { get; set; }

        [DataMember(Name = "content")]
        public string Content { get; set; }

        [DataMember(Name = "source_code")]
        public string SourceCode { get; set; }

        /// <summary>
        /// Has the same shape as its parent, so the nested post may carry its own Source too; it
        /// stays null when the key is absent.
        /// </summary>
        [DataMember(Name = "source")]
        public Twitter Source { get; set; }

        /// <summary>
        /// Typed bool, unlike the string flags elsewhere; a missing key leaves false, so an absent
        /// value and a false value look the same.
        /// </summary>
        [DataMember(Name = "beauty_me")]
        public bool BeautyMe { get; set; }

        [DataMember(Name = "go_twitter")]
        public GoEntity GoTwitter { get; set; }

        [DataMember(Name = "go_taobao")]
        public GoEntity GoTaobao { get; set; }

        [DataMember(Name = "go_group")]
        public GoEntity GoGroup { get; set; }
    }
}
