/*
 * Describes a two-level catalog: a Categories reply holds an array of Category entries, and each
 * Category can carry its own SubCategory array under "catalog". Every field is a string or an
 * object of another contract type. A key missing from a reply leaves its property null, so an
 * absent catalog arrives as null, not as an empty array.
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
    public class Categories
    {
        [DataMember(Name = "data")]
        public Category[] Data { get; set; }
    }
    
    [DataContract]
    public class Category
    {
        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "category_id")]
        public string CategoryId { get; set; }

        [DataMember(Name = "method")]
        public string Method { get; set; }

        [DataMember(Name = "params")]
        public Params Params { get; set; }

        [DataMember(Name = "catalog")]
        public SubCategory[] Catalog { get; set; }
    }

    [DataContract]
    public class SubCategory
    {
        [DataMember(Name = "pic")]
        public string Pic { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "method")]
        public string Method { get; set; }

        [DataMember(Name = "params")]
        public Params Params { get; set; }

        /// <summary>
        /// Kept as the raw string from the reply; nothing here turns it into a bool, so compare it
        /// as text.
        /// </summary>
        [DataMember(Name = "is_hot")]
        public string IsHot { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }
    }
}
