/*
 * The metadata of one Drive folder: its id and names, who created and changed it and when, its
 * share state, the permissions on it, its links and, in a folder's .drive-meta file, the metadata
 * of its files. What it shares with FileMeta stands in DriveItemMeta.
 */
using System.ComponentModel;
using JsonFx.Json;
using ZenneNor.Public.Ajax.Folders;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// Metadata of a synchronised folder.
	/// </summary>
	public class DriveMeta : DriveItemMeta
	{
		[JsonName("id")]
		public string Id { get; set; }

		/// <summary>
		/// The name to show in the user's language, null when it is <see cref="Name"/>.
		/// </summary>
		[JsonName("localized_name")]
		[DefaultValue(null)]
		public string LocalizedName { get; set; }

		[JsonName("has_subfolders")]
		[DefaultValue(null)]
		public bool? HasSubfolders { get; set; }

		/// <summary>
		/// True when the folder can not be chosen for synchronisation.
		/// </summary>
		[JsonName("not_synchronizable")]
		[DefaultValue(false)]
		public bool NotSynchronizable { get; set; }

		/// <summary>
		/// True for a default folder of the user.
		/// </summary>
		[JsonName("default_folder")]
		[DefaultValue(null)]
		public bool? DefaultFolder { get; set; }

		[JsonName("created_by")]
		[DefaultValue(null)]
		public int? CreatedBy { get; set; }

		[JsonName("modified_by")]
		[DefaultValue(null)]
		public int? ModifiedBy { get; set; }

		[JsonName("permissions")]
		[DefaultValue(null)]
		public Permission[] Permissions { get; set; }

		[JsonName("extended_permissions")]
		[DefaultValue(null)]
		public ExtendedPermission[] ExtendedPermissions { get; set; }

		/// <summary>
		/// The metadata of the folder's files.
		/// </summary>
		[JsonName("files")]
		[DefaultValue(null)]
		public FileMeta[] Files { get; set; }
	}
}
