/*
 * Builds a PUT to the Drive syncfolder action. Root, API version and the diagnostics flag always
 * go in the URL, and the push token and version go there only when they are non-empty. The client
 * and original directory versions and the file exclusions go in a JSON body built from the private
 * SyncFolderData struct. The answer reuses DriveSyncFoldersResponse.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// Synchronises one directory of a root folder: the server compares the directory's last known
	/// (original) version and the client's version with its own and answers with the actions that
	/// bring both sides together, as <see cref="DriveSyncFoldersRequest"/> does for all directories.
	/// </summary>
	public class DriveSyncFolderRequest : BaseRequest<DriveSyncFoldersResponse>
	{
		public string RootFolderID { get; set; }

		public DirectoryVersion OriginalVersion { get; set; }

		public DirectoryVersion ClientVersion { get; set; }

		public int ApiVersion { get; set; }

		public string PushToken { get; set; }

		public bool Diagnostics { get; set; }

		public string Version { get; set; }

		public List<FilePattern> FileExclusions { get; set; }

		public DriveSyncFolderRequest(string rootFolderID, DirectoryVersion originalVersion, DirectoryVersion clientVersion, int apiVersion, string pushToken)
		{
			RootFolderID = rootFolderID;
			OriginalVersion = originalVersion;
			ClientVersion = clientVersion;
			ApiVersion = apiVersion;
			PushToken = pushToken;
			// The list starts empty so callers can add patterns to it directly, but a caller may
			// still set it to null.
			FileExclusions = new List<FilePattern>();
		}

		public override RequestMethod Method
		{
			get { return RequestMethod.Put; }
		}

		public override string RelativeURL
		{
			get { return "/ajax/drive?action=syncfolder"; }
		}

		public override List<Parameter> URLParameters
		{
			get
			{
				List<Parameter> result = new List<Parameter>();
				result.Add(new Parameter("root", RootFolderID));
				result.Add(new Parameter("apiVersion", ApiVersion.ToString()));
				// bool.ToString gives the capitalised "True" or "False", so the flag is sent in
				// that form.
				result.Add(new Parameter("diagnostics", Diagnostics.ToString()));
				if (!string.IsNullOrEmpty(PushToken))
				{
					result.Add(new Parameter("pushToken", PushToken));
				}
				if (!string.IsNullOrEmpty(Version))
				{
					result.Add(new Parameter("version", Version));
				}
				return result;
			}
		}

		public override string PutData
		{
			get
			{
				// A null FileExclusions is sent as a null array; otherwise the list is turned into
				// an array for the serializer.
				return JsonWriter.Serialize(new SyncFolderData() { ClientVersion = ClientVersion, OriginalVersion = OriginalVersion, FileExclusions = FileExclusions != null ? FileExclusions.ToArray() : null });
			}
		}

		private struct SyncFolderData
		{
			[JsonName("clientVersion")]
			public DirectoryVersion ClientVersion { get; set; }

			[JsonName("originalVersion")]
			public DirectoryVersion OriginalVersion { get; set; }

			[JsonName("fileExclusions")]
			public FilePattern[] FileExclusions { get; set; }
		}
	}
}
