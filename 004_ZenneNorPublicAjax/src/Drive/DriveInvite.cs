/*
 * Sends a PUT to the drive invite action that shares any mix of files and folders with a list of
 * recipients and an optional message. Root folder and API version go in the URL. The lists are
 * copied into a private struct whose JSON becomes PutData, and the reply's data member is read as
 * an array of strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZenneNor.Public.Ajax.Drive
{
	public class DriveInviteResponse : BaseResponse 
	{
		[JsonFx.Json.JsonName("data")]
		public string[] Tokens { get; set; }
		
	}

	public class DriveInviteRequest : BaseRequest<DriveInviteResponse>
	{
		public int ApiVersion { get; set; }
		public string RootFolderID { get; set; }
		public List<DirectoryVersion> DirectoryVersions { get; set; }
		public List<FileVersionWithPath> FileVersions { get; set; }
		public List<ShareRecipient> Recipients { get; set; }
		public string Message { get; set; }

		/// <summary>
		/// Gives the body fixed JSON key names. Arrays are used because the lists are converted
		/// before serialization, and each member left null is omitted because of its null default.
		/// </summary>
		private struct InviteData
		{ 
			[JsonFx.Json.JsonName("directoryVersions"), DefaultValue(null)]
			public DirectoryVersion[] DirectoryVersions { get; set; }
			[JsonFx.Json.JsonName("fileVersions"), DefaultValue(null)]
			public FileVersionWithPath[] FileVersions { get; set; }
			[JsonFx.Json.JsonName("recipients"), DefaultValue(null)]
			public ShareRecipient[] Recipients { get; set; }
			[JsonFx.Json.JsonName("message"), DefaultValue(null)]
			public string Message { get; set; }
		}

		/// <summary>
		/// The message parameter is optional and defaults to null, which keeps the message key out
		/// of the body.
		/// </summary>
		public DriveInviteRequest(int apiVersion, string rootFolderID, List<DirectoryVersion> directoryVersions, List<FileVersionWithPath> fileVersions, List<ShareRecipient> recipients, string message = null)
		{
			ApiVersion = apiVersion;
			RootFolderID = rootFolderID;
			DirectoryVersions = directoryVersions;
			FileVersions = fileVersions;
			Recipients = recipients;
			Message = message;
		}

		public override RequestMethod Method
		{
			get { return RequestMethod.Put; }
		}

		public override string RelativeURL
		{
			get { return "/ajax/drive?action=invite"; }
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
				// Each null list maps to a null array and so disappears from the JSON. For
				// example, an invite with only directories and recipients produces a body without
				// a fileVersions key, while an empty list still yields an empty array.
				InviteData data = new InviteData();
				data.FileVersions = FileVersions != null ? FileVersions.ToArray() : null;
				data.DirectoryVersions = DirectoryVersions != null ? DirectoryVersions.ToArray() : null;
				data.Recipients = Recipients != null ? Recipients.ToArray() : null;
				data.Message = Message;

				return JsonFx.Json.JsonWriter.Serialize(data);
			}

		}
    }
}
