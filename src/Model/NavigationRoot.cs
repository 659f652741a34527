/*
 * Wraps a flat array of Navigation entries found under the reply's "data" key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class NavigationRoot
    {
        [DataMember(Name = "data")]
        public Navigation[] Data { get; set; }
    }
}
