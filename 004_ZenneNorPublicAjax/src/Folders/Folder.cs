/*
 * A folder of any module as the folder requests read and write it. Each property is backed by a
 * JsonIgnore'd field set through ChangeTracker.Set and carries the column id under which the
 * folder list and path requests send it, so FromCSV can map their rows. Subfolders is filled by
 * the caller (HttpAPI.GetSubfolders) and never sent.
 */
using System.ComponentModel;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Folders
{
    /// <summary>
    /// A folder on the server.
    /// </summary>
    public class Folder : OXCommonObject<Folder>
    {
        [JsonIgnore]
        private string title;

        [JsonIgnore]
        private string module;

        [JsonIgnore]
        private FolderType type = FolderType.Unknown;

        [JsonIgnore]
        private bool hasSubfolders;

        [JsonIgnore]
        private Permission[] permissions;

        /// <summary>
        /// The folder's name.
        /// </summary>
        [JsonName("title")]
        [DefaultValue(null)]
        [OXColumnID(300)]
        public string Title
        {
            get { return title; }
            set { Set(ref title, value, nameof(Title)); }
        }

        /// <summary>
        /// The module the folder belongs to, e.g. "mail", "infostore" or "system".
        /// </summary>
        [JsonName("module")]
        [DefaultValue(null)]
        [OXColumnID(301)]
        public string Module
        {
            get { return module; }
            set { Set(ref module, value, nameof(Module)); }
        }

        /// <summary>
        /// The kind of the folder.
        /// </summary>
        [JsonName("type")]
        [DefaultValue(FolderType.Unknown)]
        [OXColumnID(302)]
        public FolderType Type
        {
            get { return type; }
            set { Set(ref type, value, nameof(Type)); }
        }

        /// <summary>
        /// True when the folder has subfolders.
        /// </summary>
        [JsonName("subfolders")]
        [DefaultValue(false)]
        [OXColumnID(304)]
        public bool HasSubfolders
        {
            get { return hasSubfolders; }
            set { Set(ref hasSubfolders, value, nameof(HasSubfolders)); }
        }

        /// <summary>
        /// The users and groups that have rights on the folder.
        /// </summary>
        [JsonName("permissions")]
        [DefaultValue(null)]
        [OXColumnID(306)]
        public Permission[] Permissions
        {
            get { return permissions; }
            set { Set(ref permissions, value, nameof(Permissions)); }
        }

        /// <summary>
        /// The subfolders loaded by the caller; never sent to or read from the server.
        /// </summary>
        [JsonIgnore]
        public Folder[] Subfolders { get; set; }
    }
}
