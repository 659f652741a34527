/*
 * Data contract describing one goods entry by id, title, price and two URLs under snake_case keys;
 * every member, the price included, is a string, so no numeric parsing happens here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;
namespace Pelretix.Model
{
    [DataContract]
    public class Goods
    {
        [DataMember(Name = "goods_id")]
        public string GoodsId { get; set; }
        [DataMember(Name = "goods_title")]
        public string GoodsTitle { get; set; }
        [DataMember(Name ="goods_price")]
        public string GoodsPrice { get; set; }
        [DataMember(Name = "goods_url")]
        public string GoodsUrl { get; set; }
        [DataMember(Name = "goods_web_url")]
        public string GoodsWebUrl { get; set; }
    }
}
