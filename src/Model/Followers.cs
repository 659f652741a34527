/*
 * Reads a follower reply: Count is an int, so a missing key leaves 0, while a missing Users array
 * stays null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class Followers
    {
        [DataMember(Name = "count")]
        public int Count { get; set; }

        [DataMember(Name = "users")]
        public User[] Users { get; set; }
    }
}
