/*
 * Reads search suggestions as groups: SearchRecommends holds SearchRecommend groups, and each
 * group has a title and an array of RecommendWord entries.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class SearchRecommends
    {
        [DataMember(Name = "groups")]
        public SearchRecommend[] Groups { get; set; }

        [DataMember(Name = "r")]
        public string R { get; set; }
    }

    [DataContract]
    public class SearchRecommend
    {
        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "words")]
        public RecommendWord[] Words { get; set; }
    }

    [DataContract]
    public class RecommendWord
    {
        [DataMember(Name = "title")]
        public string Title { get; set; }

        /// <summary>
        /// Color is read as a string; nothing here converts it into a brush or a Color value.
        /// </summary>
        [DataMember(Name = "color")]
        public string Color { get; set; }
    }
}
