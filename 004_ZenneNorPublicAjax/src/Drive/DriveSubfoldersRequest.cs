using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Drive
{
	/// <summary>
	/// Lists the folders below a folder with their metadata, for choosing what to synchronise. Without
	/// a parent the folders at the top of the user's Drive are listed.
	/// </summary>
	public class DriveSubfoldersRequest : BaseRequest<DriveSubfoldersResponse>
	{
		public string ParentFolderID { get; set; }

		public DriveSubfoldersRequest(string parentFolderID)
		{
			ParentFolderID = parentFolderID;
		}

		public override RequestMethod Method
		{
			get { return RequestMethod.Get; }
		}

		public override string RelativeURL
		{
			get { return "/ajax/drive?action=subfolders"; }
		}

		public override List<Parameter> URLParameters
		{
			get
			{
				List<Parameter> rtn = new List<Parameter>();
				if (!string.IsNullOrEmpty(ParentFolderID))
				{
					rtn.Add(new Parameter("parent", ParentFolderID));
				}
				return rtn;
			}
		}
	}
}
