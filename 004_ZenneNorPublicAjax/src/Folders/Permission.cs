/*
 * One entry of a folder's permission list: the user or group it is granted to and its rights as
 * one bit set, read and written through the flag properties of PermissionBase.
 */
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Folders
{
    /// <summary>
    /// The rights of one user or group on a folder.
    /// </summary>
    public class Permission : PermissionBase
    {
        /// <summary>
        /// The id of the user or group the rights are granted to.
        /// </summary>
        [JsonName("entity")]
        public int Entity { get; set; }

        /// <summary>
        /// The rights as a bit set, see <see cref="PermissionFlags"/>.
        /// </summary>
        [JsonName("bits")]
        public override long Bits { get; set; }

        /// <summary>
        /// True when <see cref="Entity"/> is a group.
        /// </summary>
        [JsonName("group")]
        public bool Group { get; set; }
    }
}
