using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// Waits for changes (long polling): the server holds the request until something in the root
	/// folder(s) changes or its wait time is over, and answers with the sync actions to run, or with
	/// none when the time is over.
	/// </summary>
	public class DriveListenRequest : BaseRequest<DriveListenResponse>
	{
		public string RootFolderID { get; set; }

		/// <summary>
		/// Several root folders to listen on, used when <see cref="RootFolderID"/> is null.
		/// </summary>
		public string[] RootFolderIDs { get; set; }

		public string PushToken { get; set; }

		public int ApiVersion { get; set; }

		/// <summary>
		/// How actions of several root folders are reported, e.g. "separate": one action per root.
		/// </summary>
		public string Mode { get; set; }

		public DriveListenRequest(string rootFolderID, string pushToken, int apiVersion, string mode)
		{
			RootFolderID = rootFolderID;
			PushToken = pushToken;
			ApiVersion = apiVersion;
			Mode = mode;
		}

		public override RequestMethod Method
		{
			get { return RequestMethod.Get; }
		}

		public override string RelativeURL
		{
			get { return "/ajax/drive?action=listen"; }
		}

		public override List<Parameter> URLParameters
		{
			get
			{
				List<Parameter> result = new List<Parameter>();
				if (RootFolderID != null)
				{
					result.Add(new Parameter("root", RootFolderID));
				}
				else if (RootFolderIDs != null)
				{
					result.Add(new Parameter("root", string.Join(",", RootFolderIDs)));
				}
				if (!string.IsNullOrEmpty(PushToken))
				{
					result.Add(new Parameter("pushToken", PushToken));
				}
				result.Add(new Parameter("apiVersion", ApiVersion.ToString()));
				if (!string.IsNullOrEmpty(Mode))
				{
					result.Add(new Parameter("mode", Mode));
				}
				return result;
			}
		}
	}

	public class DriveListenResponse : BaseResponse
	{
		/// <summary>
		/// The actions to run, each naming its root folder; empty when nothing changed.
		/// </summary>
		[JsonName("data")]
		public DriveAction<DirectoryVersion>[] Actions { get; set; }
	}
}
