
/*
 * Reply whose data member is read as an array of folder metadata entries.
 */
namespace ZenneNor.Public.Ajax.Drive
{
	public class DriveSubfoldersResponse : BaseResponse
	{
		[JsonFx.Json.JsonName("data")]
		public DriveMeta[] Subfolders { get; set; }
	}
}
