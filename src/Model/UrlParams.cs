/*
 * Data contract with title, method and nid strings plus a nested DetailParams under the params
 * key, so one deserialization fills both levels.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class UrlParams
    {
        [DataMember(Name = "title")]
        public string Title { get; set; }
        [DataMember(Name = "method")]
        public string Method { get; set; }
        [DataMember(Name = "nid")]
        public string Nid { get; set; }
        [DataMember(Name="params")]
        public DetailParams Params { get; set; }
    }
}
