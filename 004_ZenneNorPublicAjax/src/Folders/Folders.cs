/*
 * Models folder permission entries and the create, delete and get calls of the folders Ajax
 * action, with each request tied to its response type through BaseRequest<T>. Each request
 * supplies its HTTP method, a relative URL that names the action, its query parameters and, for
 * PUT, a JSON body built with JsonFx. The response classes map the reply's data field. Permission
 * entries keep all rights in one long Bits value; every boolean flag property, PermissionFlags and
 * PermissionsBitmask are views that read or rewrite those bits. The views carry JsonIgnore, so
 * only the raw bits travel in JSON.
 */
using System;
using System.Collections.Generic;
using ZenneNor.Public.Ajax.Contacts;
using ZenneNor.Public.Ajax.Drive;
using JsonFx.Json;
using System.ComponentModel;

namespace ZenneNor.Public.Ajax.Folders 
{
/// <summary>
/// A permission entry as exchanged in JSON: the rights bits plus entity, recipient type, display
/// name, contact, optional share URL and password, two boolean JSON flags and an optional expiry.
/// </summary>
public class ExtendedPermission : PermissionBase
{
	[JsonName("entity")]
	public int Entity{ get; set; }

	/// <summary>
	/// Overrides the abstract store from PermissionBase so the bits serialize under the JSON name
	/// bits; all flag views in the base class read and write this value.
	/// </summary>
	[JsonName("bits")]
	public override long Bits{ get; set; }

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
	
	/// <summary>
	/// Raw expiry number from JSON, nullable so that a reply without expiry_date leaves it null
	/// rather than 0.
	/// </summary>
	[JsonName("expiry_date")]
	public double? JsonExpiryDate
	{
		get;
		set;
	}
	
	/// <summary>
	/// Read-only view that converts JsonExpiryDate through Tools.JsonDateToDateTime when present
	/// and yields null otherwise; to change the expiry, set JsonExpiryDate, since this has no
	/// setter and is kept out of JSON.
	/// </summary>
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
}

/// <summary>
/// The permission bits of a folder or an object with one flag property per right, shared by
/// <see cref="ExtendedPermission"/> and <see cref="Permission"/>.
/// </summary>
public abstract class PermissionBase
{
	/// <summary>
	/// The only stored state of a permission: PermissionFlags and every boolean flag property are
	/// computed from it and write back into it, so each subclass decides where the bits live and
	/// how they serialize.
	/// </summary>
	public abstract long Bits{ get; set; }
	
	/// <summary>
	/// Plain casts in both directions with no checks, so bits with no named flag survive a
	/// read-modify-write through the flag setters.
	/// </summary>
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
	
	/// <summary>
	/// Binary text of Bits padded with zeros to 27 characters, e.g. Bits 5 gives 24 zeros followed
	/// by 101; PadLeft never trims, so a value needing more than 27 binary digits comes out longer,
	/// and any negative value comes out at 64 digits.
	/// </summary>
	[JsonIgnore]
	public string PermissionsBitmask { get {
		return Convert.ToString(Bits, 2).PadLeft(27, '0');
		} }
		
	/// <summary>
	/// Every flag property below follows this pattern: the getter is true only when all bits of the
	/// flag are set in Bits, so a zero-valued flag reads true for any Bits. The setter ORs the
	/// flag's bits in for true or masks them all out for false and leaves other bits unchanged,
	/// e.g. with Bits 0b0110 and a flag of 0b0010, setting false gives 0b0100.
	/// </summary>
	[JsonIgnore]
	public bool Folder_NoPermissions { 
		get { return (PermissionFlags.Folder_NoPermissions & this.PermissionFlags) == PermissionFlags.Folder_NoPermissions; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Folder_NoPermissions: (long)this.PermissionFlags & ~(long)PermissionFlags.Folder_NoPermissions); }
	}
	
