/*
 * Models a navigation hierarchy: each NavigationTreeItem holds a Navigation under "info" and its
 * child items under "children".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class NavigationTree
    {
        [DataMember(Name = "data")]
        public NavigationTreeItem[] Data { get; set; }

        [DataMember(Name = "r")]
        public string R { get; set; }
    }

    [DataContract]
    public class NavigationTreeItem
    {
        [DataMember(Name = "info")]
        public Navigation Info { get; set; }

        /// <summary>
        /// The type refers to itself, so the reply sets the depth; a missing key gives null, and an
        /// empty list in the reply gives an empty array.
        /// </summary>
        [DataMember(Name = "children")]
        public NavigationTreeItem[] Children { get; set; }
    }
}
