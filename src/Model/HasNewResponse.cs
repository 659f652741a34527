/*
 * Wraps a single "has_new" flag, kept as the reply's string rather than converted to bool.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class HasNewResponse
    {
        [DataMember(Name = "has_new")]
        public string HasNew { get; set; }
    }
}
