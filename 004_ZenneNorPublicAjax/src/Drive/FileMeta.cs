/*
 * The metadata of one file in a Drive folder: who created and changed it and when, its version,
 * lock and share state, its links and the permissions set on it. Dates arrive as epoch numbers
 * (JsonCreated, JsonModified) and are read as DateTime through Created and Modified.
 */
using System;
using System.ComponentModel;
using JsonFx.Json;
using ZenneNor.Public.Ajax.InfoStore;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// Metadata of a file in a synchronised folder.
	/// </summary>
	public class FileMeta
	{
		[JsonName("name")]
		public string Name { get; set; }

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

		[JsonName("created")]
		[DefaultValue(null)]
		public double? JsonCreated { get; set; }

		[JsonIgnore]
		public DateTime? Created
		{
			get { return JsonCreated == null ? (DateTime?)null : Tools.JsonDateToDateTime(JsonCreated.Value); }
		}

		[JsonName("modified")]
		[DefaultValue(null)]
		public double? JsonModified { get; set; }

		[JsonIgnore]
		public DateTime? Modified
		{
			get { return JsonModified == null ? (DateTime?)null : Tools.JsonDateToDateTime(JsonModified.Value); }
		}

		/// <summary>
		/// True when the file is locked.
		/// </summary>
		[JsonName("locked")]
		[DefaultValue(null)]
		public bool? Locked { get; set; }

		/// <summary>
		/// True when the file is shared with others.
		/// </summary>
		[JsonName("shared")]
		[DefaultValue(null)]
		public bool? Shared { get; set; }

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

		/// <summary>
		/// The URL fragments that open the file in the web interface.
		/// </summary>
		[JsonName("directLinkFragments")]
		[DefaultValue(null)]
		public string DirectLinkFragments { get; set; }

		/// <summary>
		/// The names of the web interface actions the file can be opened with.
		/// </summary>
		[JsonName("jump")]
		[DefaultValue(null)]
		public string[] Jump { get; set; }

		[JsonName("object_permissions")]
		[DefaultValue(null)]
		public ObjectPermission[] ObjectPermissions { get; set; }

		[JsonName("extended_object_permissions")]
		[DefaultValue(null)]
		public ExtendedObjectPermission[] ExtendedObjectPermissions { get; set; }
	}
}
