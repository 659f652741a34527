/*
 * Holds a conversation reply as two separate arrays, PrivateMessage entries and User entries;
 * nothing here links an entry in one to an entry in the other.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class MsgTalkList
    {
        [DataMember(Name = "talk_msg")]
        public PrivateMessage[] TalkMsg { get; set; }

        [DataMember(Name = "userInfo")]
        public User[] UserInfo { get; set; }
    }
}
