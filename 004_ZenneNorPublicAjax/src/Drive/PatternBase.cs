/*
 * Exclusion patterns sent with the Drive synchronisation requests: files or directories whose
 * path (and, for files, name) match are left out of the synchronisation on both sides.
 */
using System.ComponentModel;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// What file and directory exclusion patterns share.
	/// </summary>
	public abstract class PatternBase
	{
		/// <summary>
		/// How <see cref="Path"/> (and a file pattern's name) is matched.
		/// </summary>
		[JsonName("type")]
		public PatternType Type { get; set; }

		/// <summary>
		/// The directory path, relative to the root folder, starting with '/'.
		/// </summary>
		[JsonName("path")]
		[DefaultValue(null)]
		public string Path { get; set; }

		/// <summary>
		/// True when the match is case sensitive.
		/// </summary>
		[JsonName("caseSensitive")]
		public bool CaseSensitive { get; set; }
	}

	/// <summary>
	/// Excludes the files whose directory and name match.
	/// </summary>
	public class FilePattern : PatternBase
	{
		/// <summary>
		/// The file name to match.
		/// </summary>
		[JsonName("name")]
		[DefaultValue(null)]
		public string Name { get; set; }
	}

	/// <summary>
	/// Excludes the directories whose path matches.
	/// </summary>
	public class DirectoryPattern : PatternBase
	{
	}
}
