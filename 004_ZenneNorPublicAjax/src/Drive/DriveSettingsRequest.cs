using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// Reads the server's Drive settings for a root folder: quota, links, versions and the sharing
	/// capabilities, with texts in the given language.
	/// </summary>
	public class DriveSettingsRequest : BaseRequest<DriveSettingsResponse>
	{
		public string RootFolderID { get; set; }

		/// <summary>
		/// The language of the texts in the answer, e.g. "en-US"; none when null.
		/// </summary>
		public string Language { get; set; }

		public DriveSettingsRequest(string rootFolderID)
		{
			RootFolderID = rootFolderID;
		}

		public override RequestMethod Method
		{
			get { return RequestMethod.Get; }
		}

		public override string RelativeURL
		{
			get { return "/ajax/drive?action=settings"; }
		}

		public override List<Parameter> URLParameters
		{
			get
			{
				List<Parameter> rtn = new List<Parameter>();
				rtn.Add(new Parameter("root", RootFolderID));
				if (!string.IsNullOrEmpty(Language))
				{
					rtn.Add(new Parameter("language", Language));
				}
				return rtn;
			}
		}
	}

	public class DriveSettingsResponse : BaseResponse
	{
		[JsonName("data")]
		public DriveSettings Result { get; set; }
	}

	/// <summary>
	/// The server's Drive settings.
	/// </summary>
	public class DriveSettings
	{
		/// <summary>
		/// The quota limits and their use.
		/// </summary>
		[JsonName("quota")]
		public QuotaRestriction[] Quota { get; set; }

		/// <summary>
		/// Where the user can manage the quota.
		/// </summary>
		[JsonName("quotaManageLink")]
		public string QuotaManageLink { get; set; }

		[JsonName("helpLink")]
		public string HelpLink { get; set; }

		[JsonName("serverVersion")]
		public string ServerVersion { get; set; }

		/// <summary>
		/// The highest Drive API version the server supports, e.g. "7".
		/// </summary>
		[JsonName("supportedApiVersion")]
		public string SupportedApiVersion { get; set; }

		/// <summary>
		/// The lowest Drive API version the server accepts.
		/// </summary>
		[JsonName("minApiVersion")]
		public string MinApiVersion { get; set; }

		/// <summary>
		/// The sharing features available to the user, e.g. "invite_guests".
		/// </summary>
		[JsonName("capabilities")]
		public string[] Capabilities { get; set; }
	}
}
