/*
 * Data contract for an upload reply, holding a code, a message and a picture_id; the code is a
 * string, so any check on it compares text, not numbers.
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
    public class UploadResponse
    {
        [DataMember(Name = "code")]
        public string Code { get; set; }
        [DataMember(Name = "message")]
        public string Message { get; set; }
        [DataMember(Name = "picture_id")]
        public string PictureId { get; set; }
    }
}
