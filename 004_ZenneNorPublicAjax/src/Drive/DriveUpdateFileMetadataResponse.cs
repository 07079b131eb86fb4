
/*
 * Reply whose data member is read back as the file's updated metadata.
 */
namespace ZenneNor.Public.Ajax.Drive
{
	public class DriveUpdateFileMetadataResponse : BaseResponse
	{
		[JsonFx.Json.JsonName("data")]
		public FileMeta Data { get; set; }

	}
}