	[JsonIgnore]
	public bool Folder_SeeFolder { 
		get { return (PermissionFlags.Folder_SeeFolder & this.PermissionFlags) == PermissionFlags.Folder_SeeFolder; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Folder_SeeFolder: (long)this.PermissionFlags & ~(long)PermissionFlags.Folder_SeeFolder); }
	}
	
	[JsonIgnore]
	public bool Folder_CreateObjects { 
		get { return (PermissionFlags.Folder_CreateObjects & this.PermissionFlags) == PermissionFlags.Folder_CreateObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Folder_CreateObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.Folder_CreateObjects); }
	}
	
	[JsonIgnore]
	public bool Folder_CreateSubfolders { 
		get { return (PermissionFlags.Folder_CreateSubfolders & this.PermissionFlags) == PermissionFlags.Folder_CreateSubfolders; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Folder_CreateSubfolders: (long)this.PermissionFlags & ~(long)PermissionFlags.Folder_CreateSubfolders); }
	}
	
	[JsonIgnore]
	public bool Folder_Admin { 
		get { return (PermissionFlags.Folder_Admin & this.PermissionFlags) == PermissionFlags.Folder_Admin; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Folder_Admin: (long)this.PermissionFlags & ~(long)PermissionFlags.Folder_Admin); }
	}
	
	[JsonIgnore]
	public bool Read_NoPermissions { 
		get { return (PermissionFlags.Read_NoPermissions & this.PermissionFlags) == PermissionFlags.Read_NoPermissions; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Read_NoPermissions: (long)this.PermissionFlags & ~(long)PermissionFlags.Read_NoPermissions); }
	}
	
	[JsonIgnore]
	public bool Read_OwnObjects { 
		get { return (PermissionFlags.Read_OwnObjects & this.PermissionFlags) == PermissionFlags.Read_OwnObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Read_OwnObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.Read_OwnObjects); }
	}
	
	[JsonIgnore]
	public bool Read_AllObjects { 
		get { return (PermissionFlags.Read_AllObjects & this.PermissionFlags) == PermissionFlags.Read_AllObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Read_AllObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.Read_AllObjects); }
	}	

	[JsonIgnore]
	public bool Read_Admin { 
		get { return (PermissionFlags.Read_Admin & this.PermissionFlags) == PermissionFlags.Read_Admin; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Read_Admin: (long)this.PermissionFlags & ~(long)PermissionFlags.Read_Admin); }
	}
	
	[JsonIgnore]
	public bool Modify_NoPermissions { 
		get { return (PermissionFlags.Modify_NoPermissions & this.PermissionFlags) == PermissionFlags.Modify_NoPermissions; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Modify_NoPermissions: (long)this.PermissionFlags & ~(long)PermissionFlags.Modify_NoPermissions); }
	}
	
	[JsonIgnore]
	public bool Modify_OwnObjects { 
		get { return (PermissionFlags.Modify_OwnObjects & this.PermissionFlags) == PermissionFlags.Modify_OwnObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Modify_OwnObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.Modify_OwnObjects); }
	}
	
	[JsonIgnore]
	public bool Modify_AllObjects { 
		get { return (PermissionFlags.Modify_AllObjects & this.PermissionFlags) == PermissionFlags.Modify_AllObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Modify_AllObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.Modify_AllObjects); }
	}	

	[JsonIgnore]
	public bool Modify_Admin { 
		get { return (PermissionFlags.Modify_Admin & this.PermissionFlags) == PermissionFlags.Modify_Admin; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Modify_Admin: (long)this.PermissionFlags & ~(long)PermissionFlags.Modify_Admin); }
	}
	
	[JsonIgnore]
	public bool Delete_NoPermissions { 
		get { return (PermissionFlags.Delete_NoPermissions & this.PermissionFlags) == PermissionFlags.Delete_NoPermissions; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Delete_NoPermissions: (long)this.PermissionFlags & ~(long)PermissionFlags.Delete_NoPermissions); }
	}
	
	[JsonIgnore]
	public bool Delete_OwnObjects { 
		get { return (PermissionFlags.Delete_OwnObjects & this.PermissionFlags) == PermissionFlags.Delete_OwnObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Delete_OwnObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.Delete_OwnObjects); }
	}
	
	[JsonIgnore]
	public bool Delete_AllObjects { 
		get { return (PermissionFlags.Delete_AllObjects & this.PermissionFlags) == PermissionFlags.Delete_AllObjects; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Delete_AllObjects: (long)this.PermissionFlags & ~(long)PermissionFlags.Delete_AllObjects); }
	}	

	[JsonIgnore]
	public bool Delete_Admin { 
		get { return (PermissionFlags.Delete_Admin & this.PermissionFlags) == PermissionFlags.Delete_Admin; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Delete_Admin: (long)this.PermissionFlags & ~(long)PermissionFlags.Delete_Admin); }
	}

	[JsonIgnore]
	public bool Admin_NoPermissions { 
		get { return (PermissionFlags.Admin_NoPermissions & this.PermissionFlags) == PermissionFlags.Admin_NoPermissions; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Admin_NoPermissions: (long)this.PermissionFlags & ~(long)PermissionFlags.Admin_NoPermissions); }
	}
	
	[JsonIgnore]
	public bool Admin_ModifyPermissions { 
		get { return (PermissionFlags.Admin_ModifyPermissions & this.PermissionFlags) == PermissionFlags.Admin_ModifyPermissions; }
		set { this.PermissionFlags = (PermissionFlags)(value ? (long)this.PermissionFlags | (long)PermissionFlags.Admin_ModifyPermissions: (long)this.PermissionFlags & ~(long)PermissionFlags.Admin_ModifyPermissions); }
	}

	/// <summary>
	/// Serializes the permission to JSON with JsonFx, so the text holds the stored fields and none
	/// of the JsonIgnore views.
	/// </summary>
	public override string ToString()
	{
		return JsonFx.Json.JsonWriter.Serialize(this);
	}
}

