/*
 * Holds one navigation entry read from the nid, word_name, url and pic keys, all as strings.
 * NavigationRoot lists it directly, and NavigationTreeItem nests it under "info".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class Navigation
    {
        [DataMember(Name = "nid")]
        public string Nid { get; set; }

        [DataMember(Name = "word_name")]
        public string WordName { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "pic")]
        public string Pic { get; set; }
    }
}
