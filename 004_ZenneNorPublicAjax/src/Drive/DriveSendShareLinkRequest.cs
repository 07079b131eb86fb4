/*
 * Sends a PUT to the drive sendLink action for one file or folder, its recipients and an optional
 * message. The reply is parsed with the same response type getLink uses, whose data member is a
 * ShareLink. The body is built as a dictionary, so keys appear only for the parts that are set.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Drive
{
	public class DriveSendShareLinkRequest : BaseRequest<DriveGetLinkResponse>
	{
		/// <summary>
		/// Each recipient is given as a string array, and the nested arrays are passed through
		/// unchanged into the JSON body.
		/// </summary>
		public DriveSendShareLinkRequest(int apiVersion, string rootFolderID, DirectoryVersion directoryVersion, string[][] recipients, string message)
		{
			ApiVersion = apiVersion;
			RootFolderID = rootFolderID;
			DirectoryVersion = directoryVersion;
			Recipients = recipients;
			Message = message;
		}

		public DriveSendShareLinkRequest(int apiVersion, string rootFolderID, FileVersionWithPath fileVersion, string[][] recipients, string message)
		{
			ApiVersion = apiVersion;
			RootFolderID = rootFolderID;
			FileVersion = fileVersion;
			Recipients = recipients;
			Message = message;
		}

		public int ApiVersion { get; set; }
		public string RootFolderID { get; set; }
		public DirectoryVersion DirectoryVersion { get; set; }
		public FileVersionWithPath FileVersion { get; set; }
		public string[][] Recipients { get; set; }
		public string Message { get; set; }



		public override string RelativeURL
		{
			get { return "/ajax/drive?action=sendLink"; }
		}

		public override RequestMethod Method
		{
			get { return RequestMethod.Put; }
		}


		public override List<Parameter> URLParameters
		{
			get
			{
				List<Parameter> rtn = new List<Parameter>();
				// Unlike most sibling requests, apiVersion is added before root.
				rtn.Add(new Parameter("apiVersion", ApiVersion.ToString()));
				rtn.Add(new Parameter("root", RootFolderID));
				return rtn;
			}
		}


		public override String PutData
		{
			get
			{
				Dictionary<String, Object> jsonObject = new Dictionary<string, object>();
				// File wins over folder. With neither set, the body carries no path, name or
				// checksum at all.
				if (FileVersion != null)
				{
					jsonObject.Add("path", FileVersion.Path);
					jsonObject.Add("name", FileVersion.Name);
					jsonObject.Add("checksum", FileVersion.Checksum);
				}
				else if (DirectoryVersion != null)
				{
					jsonObject.Add("path", DirectoryVersion.Path);
					jsonObject.Add("checksum", DirectoryVersion.Checksum);
				}

				// An empty message is treated like a missing one, so the key is left out.
				if (!String.IsNullOrEmpty(Message))
				{
					jsonObject.Add("message", Message );
				}

				// Recipients is added unconditionally, even when it is null.
				jsonObject.Add("recipients", Recipients);

				return JsonFx.Json.JsonWriter.Serialize(jsonObject);
			}
		}
	}



}