/// <summary>
/// Creates a folder with a PUT to the new action. The body is the given Folder as JSON, the query
/// carries folder_id and fixes tree to 0, and the reply's data is read into
/// CreateFolderResponse.ObjectID.
/// </summary>
public class CreateFolderRequest : BaseRequest<CreateFolderResponse>
{
	private string folder_id;
	private Folder folder;

	/// <summary>
	/// Both values are only stored; the Folder is serialized each time PutData is read, so changes
	/// made to it after construction still reach the body.
	/// </summary>
	public CreateFolderRequest(string folder_id, Folder folder)
	{
		this.folder_id = folder_id;
		this.folder = folder;
	}

	public override RequestMethod Method { get { return RequestMethod.Put; } }
	public override string RelativeURL { get { return "/ajax/folders?action=new"; } }
	/// <summary>
	/// A fresh list is built on every read, so a caller can modify it without affecting later
	/// reads.
	/// </summary>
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

/// <summary>
/// Maps the reply's data field, read as a string, to ObjectID.
/// </summary>
public class CreateFolderResponse : BaseResponse
{
	[JsonName("data")]
	public string ObjectID { get; set; }
}

/// <summary>
/// Deletes one folder with a PUT to the delete action. The body is a one-element JSON array holding
/// the folder ID, and the query carries the timestamp and, only when set, hardDelete.
/// </summary>
public class DeleteFolderRequest : BaseRequest<DeleteFolderResponse>
{
	public string FolderID { get; set; }
	public string TimeStamp { get; set; }
	public bool? HardDelete { get; set; }

	/// <summary>
	/// Reads the folder's Id at construction, so later changes to the Folder object do not reach
	/// this request.
	/// </summary>
	public DeleteFolderRequest(Folder folder, string timestamp) : this(folder.Id, timestamp)	{}
	
	public DeleteFolderRequest(string folderID, string timestamp)
	{
		FolderID = folderID;
		TimeStamp = timestamp;
	}
	
	/// <summary>
	/// Only this overload sets HardDelete, so requests built through the other constructors send no
	/// hardDelete parameter.
	/// </summary>
	public DeleteFolderRequest(string folderID, string timestamp, bool hardDelete) : this(folderID, timestamp)
	{
		HardDelete = hardDelete;
	}

	public override RequestMethod Method { get { return RequestMethod.Put; } }
	public override string RelativeURL { get { return "/ajax/folders?action=delete"; } }
	public override List<Parameter> URLParameters { get { 
		List<Parameter> parameters = new List<Parameter>();
		parameters.Add(new Parameter("timestamp", TimeStamp));
		// bool.ToString yields True or False with a capital first letter, and that text is sent as
		// the value.
		if(HardDelete.HasValue)
		{
			parameters.Add(new Parameter("hardDelete", HardDelete.Value.ToString()));
		}
		return parameters;
	} }
	public override string PutData { get { 
		// FolderID travels only in the body; e.g. FolderID 42 gives the body ["42"].
		return JsonFx.Json.JsonWriter.Serialize(new string[]{FolderID}); 
	} }
}

/// <summary>
/// Keeps the reply's data field as a plain object without fixing its shape.
/// </summary>
public class DeleteFolderResponse : BaseResponse
{
	[JsonName("data")]
	public object Data { get; set; }
}

/// <summary>
/// Fetches one folder with a GET to the get action; id, tree and columns go into the query exactly
/// as passed, and there is no body.
/// </summary>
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

/// <summary>
/// Maps the reply's data object to a Folder.
/// </summary>
public class FolderGetResponse : BaseResponse
{
	[JsonName("data")]
	public Folder Folder { get; set; }
}
}
