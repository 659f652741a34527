/*
 * Data contract mapping the twitters array key onto Data; when the key is missing, Data stays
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
    public class Twitters
    {
        [DataMember(Name = "twitters")]
        public Twitter[] Data { get; set; }
    }
}
