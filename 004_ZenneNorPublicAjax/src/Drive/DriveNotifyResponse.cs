
/*
 * Reply type for a drive notify call, with its data member left untyped.
 */
namespace ZenneNor.Public.Ajax.Drive
{
	public class DriveNotifyResponse : BaseResponse 
	{
		[JsonFx.Json.JsonName("data")]
		public object Data { get; set; }
		
	}
}
