/*
 * Data contract for a group: id, name and follow status under the keys group_id, group_name and
 * followStatus, with the follow status kept as text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class SourceGroup
    {
        [DataMember(Name = "group_id")]
        public string GroupId { get; set; }
        [DataMember(Name = "group_name")]
        public string GroupName { get; set; }
        [DataMember(Name = "followStatus")]
        public string FollowStatus { get; set; }
    }
}
