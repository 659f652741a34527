/*
 * Holds a code and its expiration exactly as the service reply gives them; both stay strings, and
 * nothing here parses or checks them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class AccessCode
    {
        [DataMember(Name = "code")]
        public string Code { get; set; }

        [DataMember(Name = "expiration")]
        public string Expiration { get; set; }
    }
}
