/*
 * Extends the contact data model with user fields: aliases, time zone, locale, group ids, contact
 * id and login info. Each property pairs a JsonName for serialization with an OXColumnID, numbered
 * 610 to 615 in declaration order. Each setter routes the value through the base Set helper
 * together with the property name. The backing fields carry JsonIgnore, so the properties alone
 * are written.
 */
using ZenneNor.Public.Ajax.Contacts;
using System.ComponentModel;

namespace ZenneNor.Public.Ajax.User
{
    public class User : ContactData<User>
    {
        [JsonFx.Json.JsonIgnore]
        private string[] aliases;
        [JsonFx.Json.JsonIgnore]
        private string timeZone;
        [JsonFx.Json.JsonIgnore]
        private string locale;
        [JsonFx.Json.JsonIgnore]
        private int[] groups;
        [JsonFx.Json.JsonIgnore]
        private string contactId;
        [JsonFx.Json.JsonIgnore]
        private string loginInfo;

        [JsonFx.Json.JsonName("aliases")]
        [DefaultValue(null)]
        [OXColumnID(610)]
        public string[] Aliases
        {
            get { return aliases; }
            // The string passed to Set matches the property name, and every setter below follows
            // the same pattern; a renamed property needs its string changed too.
            set { Set<string[]>(ref aliases, value, "Aliases"); }
        }

        [JsonFx.Json.JsonName("timezone")]
        [DefaultValue(null)]
        [OXColumnID(611)]
        public string TimeZone
        {
            get { return timeZone; }
            set { Set<string>(ref timeZone, value, "TimeZone"); }
        }

        [JsonFx.Json.JsonName("locale")]
        [DefaultValue(null)]
        [OXColumnID(612)]
        public string Locale
        {
            get { return locale; }
            set { Set<string>(ref locale, value, "Locale"); }
        }

        [JsonFx.Json.JsonName("groups")]
        [DefaultValue(null)]
        [OXColumnID(613)]
        public int[] Groups
        {
            get { return groups; }
            set { Set<int[]>(ref groups, value, "Groups"); }
        }

        [JsonFx.Json.JsonName("contact_id")]
        [DefaultValue(null)]
        [OXColumnID(614)]
        public string ContactId
        {
            get { return contactId; }
            set { Set<string>(ref contactId, value, "ContactId"); }
        }

        [JsonFx.Json.JsonName("login_info")]
        [DefaultValue(null)]
        [OXColumnID(615)]
        public string LoginInfo
        {
            get { return loginInfo; }
            set { Set<string>(ref loginInfo, value, "LoginInfo"); }
        }
    }
}
