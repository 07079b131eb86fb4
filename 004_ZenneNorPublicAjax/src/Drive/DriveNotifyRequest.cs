/*
 * Builds a PUT to the Drive notify action. The root folder id and API version go in the URL. The
 * target item, the entity ids to notify and an optional message go in a JSON body. Each
 * constructor fills only one of FileVersion or DirectoryVersion, and PutData reads whichever one
 * is set.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// Sends a notification about a shared file or directory to users, groups or guests that
	/// already have permissions on it.
	/// </summary>
	public class DriveNotifyRequest : BaseRequest<DriveNotifyResponse>
	{
		public DriveNotifyRequest(FileVersionWithPath fileVersion, string rootFolderID, int[] entities, string message, int apiVersion)
		{
			FileVersion = fileVersion;
			RootFolderID = rootFolderID;
			Entities = entities;
			Message = message;
			ApiVersion = apiVersion;
		}

		public DriveNotifyRequest(DirectoryVersion directoryVersion, string rootFolderID, int[] entities, string message, int apiVersion)
		{
			DirectoryVersion = directoryVersion;
			RootFolderID = rootFolderID;
			Entities = entities;
			Message = message;
			ApiVersion = apiVersion;
		}

		public int ApiVersion { get; set; }
		public string RootFolderID { get; set; }
		public DirectoryVersion DirectoryVersion { get; set; }
		public FileVersionWithPath FileVersion { get; set; }
		public int[] Entities { get; set; }
		public string Message { get; set; }

		public override string RelativeURL
		{
			get { return "/ajax/drive?action=notify"; }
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
				// If both versions are set, the file wins and the directory is ignored. If neither
				// is set, the body holds only the entities and perhaps the message.
				if (FileVersion != null)
				{
					jsonObject.Add("path", FileVersion.Path);
					jsonObject.Add("name", FileVersion.Name);
					jsonObject.Add("checksum", FileVersion.Checksum);
				}
				else if (DirectoryVersion != null)
				{
					// A directory is sent with only its path and checksum; unlike a file, it has
					// no name key.
					jsonObject.Add("path", DirectoryVersion.Path);
					jsonObject.Add("checksum", DirectoryVersion.Checksum);
				}

				// Entities is added even when it is null, so the key is always present in the
				// body.
				jsonObject.Add("entities", Entities);

				// A null or empty message is left out rather than sent as an empty string.
				if (!String.IsNullOrEmpty(Message))
				{
					jsonObject.Add("message", Message);
				}

				return JsonFx.Json.JsonWriter.Serialize(jsonObject);
			}
		}
	}
}
