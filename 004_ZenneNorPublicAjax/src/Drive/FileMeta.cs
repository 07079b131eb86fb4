/*
 * The metadata of one file in a Drive folder: who created and changed it and when, its version,
 * lock and share state, its links and the permissions set on it. What it shares with DriveMeta
 * stands in DriveItemMeta.
 */
using System.ComponentModel;
using JsonFx.Json;
using ZenneNor.Public.Ajax.InfoStore;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// Metadata of a file in a synchronised folder.
	/// </summary>
	public class FileMeta : DriveItemMeta
	{
		/// <summary>
		/// The document's version.
		/// </summary>
		[JsonName("version")]
		[DefaultValue(null)]
		public string Version { get; set; }

		/// <summary>
		/// The id of the user who created the file.
		/// </summary>
		[JsonName("created_by")]
		public int CreatedBy { get; set; }

		/// <summary>
		/// The id of the user who changed the file last.
		/// </summary>
		[JsonName("modified_by")]
		public int ModifiedBy { get; set; }

		/// <summary>
		/// True when the file is locked.
		/// </summary>
		[JsonName("locked")]
		[DefaultValue(null)]
		public bool? Locked { get; set; }

		/// <summary>
		/// The link to a preview of the file.
		/// </summary>
		[JsonName("previewLink")]
		[DefaultValue(null)]
		public string Preview { get; set; }

		/// <summary>
		/// The link to a thumbnail of the file.
		/// </summary>
		[JsonName("thumbnailLink")]
		[DefaultValue(null)]
		public string Thumbnail { get; set; }

		[JsonName("object_permissions")]
		[DefaultValue(null)]
		public ObjectPermission[] ObjectPermissions { get; set; }

		[JsonName("extended_object_permissions")]
		[DefaultValue(null)]
		public ExtendedObjectPermission[] ExtendedObjectPermissions { get; set; }
	}
}
