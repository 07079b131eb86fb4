
/*
 * Response type holding drive metadata under the JSON key "data".
 */
namespace ZenneNor.Public.Ajax.Drive
{
	public class DriveUpdateDirectoryMetadataResponse : BaseResponse 
	{
		/// <summary>
		/// JsonFx maps this property to and from "data".
		/// </summary>
		[JsonFx.Json.JsonName("data")]
		public DriveMeta Data { get; set; }
		
	}
}
