/*
 * Reads a private-message reply: PrivateMessages holds an array of PrivateMessage entries plus a
 * message string, and MsgTalkList reuses PrivateMessage for a conversation. Each entry carries the
 * sender and recipient ids along with the sender's nickname and avatar, so those display fields
 * come with every message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class PrivateMessages
    {
        [DataMember(Name = "private_msg")]
        public PrivateMessage[] PrivateMsg { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// MessageTime and the ids are kept as the reply's strings; no date or number parsing happens
    /// here.
    /// </summary>
    [DataContract]
    public class PrivateMessage
    {
        [DataMember(Name = "message_id")]
        public string MessageId { get; set; }

        [DataMember(Name = "from_user_id")]
        public string FromUserId { get; set; }

        [DataMember(Name = "to_user_id")]
        public string ToUserId { get; set; }

        [DataMember(Name = "message_content")]
        public string MessageContent { get; set; }

        [DataMember(Name = "message_time")]
        public string MessageTime { get; set; }

        [DataMember(Name = "from_nickname")]
        public string FromNickname { get; set; }

        [DataMember(Name = "from_avatar")]
        public string FromAvatar { get; set; }
    }
}
