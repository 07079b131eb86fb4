/*
 * Reads the reply's data array into Group objects.
 */
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Groups 
{
public class GroupSearchResponse : BaseResponse
{
	[JsonName("data")]
	public Group[] Groups { get; set; }
}
}
