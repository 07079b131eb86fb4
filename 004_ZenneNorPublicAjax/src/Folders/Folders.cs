using System;
using System.Collections.Generic;
using ZenneNor.Public.Ajax.Contacts;
using ZenneNor.Public.Ajax.Drive;
using JsonFx.Json;
using System.ComponentModel;

namespace ZenneNor.Public.Ajax.Folders 
{
public class ExtendedPermission
{
	[JsonName("entity")]
	public int Entity{ get; set; }

	[JsonName("bits")]
	public long Bits{ get; set; }

	[JsonName("type")]
	public RecipientType Type { get; set; }

	[JsonName("display_name")]
	public string DisplayName{ get; set; }

	[JsonName("contact")]
	public Contact Contact{ get; set; }

	[JsonName("share_url")]
	[DefaultValue(null)]
	public string ShareURL { get; set; }

	[JsonName("password")]
	[DefaultValue(null)]
	public string Password { get; set; }

	[JsonName("includeSubfolders")]
	public bool IncludeSubfolders { get; set; }

	[JsonName("isInherited")]
	public bool IsInherited { get; set; }
	
	[JsonName("expiry_date")]
	public double? JsonExpiryDate
	{
		get;
		set;
	}
	
	[JsonIgnore]
	public DateTime? ExpiryDate
	{
		get
		{
			if(this.JsonExpiryDate.HasValue)
			{
				return Tools.JsonDateToDateTime(this.JsonExpiryDate.Value);
			}
			else
			{
				return null;
			}
		}
	}
	
	[JsonIgnore]
	public PermissionFlags PermissionFlags 
	{
		get
		{
			return (PermissionFlags)this.Bits;
		}
		set
		{
			this.Bits = (long) value;
		}
	}
	
	[JsonIgnore]
	public string PermissionsBitmask { get {
		return Convert.ToString(Bits, 2).PadLeft(27, '0');
		} }
		
	[JsonIgnore]
	public bool Folder_NoPermissions { 
		get { return (PermissionFlags.folder_NoPermissions & this.PermissionFlags) == PermissionFlags.folder_NoPermissions; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.folder_NoPermissions: (long)this.PermissionFlags & ~(long)PermissionFlags.folder_NoPermissions); }
	}
	
	[JsonIgnore]
	public bool Folder_SeeFolder { 
		get { return (PermissionFlags.folder_SeeFolder & this.PermissionFlags) == PermissionFlags.folder_SeeFolder; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.folder_SeeFolder: (long)this.PermissionFlags & ~(long)PermissionFlags.folder_SeeFolder); }
	}
	
	[JsonIgnore]
	public bool Folder_CreateObjects { 
		get { return (PermissionFlags.folder_CreateObjects & this.PermissionFlags) == PermissionFlags.folder_CreateObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.folder_CreateObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.folder_CreateObjects); }
	}
	
	[JsonIgnore]
	public bool Folder_CreateSubfolders { 
		get { return (PermissionFlags.folder_CreateSubfolders & this.PermissionFlags) == PermissionFlags.folder_CreateSubfolders; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.folder_CreateSubfolders: (long)this.PermissionFlags & ~(long)PermissionFlags.folder_CreateSubfolders); }
	}
	
	[JsonIgnore]
	public bool Folder_Admin { 
		get { return (PermissionFlags.folder_Admin & this.PermissionFlags) == PermissionFlags.folder_Admin; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.folder_Admin: (long)this.PermissionFlags & ~(long)PermissionFlags.folder_Admin); }
	}
	
	[JsonIgnore]
	public bool Read_NoPermissions { 
		get { return (PermissionFlags.read_NoPermissions & this.PermissionFlags) == PermissionFlags.read_NoPermissions; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.read_NoPermissions: (long)this.PermissionFlags & ~(long)PermissionFlags.read_NoPermissions); }
	}
	
	[JsonIgnore]
	public bool Read_OwnObjects { 
		get { return (PermissionFlags.read_OwnObjects & this.PermissionFlags) == PermissionFlags.read_OwnObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.read_OwnObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.read_OwnObjects); }
	}
	
	[JsonIgnore]
	public bool Read_AllObjects { 
		get { return (PermissionFlags.read_AllObjects & this.PermissionFlags) == PermissionFlags.read_AllObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.read_AllObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.read_AllObjects); }
	}	

	[JsonIgnore]
	public bool Read_Admin { 
		get { return (PermissionFlags.read_Admin & this.PermissionFlags) == PermissionFlags.read_Admin; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.read_Admin: (long)this.PermissionFlags & ~(long)PermissionFlags.read_Admin); }
	}
	
	[JsonIgnore]
	public bool Modify_NoPermissions { 
		get { return (PermissionFlags.modify_NoPermissions & this.PermissionFlags) == PermissionFlags.modify_NoPermissions; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.modify_NoPermissions: (long)this.PermissionFlags & ~(long)PermissionFlags.modify_NoPermissions); }
	}
	
	[JsonIgnore]
	public bool Modify_OwnObjects { 
		get { return (PermissionFlags.modify_OwnObjects & this.PermissionFlags) == PermissionFlags.modify_OwnObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.modify_OwnObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.modify_OwnObjects); }
	}
	
	[JsonIgnore]
	public bool Modify_AllObjects { 
		get { return (PermissionFlags.modify_AllObjects & this.PermissionFlags) == PermissionFlags.modify_AllObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.modify_AllObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.modify_AllObjects); }
	}	

	[JsonIgnore]
	public bool Modify_Admin { 
		get { return (PermissionFlags.modify_Admin & this.PermissionFlags) == PermissionFlags.modify_Admin; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.modify_Admin: (long)this.PermissionFlags & ~(long)PermissionFlags.modify_Admin); }
	}
	
	[JsonIgnore]
	public bool Delete_NoPermissions { 
		get { return (PermissionFlags.delete_NoPermissions & this.PermissionFlags) == PermissionFlags.delete_NoPermissions; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.delete_NoPermissions: (long)this.PermissionFlags & ~(long)PermissionFlags.delete_NoPermissions); }
	}
	
	[JsonIgnore]
	public bool Delete_OwnObjects { 
		get { return (PermissionFlags.delete_OwnObjects & this.PermissionFlags) == PermissionFlags.delete_OwnObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.delete_OwnObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.delete_OwnObjects); }
	}
	
	[JsonIgnore]
	public bool Delete_AllObjects { 
		get { return (PermissionFlags.delete_AllObjects & this.PermissionFlags) == PermissionFlags.delete_AllObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.delete_AllObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.delete_AllObjects); }
	}	

	[JsonIgnore]
	public bool Delete_Admin { 
		get { return (PermissionFlags.delete_Admin & this.PermissionFlags) == PermissionFlags.delete_Admin; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.delete_Admin: (long)this.PermissionFlags & ~(long)PermissionFlags.delete_Admin); }
	}

	[JsonIgnore]
	public bool Admin_NoPermissions { 
		get { return (PermissionFlags.admin_NoPermissions & this.PermissionFlags) == PermissionFlags.admin_NoPermissions; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.admin_NoPermissions: (long)this.PermissionFlags & ~(long)PermissionFlags.admin_NoPermissions); }
	}
	
	[JsonIgnore]
	public bool Admin_ModifyPermissions { 
		get { return (PermissionFlags.admin_ModifyPermissions & this.PermissionFlags) == PermissionFlags.admin_ModifyPermissions; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.admin_ModifyPermissions: (long)this.PermissionFlags & ~(long)PermissionFlags.admin_ModifyPermissions); }
	}

	public override string ToString()
	{
		return JsonFx.Json.JsonWriter.Serialize(this);
	}
}

