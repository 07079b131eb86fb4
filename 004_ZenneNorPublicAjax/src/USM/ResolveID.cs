/*
 * JSON payload for the USM resolveIDs call, holding user, password, device, a folder uuid and an
 * array of object uuids. The backing fields are marked JsonIgnore, so only the properties are
 * written, under the snake_case names given by JsonName. Every setter goes through the base
 * class's Set helper and passes the property name as a string. A renamed property therefore needs
 * that string changed too.
 */
using System.ComponentModel;
namespace ZenneNor.Public.Ajax.USM
{
    public class ResolveID : OXCommonObject<ResolveID>
    {
        [JsonFx.Json.JsonIgnore]
        private string user = null;
        [JsonFx.Json.JsonIgnore]
        private string password = null;
        [JsonFx.Json.JsonIgnore]
        private string device = null;
        [JsonFx.Json.JsonIgnore]
        private string folder_uuid = null;
        /// <summary>
        /// Typed as System.Array, so an array of any element type can be assigned.
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        private System.Array object_uuids = null;
        
        [JsonFx.Json.JsonName("user")]
        [DefaultValue(null)]
        public string User
        {
            get { return this.user; }
            set { Set<string>(ref this.user, value, "User"); }
        }
        
        [JsonFx.Json.JsonName("password")]
        [DefaultValue(null)]
        public string Password
        {
            get { return this.password; }
            set { Set<string>(ref this.password, value, "Password"); }
        }

        [JsonFx.Json.JsonName("device")]
        [DefaultValue(null)]
        public string Device
        {
            get { return this.device; }
            set { Set<string>(ref this.device, value, "Device"); }
        }

        [JsonFx.Json.JsonName("folder_uuid")]
        [DefaultValue(null)]
        public string FolderUUID
        {
            get { return this.folder_uuid; }
            set { Set<string>(ref this.folder_uuid, value, "FolderUUID"); }
        }

        [JsonFx.Json.JsonName("object_uuids")]
        [DefaultValue(null)]
        public System.Array ObjectUUIDS
        {
            get { return this.object_uuids; }
            set { Set<System.Array>(ref this.object_uuids, value, "ObjectUUIDS"); }
        }
    }
}
