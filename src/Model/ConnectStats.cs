/*
 * Reads a linked-service status reply: a Status object under "status" and a free-text "info"
 * string. Status holds one string per linked service, and each stays null when the reply omits its
 * key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class ConnectStats
    {
        [DataMember(Name = "status")]
        public Status Status { get; set; }

        [DataMember(Name = "info")]
        public string Info { get; set; }
    }

    [DataContract]
    public class Status
    {
        [DataMember(Name = "weibo")]
        public string Weibo { get; set; }

        [DataMember(Name = "qzone")]
        public string Qzone { get; set; }

        [DataMember(Name = "mtaobao")]
        public string Mtaobao { get; set; }

        [DataMember(Name = "txweibo")]
        public string Txweibo { get; set; }

        /// <summary>
        /// Read from its own key, separate from "mtaobao"; the two values are never combined here.
        /// </summary>
        [DataMember(Name = "mtaobao_client")]
        public string MtaobaoClient { get; set; }
    }
}
