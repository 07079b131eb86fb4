using System;
using System.ComponentModel;

namespace ZenneNor.Public.Ajax.Drive
{
    /// <summary>
    /// Maps a share link to JSON. URL, entity, newness flag and checksum are plain properties,
    /// while password, subfolder inclusion, meta and expiry pass through the base class's Set
    /// together with their property names. The expiry is held as a double, with double.MinValue
    /// meaning none, and ExpiryDate converts it to and from DateTime.
    /// </summary>
    public class ShareLink : ChangeTracker<ShareLink>
    {
       [JsonFx.Json.JsonName("url")]
       public String Url { get; set; }

       [JsonFx.Json.JsonName("entity")]
       public int Entity { get; set; }

       [JsonFx.Json.JsonName("is_new")]
       public bool IsNew { get; set; }

       [JsonFx.Json.JsonName("checksum")]
       public string Checksum { get; set; }

       /// <summary>
       /// The backing fields are excluded from JSON, so only the named public properties are
       /// mapped.
       /// </summary>
       [JsonFx.Json.JsonIgnore]
       private string password = null;

       [JsonFx.Json.JsonName("password"), DefaultValue(null)]
       public string Password
       {
           get { return password; }
           set { Set(ref password, value, "Password"); }
       }


        [JsonFx.Json.JsonIgnore]
        private bool includeSubfolders = false;

        [JsonFx.Json.JsonName("includeSubfolders"), DefaultValue(false)]
        public bool IncludeSubfolders
        {
            get { return includeSubfolders; }
            set { Set(ref includeSubfolders, value, "IncludeSubfolders"); }
        }


        [JsonFx.Json.JsonIgnore]
        private object meta = null;

        [JsonFx.Json.JsonName("meta"), DefaultValue(null)]
        public Object Meta
        {
            get { return meta; }
            set { Set(ref meta, value, "Meta"); }
        }


        /*
         * JSON serialized property, so unix timestamp
         */
        [JsonFx.Json.JsonIgnore]
        private double jsonExpiryDate = double.MinValue;

        /// <summary>
        /// double.MinValue is also the declared default, so an unset expiry is left out of
        /// serialized output.
        /// </summary>
        [JsonFx.Json.JsonName("expiry_date"), DefaultValue(double.MinValue), OXColumnID(201)]
        public double JsonExpiryDate
        {
            get { return jsonExpiryDate; }
            set { Set(ref jsonExpiryDate, value, "JsonExpiryDate"); }
        }


        /*
         * DateTime getter/setter for
         * convenience, no ajax meaning.
         */
        [JsonFx.Json.JsonIgnore]
        public DateTime ExpiryDate
        {
            // Round trip: DateTime.MinValue maps to double.MinValue and back, so an absent expiry
            // never reaches the Tools conversions.
            get { return (double.MinValue == JsonExpiryDate ? DateTime.MinValue : Tools.JsonDateToDateTime(JsonExpiryDate)); }
            set { JsonExpiryDate = (DateTime.MinValue == value ? double.MinValue : Tools.DateTimeToJsonDate(value)); }
        }
    }
}
