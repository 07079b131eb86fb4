/*
 * A document's permission entry with what the server knows about its recipient: the kind of
 * recipient, the name to show, the contact and, for a link, the share URL.
 */
using System.ComponentModel;
using JsonFx.Json;
using ZenneNor.Public.Ajax.Contacts;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.Public.Ajax.InfoStore
{
    /// <summary>
    /// The rights of one recipient on a single document, with the recipient's details.
    /// </summary>
    public class ExtendedObjectPermission
    {
        /// <summary>
        /// The id of the user, group or guest the rights are granted to.
        /// </summary>
        [JsonName("entity")]
        public int Entity { get; set; }

        /// <summary>
        /// The rights as a bit set (1 read, 2 write, 4 delete).
        /// </summary>
        [JsonName("bits")]
        public long Bits { get; set; }

        /// <summary>
        /// The kind of recipient.
        /// </summary>
        [JsonName("type")]
        public RecipientType Type { get; set; }

        /// <summary>
        /// The recipient's name to show.
        /// </summary>
        [JsonName("display_name")]
        public string DisplayName { get; set; }

        /// <summary>
        /// The recipient's contact data.
        /// </summary>
        [JsonName("contact")]
        public Contact Contact { get; set; }

        /// <summary>
        /// The URL of a link share.
        /// </summary>
        [JsonName("share_url")]
        [DefaultValue(null)]
        public string ShareURL { get; set; }
    }
}
