/*
 * A file state as the Drive synchronisation knows it: the file's name in its directory and the MD5
 * checksum of its content. Sent in client/original version lists and read from actions.
 */
using System.ComponentModel;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// The name and checksum of one file version.
	/// </summary>
	public class FileVersion
	{
		public FileVersion()
		{
		}

		public FileVersion(string name, string checksum) : this()
		{
			Name = name;
			Checksum = checksum;
		}

		/// <summary>
		/// The file name.
		/// </summary>
		[JsonName("name")]
		[DefaultValue(null)]
		public string Name { get; set; }

		/// <summary>
		/// The MD5 checksum of the file content.
		/// </summary>
		[JsonName("checksum")]
		[DefaultValue(null)]
		public string Checksum { get; set; }

		public override string ToString()
		{
			return JsonWriter.Serialize(this);
		}
	}
}
