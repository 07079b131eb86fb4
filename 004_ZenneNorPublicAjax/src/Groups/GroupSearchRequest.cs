/*
 * Searches groups with a PUT to the group search action, sending the pattern as the only field of
 * a JSON object.
 */
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Groups 
{
public class GroupSearchRequest : BaseRequest<GroupSearchResponse>
{
	public string Pattern { get; set; }
	
	public GroupSearchRequest ( string pattern)
	{
		Pattern = pattern;
	}
	
	public override RequestMethod Method { get { return RequestMethod.Put; } }
	public override string RelativeURL { get { return "/ajax/group?action=search"; } }
	public override string PutData { get 
	{
		// E.g. Pattern sales gives the body {"pattern":"sales"}.
		SearchPatternHolder holder = new SearchPatternHolder(Pattern);
		return JsonWriter.Serialize(holder);
	} }
	
	public class SearchPatternHolder
	{
		[JsonName("pattern")]
		public string Pattern { get; set; }
		
		public SearchPatternHolder (string pattern)
		{
			Pattern = pattern;
		}
	}
}
}
