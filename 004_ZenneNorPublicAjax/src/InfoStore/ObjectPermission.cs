/*
 * One entry of a document's permission list: the user or group it is granted to and its rights
 * on the document as a bit set (1 read, 2 write, 4 delete).
 */
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.InfoStore
{
    /// <summary>
    /// The rights of one user or group on a single document.
    /// </summary>
    public class ObjectPermission
    {
        /// <summary>
        /// The id of the user or group the rights are granted to.
        /// </summary>
        [JsonName("entity")]
        public int Entity { get; set; }

        /// <summary>
        /// The rights as a bit set.
        /// </summary>
        [JsonName("bits")]
        public int Bits { get; set; }

        /// <summary>
        /// True when <see cref="Entity"/> is a group.
        /// </summary>
        [JsonName("group")]
        public bool Group { get; set; }
    }
}
