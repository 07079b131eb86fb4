using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// Looks up users, groups and contacts whose name or address matches what was typed so far, to
	/// pick recipients of a share.
	/// </summary>
	public class DriveAutocompleteRequest : BaseRequest<DriveAutocompleteResponse>
	{
		public string Query { get; set; }

		public DriveAutocompleteRequest(string query)
		{
			Query = query;
		}

		public override RequestMethod Method
		{
			get { return RequestMethod.Get; }
		}

		public override string RelativeURL
		{
			get { return "/ajax/drive?action=autocomplete"; }
		}

		public override List<Parameter> URLParameters
		{
			get
			{
				List<Parameter> rtn = new List<Parameter>();
				rtn.Add(new Parameter("query", Query));
				return rtn;
			}
		}
	}

	public class DriveAutocompleteResponse : BaseResponse
	{
		[JsonFx.Json.JsonName("data")]
		public AutocompleteResult[] Results { get; set; }
	}
}
