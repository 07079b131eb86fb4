/*
 * Defines the getLink call and FileVersionWithPath, the path, name and checksum triple that
 * identifies a file version and that other drive requests reuse. The request is a PUT whose URL
 * carries root and API version. Its PutData is the JSON of either the file or the folder version,
 * and the reply's data member becomes a ShareLink.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ZenneNor.Public.Ajax.Drive
{
	public class DriveGetLinkResponse : BaseResponse
	{
		[JsonFx.Json.JsonName("data")]
		public ShareLink Result { get; set; }
	}

	/// <summary>
	/// Each member left null has a null default, so JsonFx's writer drops it and a partly filled
	/// instance serializes to fewer keys.
	/// </summary>
	public class FileVersionWithPath
	{
		public FileVersionWithPath()
		{ }

		public FileVersionWithPath(string path, string name, string checksum)
			: this()
		{
			Path = path;
			Name = name;
			Checksum = checksum;
		}

		[JsonFx.Json.JsonName("path"), DefaultValue(null)]
		public string Path { get; set; }
		[JsonFx.Json.JsonName("name"), DefaultValue(null)]
		public string Name { get; set; }
		[JsonFx.Json.JsonName("checksum"), DefaultValue(null)]
		public string Checksum { get; set; }

		/// <summary>
		/// Returns the object's own JSON form, the same text PutData produces for a file request,
		/// which makes it handy for logging.
		/// </summary>
		public override string ToString()
		{
			return JsonFx.Json.JsonWriter.Serialize(this);
		}
	}


	public class DriveGetLinkRequest : BaseRequest<DriveGetLinkResponse>
	{
		public int ApiVersion { get; set; }
		public string RootFolderID { get; set; }
		public DirectoryVersion DirectoryVersion { get; set; }
		public FileVersionWithPath FileVersion { get; set; }

		/// <summary>
		/// Choosing a constructor decides the target: this one leaves FileVersion null, so PutData
		/// falls through to the folder.
		/// </summary>
		public DriveGetLinkRequest(int apiVersion, string rootFolderID, DirectoryVersion directoryVersion)
		{
			ApiVersion = apiVersion;
			RootFolderID = rootFolderID;
			DirectoryVersion = directoryVersion;
		}

		public DriveGetLinkRequest(int apiVersion, string rootFolderID, FileVersionWithPath fileVersion)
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
			get { return "/ajax/drive?action=getLink"; }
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
				// A set FileVersion wins over DirectoryVersion.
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
