/*
 * Data contract pairing a method string with a nested Params object under the serialized keys
 * method and params.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class GoEntity
    {
        [DataMember(Name = "method")]
        public string Method { get; set; }
        [DataMember(Name = "params")]
        public Params Params { get; set; }
    }
}
