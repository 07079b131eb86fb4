/*
 * Builds a GET to the Drive quota action for one root folder, passing the root id and API version
 * as URL parameters. The answer's data is read into a single Quota.
 */
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// Reads the quota of a root folder: its limits and how much of them is used.
	/// </summary>
	public class DriveQuotaRequest : BaseRequest<DriveQuotaResponse>
	{
		public string RootFolderID { get; set; }

		public int ApiVersion { get; set; }

		public DriveQuotaRequest(string rootFolderID, int apiVersion)
		{
			RootFolderID = rootFolderID;
			ApiVersion = apiVersion;
		}

		public override RequestMethod Method
		{
			get { return RequestMethod.Get; }
		}

		public override string RelativeURL
		{
			get { return "/ajax/drive?action=quota"; }
		}

		public override List<Parameter> URLParameters
		{
			get
			{
				List<Parameter> rtn = new List<Parameter>();
				rtn.Add(new Parameter("root", RootFolderID));
				// Both parameters are always added, so a null root id still goes into the list.
				rtn.Add(new Parameter("apiVersion", ApiVersion.ToString()));
				return rtn;
			}
		}
	}

	public class DriveQuotaResponse : BaseResponse
	{
		[JsonFx.Json.JsonName("data")]
		public Quota Result { get; set; }
	}
}
