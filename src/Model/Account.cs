/*
 * Pairs a reply's message text with a User object; either one stays null when the reply leaves out
 * its key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class Account
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "user")]
        public User User { get; set; }
    }
}
