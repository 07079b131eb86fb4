using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// Asks for the web interface address that opens a file or directory with one of its jump
	/// actions (e.g. "preview", "edit"). The address signs the browser in with a token pair: the
	/// server's part is in the address, the client's part is appended when
	/// <see cref="DriveJumpResult.AppendClientToken"/> says so.
	/// </summary>
	public class DriveJumpRequest : BaseRequest<DriveJumpResponse>
	{
		public string AuthId { get; set; }
		public string ClientToken { get; set; }
		public string JumpMethod { get; set; }
		public string RootFolderID { get; set; }
		public string Path { get; set; }
		public string Name { get; set; }

		public DriveJumpRequest(string authId, string clientToken, string jumpMethod, string rootFolderID, string path, string name)
		{
			AuthId = authId;
			ClientToken = clientToken;
			JumpMethod = jumpMethod;
			RootFolderID = rootFolderID;
			Path = path;
			Name = name;
		}

		public override RequestMethod Method
		{
			get { return RequestMethod.Get; }
		}

		public override string RelativeURL
		{
			get { return "/ajax/drive?action=jump"; }
		}

		public override List<Parameter> URLParameters
		{
			get
			{
				List<Parameter> rtn = new List<Parameter>();
				rtn.Add(new Parameter("authId", AuthId));
				rtn.Add(new Parameter("clientToken", ClientToken));
				rtn.Add(new Parameter("method", JumpMethod));
				rtn.Add(new Parameter("root", RootFolderID));
				rtn.Add(new Parameter("path", Path));
				if (!string.IsNullOrEmpty(Name))
				{
					rtn.Add(new Parameter("name", Name));
				}
				return rtn;
			}
		}
	}

	public class DriveJumpResponse : BaseResponse
	{
		[JsonName("data")]
		public DriveJumpResult Data { get; set; }
	}

	public class DriveJumpResult
	{
		/// <summary>
		/// The web interface address to open.
		/// </summary>
		[JsonName("redirectUrl")]
		public string RedirectURL { get; set; }

		/// <summary>
		/// True when "&amp;clientToken=" and the request's client token must be appended.
		/// </summary>
		[JsonName("appendClientToken")]
		public bool AppendClientToken { get; set; }
	}
}
