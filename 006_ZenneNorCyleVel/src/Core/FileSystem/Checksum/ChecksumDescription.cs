/*
 * Simple carriers used while computing checksums. Their properties are internal, so only this
 * assembly can read or set them, and a Checksum set on a FileDescription is used instead of
 * hashing that file.
 */
namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
	public class FileDescription
	{
		#region Internal Properties

		internal string Name { get; set; }

		internal string FullName { get; set; }

		internal string Checksum { get; set; }

		#endregion Internal Properties
	}

	public class DirectoryDescription
	{
		#region Internal Properties

		internal string FullPath { get; set; }

		internal string Checksum { get; set; }

		#endregion Internal Properties
	}
}
