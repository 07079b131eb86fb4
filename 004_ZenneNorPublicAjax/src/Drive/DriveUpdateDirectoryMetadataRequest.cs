/*
 * Sends a PUT to the drive updateFolder action that replaces a folder's permissions and may notify
 * the affected users. Folder identity, root, API version and an optional cascade flag travel as
 * URL parameters. PutData holds the permission array under folder.permissions and, when a
 * notification applies, a notification.message entry. The two shorter constructors chain into the
 * full one, defaulting the missing flags to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenneNor.Public.Ajax.Drive
{
	public class DriveUpdateDirectoryMetadataRequest : BaseRequest<DriveUpdateDirectoryMetadataResponse>
	{
        public DriveUpdateDirectoryMetadataRequest(string RootFolderID, DirectoryVersion DirectoryVersion, int ApiVersion, List<UpdatePermission> Permissions, string Message)
            : this(RootFolderID, DirectoryVersion, ApiVersion, Permissions, Message, null, null)
        { }

        public DriveUpdateDirectoryMetadataRequest(string RootFolderID, DirectoryVersion DirectoryVersion, int ApiVersion, List<UpdatePermission> Permissions, string Message, bool? SendNotification)
            : this(RootFolderID, DirectoryVersion, ApiVersion, Permissions, Message, SendNotification, null)
        { }

        /// <summary>
        /// DirectoryVersion must not be null, because its path and checksum are copied out here.
        /// Later changes to directoryVersion therefore do not update path or checksum.
        /// </summary>
        public DriveUpdateDirectoryMetadataRequest(string RootFolderID, DirectoryVersion DirectoryVersion, int ApiVersion, List<UpdatePermission> Permissions, string Message, bool? SendNotification, bool? CascadePermissions)
        {
            directoryVersion = DirectoryVersion;
            path = directoryVersion.Path;
            checksum = directoryVersion.Checksum;

            rootFolderID = RootFolderID;

            apiVersion = ApiVersion;
            permissions = Permissions;
            message = Message;
            sendNotification = SendNotification;
            cascadePermissions = CascadePermissions;
        }

        public DirectoryVersion directoryVersion { get; set; }
        public string rootFolderID { get; set; }
        public string path { get; set; }
        public string checksum { get; set; }
        public int apiVersion { get; set; }
        public List<UpdatePermission> permissions { get; set; }
        public string message { get; set; }
        public bool? sendNotification { get; set; }
        public bool? cascadePermissions { get; set; }

        public override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/drive?action=updateFolder"; }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> rtn = new List<Parameter>();
                rtn.Add(new Parameter("root", rootFolderID));
                rtn.Add(new Parameter("path", path));
                rtn.Add(new Parameter("checksum", checksum));
                rtn.Add(new Parameter("apiVersion", apiVersion.ToString()));
                // The cascade flag is only sent when it has a value, and bool.ToString renders it
                // as True or False.
                if (this.cascadePermissions.HasValue && this.cascadePermissions != null)
                    rtn.Add(new Parameter("cascadePermissions", this.cascadePermissions.Value.ToString()));
                return rtn;
            }
        }


        public override String PutData
        {
            get
            {
                DriveUpdateDirectoryPutData data = new DriveUpdateDirectoryPutData();
                data.folder = new Dictionary<string, UpdatePermission[]>();

                // permissions must be non-null, since Enumerable.ToArray throws on a null source;
                // an empty list sends an empty array.
                data.folder.Add("permissions", permissions.ToArray<UpdatePermission>());
                
                // A notification is added when sendNotification is true, or when it is null and a
                // message is present. For example, message "hi" with null notifies and "hi" with
                // false does not. An empty message with true sends a notification whose message is
                // empty.
                if ((!String.IsNullOrEmpty(message) && sendNotification == null) || sendNotification == true)
                {
                    data.notification = new Dictionary<string, object>();
                    data.notification.Add("message", message);
                }
                
                return JsonFx.Json.JsonWriter.Serialize(data);
            }
        }
	}
}
