/*
 * Describes share recipients and individual shares as JSON-mapped data. A recipient's type and
 * base token are written even when unset, while its other members are omitted when null. A share
 * info ties a URL and token to a file or folder version and, optionally, to the recipient it was
 * made for.
 */
using System;
using System.ComponentModel;

namespace ZenneNor.Public.Ajax.Drive
{
    /// <summary>
    /// Sent as the elements of the recipients array in invite bodies.
    /// </summary>
    public class ShareRecipient
	{
		[JsonFx.Json.JsonName("type")]
		public RecipientType Type { get; set; }

		[JsonFx.Json.JsonName("base_token")]
		public string BaseToken { get; set; }

		[JsonFx.Json.JsonName("password"), DefaultValue(null)]
		public string Password { get; set; }

		[JsonFx.Json.JsonName("email_address"), DefaultValue(null)]
		public string EmailAddress { get; set; }

		[JsonFx.Json.JsonName("entity"), DefaultValue(null)]
		public int? Entity { get; set; }

		[JsonFx.Json.JsonName("bits"), DefaultValue(null)]
		public int? Bits { get; set; }
	}


	public class DriveShareInfo
	{
		[JsonFx.Json.JsonName("share_url")]
		public string ShareURL { get; set; }
		[JsonFx.Json.JsonName("token")]
		public string Token { get; set; }

		[JsonFx.Json.JsonName("fileVersion"), DefaultValue(null)]
		public FileVersionWithPath FileVersion { get; set; }
		[JsonFx.Json.JsonName("directoryVersion"), DefaultValue(null)]
		public DirectoryVersion DirectoryVersion { get; set; }

		[JsonFx.Json.JsonName("recipient"), DefaultValue(null)]
		public ShareRecipient Recipient { get; set; }
    }

}
