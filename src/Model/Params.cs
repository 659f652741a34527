/*
 * Data contract of four string values keyed r, twitter_id, goods_id and category_id, nested inside
 * GoEntity; a key missing from the input leaves its property null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;
namespace Pelretix.Model
{
    [DataContract]
    public class Params
    {
        [DataMember(Name = "r")]
        public string R { get; set; }
        [DataMember(Name = "twitter_id")]
        public string TwitterId { get; set; }
        [DataMember(Name = "goods_id")]
        public string GoodsId { get; set; }
        [DataMember(Name="category_id")]
        public string CategoryId { get; set; }
    }
}
