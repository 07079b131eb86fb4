/*
 * Reads the metadata of a folder from the JSON text of its .drive-meta file, which the server
 * hands out as a virtual file of each synchronised folder.
 */
namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// Creates <see cref="DriveMeta"/> instances.
	/// </summary>
	public static class DriveMetaFactory
	{
		/// <summary>
		/// Reads a folder's metadata from JSON text.
		/// </summary>
		/// <param name="json">The content of a .drive-meta file.</param>
		public static DriveMeta CreateFromJson(string json)
		{
			return JsonFx.Json.JsonReader.Deserialize<DriveMeta>(json);
		}
	}
}
