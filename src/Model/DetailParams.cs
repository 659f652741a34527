/*
 * Data contract with two string values serialized under the keys attr_id and type; UrlParams
 * carries it as its params member.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;

namespace Pelretix.Model
{
    [DataContract]
    public class DetailParams
    {
        [DataMember(Name = "attr_id")]
        public string AttrId { get; set; }
        [DataMember(Name = "type")]
        public string Type { get; set; }
    }
}
