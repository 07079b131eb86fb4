/*
 * Requests, via GET on the drive shares action, the items shared from a root folder. The reply's
 * data object splits them into file metadata and folder metadata arrays. Only the API version and
 * root ID are sent, both as URL parameters.
 */
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Drive
{
	public class DriveSharesResponse : BaseResponse
	{
		[JsonFx.Json.JsonName("data")]
		public Shares Result { get; set; }

		/// <summary>
		/// Shape of the data member: the files and directories keys each map to an array of
		/// metadata entries.
		/// </summary>
		public class Shares
		{
			[JsonFx.Json.JsonName("files")]
			public FileMeta[] Files { get; set; }
			[JsonFx.Json.JsonName("directories")]
			public DriveMeta[] Directories { get; set; }
		}
	}
	public class DriveSharesRequest : BaseRequest<DriveSharesResponse>
	{
		public int ApiVersion { get; set; }
		public string RootFolderID { get; set; }


		public DriveSharesRequest(int apiVersion, string rootFolderID)
		{
			ApiVersion = apiVersion;
			RootFolderID = rootFolderID;
		}
	
		public override RequestMethod Method
		{
			get { return RequestMethod.Get; }
		}

		public override string RelativeURL
		{
			get { return "/ajax/drive?action=shares"; }
		}

		public override List<Parameter> URLParameters
		{
			get
			{
				List<Parameter> rtn = new List<Parameter>();
				rtn.Add(new Parameter("apiVersion", ApiVersion.ToString()));
				rtn.Add(new Parameter("root", RootFolderID));
				return rtn;
			}
		}
    }
}
