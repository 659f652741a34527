/*
 * Data contract mapping the users array key onto Data as User objects; a missing key leaves Data
 * null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Pelretix.Model
{
    [DataContract]
    public class Users
    {
        [DataMember(Name = "users")]
        public User[] Data { get; set; }
    }
}