public class CreateFolderRequest : BaseRequest<CreateFolderResponse>
{
	private string folder_id;
	private Folder folder;

	public CreateFolderRequest(string folder_id, Folder folder)
	{
		this.folder_id = folder_id;
		this.folder = folder;
	}

	public override RequestMethod Method { get { return RequestMethod.Put; } }
	public override string RelativeURL { get { return "/ajax/folders?action=new"; } }
	public override List<Parameter> URLParameters { get { 
		List<Parameter> parameters = new List<Parameter>();
		parameters.Add(new Parameter("folder_id", folder_id));
		parameters.Add(new Parameter("tree", "0"));
		return parameters;
	} }
	public override string PutData { get { 
		return JsonFx.Json.JsonWriter.Serialize(this.folder); 
	} }
}

public class CreateFolderResponse : BaseResponse
{
	[JsonName("data")]
	public string ObjectID { get; set; }
}

public class DeleteFolderRequest : BaseRequest<DeleteFolderResponse>
{
	public string FolderID { get; set; }
	public string TimeStamp { get; set; }
	public bool? HardDelete { get; set; }

	public DeleteFolderRequest(Folder folder, string timestamp) : this(folder.Id, timestamp)	{}
	
	public DeleteFolderRequest(string folderID, string timestamp)
	{
		FolderID = folderID;
		TimeStamp = timestamp;
	}
	
	public DeleteFolderRequest(string folderID, string timestamp, bool hardDelete) : this(folderID, timestamp)
	{
		HardDelete = hardDelete;
	}

	public override RequestMethod Method { get { return RequestMethod.Put; } }
	public override string RelativeURL { get { return "/ajax/folders?action=delete"; } }
	public override List<Parameter> URLParameters { get { 
		List<Parameter> parameters = new List<Parameter>();
		parameters.Add(new Parameter("timestamp", TimeStamp));
		if(HardDelete.HasValue)
		{
			parameters.Add(new Parameter("hardDelete", HardDelete.Value.ToString()));
		}
		return parameters;
	} }
	public override string PutData { get { 
		return JsonFx.Json.JsonWriter.Serialize(new string[]{FolderID}); 
	} }
}

public class DeleteFolderResponse : BaseResponse
{
	[JsonName("data")]
	public object Data { get; set; }
}

public class FolderGetRequest : BaseRequest<FolderGetResponse>
{
	private string id;
	private string tree;
	private string columns;

	public FolderGetRequest( string id, string tree, string columns)
	{
		this.id = id;
		this.tree = tree;
		this.columns = columns;
	}

	public override RequestMethod Method { get { return RequestMethod.Get; } }
	public override string RelativeURL { get { return "/ajax/folders?action=get"; } }
	public override List<Parameter> URLParameters { get { 
		List<Parameter> parameters = new List<Parameter>();
		parameters.Add(new Parameter("id", id));
		parameters.Add(new Parameter("tree", tree));
		parameters.Add(new Parameter("columns", columns));
		return parameters;
	} }
}

public class FolderGetResponse : BaseResponse
{
	[JsonName("data")]
	public Folder Folder { get; set; }
}
}
