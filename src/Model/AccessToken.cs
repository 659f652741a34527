/*
 * Carries a token and its expiration from a service reply; the "access_token" key maps to Token,
 * because the DataMember name decides the match, not the C# name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class AccessToken
    {
        [DataMember(Name = "access_token")]
        public string Token { get; set; }

        [DataMember(Name = "expiration")]
        public string Expiration { get; set; }
    }
}
