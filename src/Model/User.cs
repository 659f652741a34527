/*
 * Data contract for a user profile: id, nickname, about text, birthday, follow flags and six
 * avatar strings, each under its own key. All members are plain strings; birthday and the two
 * follow fields are neither parsed nor validated here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace  Pelretix.Model{
    [DataContract]
    public class User
    {
        [DataMember(Name = "user_id")]
        public String UserId{get;set;}
        [DataMember(Name = "nickname")]
        public String NickName { get; set; }
        [DataMember(Name = "about_me")]
        public String AboutMe { get; set; }
        [DataMember(Name = "avatar_a")]
        public String AvatarA { get; set; }
        [DataMember(Name = "avatar_b")]
        public String AvatarB { get; set; }
        /// <summary>
        /// AtmeControl shows AvatarC as each post's header image and falls back to a bundled icon
        /// when it is empty or fails to load.
        /// </summary>
        [DataMember(Name = "avatar_c")]
        public String AvatarC { get; set; }
        [DataMember(Name = "avatar_d")]
        public String AvatarD { get; set; }
        [DataMember(Name = "avatar_e")]
        public String AvatarE { get; set; }
        [DataMember(Name = "avatar")]
        public String Avatar { get; set; }
        [DataMember(Name = "birthday")]
        public String Birthday { get; set; }
        [DataMember(Name = "followStatus")]
        public String FollowStatus { get; set; }
        [DataMember(Name = "beFollowed")]
        public String BeFollowed { get; set; }
    }
}
