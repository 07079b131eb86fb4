/*
 * Builds a PUT call to the drive deleteLink action that targets either one file or one folder. The
 * root folder and API version go in as URL parameters, and the chosen item is serialized to JSON
 * as the PutData text. The reply's data member is kept untyped.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Drive
{
	public class DriveDeleteLinkResponse : BaseResponse 
	{
		[JsonFx.Json.JsonName("data")]
		public object Data { get; set; }
		
	}

	public class DriveDeleteLinkRequest : BaseRequest<DriveDeleteLinkResponse>
	{
		public int ApiVersion { get; set; }
		public string RootFolderID { get; set; }
		public DirectoryVersion DirectoryVersion { get; set; }
		public FileVersionWithPath FileVersion { get; set; }

		/// <summary>
		/// The folder constructor leaves FileVersion null, which is what steers PutData to the
		/// directory branch.
		/// </summary>
		public DriveDeleteLinkRequest(int apiVersion, string rootFolderID, DirectoryVersion directoryVersion)
		{
			ApiVersion = apiVersion;
			RootFolderID = rootFolderID;
			DirectoryVersion = directoryVersion;
		}

		public DriveDeleteLinkRequest(int apiVersion, string rootFolderID, FileVersionWithPath fileVersion )
		{
			ApiVersion = apiVersion;
			RootFolderID = rootFolderID;
			FileVersion = fileVersion;
		}


		public override RequestMethod Method
		{
			get { return RequestMethod.Put; }
		}

		public override string RelativeURL
		{
			get { return "/ajax/drive?action=deleteLink"; }
		}

		public override List<Parameter> URLParameters
		{
			get
			{
				List<Parameter> rtn = new List<Parameter>();
				rtn.Add(new Parameter("root", RootFolderID));
				rtn.Add(new Parameter("apiVersion", ApiVersion.ToString()));
				return rtn;
			}
		}

		public override String PutData
		{
			get
			{
				// A set FileVersion takes precedence, so if both properties are later assigned,
				// only the file is serialized and DirectoryVersion is ignored.
				if (FileVersion != null)
				{
					return JsonFx.Json.JsonWriter.Serialize(FileVersion);
				}
				else
				{
					return JsonFx.Json.JsonWriter.Serialize(DirectoryVersion);
				}
			}
		}
	}
}
