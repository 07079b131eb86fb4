/*
 * One permission entry in folder and file update bodies, with member names matching the JSON keys.
 * Every member except bits is nullable with a null default, so only the members that are set
 * appear in the output. bits is a long without a default attribute and is always written, as 0
 * when not assigned.
 */
using ZenneNor.Public.Ajax.Contacts;
using System.ComponentModel;


namespace ZenneNor.Public.Ajax.Drive
{
    public class UpdatePermission
    {
		[JsonFx.Json.JsonName("type")]
        [DefaultValue(null)]
        public string type { get; set; }

        [JsonFx.Json.JsonName("email_address")]
        [DefaultValue(null)]
        public string email_address { get; set; }

        [JsonFx.Json.JsonName("display_name")]
        [DefaultValue(null)]
        public string display_name { get; set; }

        [JsonFx.Json.JsonName("bits")]
        public long bits { get; set; }

		[JsonFx.Json.JsonName("entity")]
        [DefaultValue(null)]
        public int? entity { get; set; }

        [JsonFx.Json.JsonName("group")]
        [DefaultValue(null)]
        public bool? group { get; set; }

        [JsonFx.Json.JsonName("password")]
        [DefaultValue(null)]
        public string password { get; set; }

        /// <summary>
        /// A nullable number here, so an absent expiry is null rather than a marker value like
        /// ShareLink's double.MinValue.
        /// </summary>
        [JsonFx.Json.JsonName("expiry_date")]
        [DefaultValue(null)]
        public double? expiry_date { get; set; }

        [JsonFx.Json.JsonName("share_url")]
        [DefaultValue(null)]
        public string share_url { get; set; }

        [JsonFx.Json.JsonName("isInherited")]
        [DefaultValue(null)]
        public bool? isInherited { get; set; }

        [JsonFx.Json.JsonName("includeSubfolders")]
        [DefaultValue(null)]
        public bool? includeSubfolders { get; set; }

    }
}
