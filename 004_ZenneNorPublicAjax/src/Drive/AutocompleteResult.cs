/*
 * Holds one autocomplete suggestion mapped to JSON: an optional entity number and recipient type,
 * a display name and a linked contact record.
 */
using System;
using ZenneNor.Public.Ajax.Contacts;
using System.ComponentModel;


namespace ZenneNor.Public.Ajax.Drive
{
    public class AutocompleteResult
	{
		[JsonFx.Json.JsonName("entity")]
        [DefaultValue(null)]
        public int? Entity { get; set; }


        [JsonFx.Json.JsonName("type")]
        [DefaultValue(null)]
        public RecipientType? Type { get; set; }

        [JsonFx.Json.JsonName("display_name")]
        public string DisplayName { get; set; }

        [JsonFx.Json.JsonName("contact")]
        public Contact Contact { get; set; }
    }
}
