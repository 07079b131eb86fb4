/*
 * What the metadata of a Drive folder (DriveMeta) and of a Drive file (FileMeta) share: the name,
 * the share state, the dates and the links. Dates arrive as epoch numbers (JsonCreated,
 * JsonModified) and are read as DateTime through Created and Modified.
 */
using System;
using System.ComponentModel;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// Metadata shared by synchronised folders and files.
	/// </summary>
	public abstract class DriveItemMeta
	{
		[JsonName("name")]
		public string Name { get; set; }

		/// <summary>
		/// True when the folder or file is shared with others.
		/// </summary>
		[JsonName("shared")]
		[DefaultValue(null)]
		public bool? Shared { get; set; }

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
		/// The URL fragments that open the folder or file in the web interface.
		/// </summary>
		[JsonName("directLinkFragments")]
		[DefaultValue(null)]
		public string DirectLinkFragments { get; set; }

		/// <summary>
		/// The names of the web interface actions the folder or file can be opened with.
		/// </summary>
		[JsonName("jump")]
		[DefaultValue(null)]
		public string[] Jump { get; set; }
	}
}
