/*
 * Sends a PUT to the drive updateFile action that sets a file's permissions and may notify
 * recipients. Root, path, name, checksum and API version go out as URL parameters. The body
 * carries the permissions under file.object_permissions and an optional notification message. The
 * shorter constructor defaults the notification flag to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenneNor.Public.Ajax.Drive
{
    public class DriveUpdateFileMetadataRequest : BaseRequest<DriveUpdateFileMetadataResponse>
    {

        public DriveUpdateFileMetadataRequest(string RootFolderID, FileVersionWithPath FileVersion, int ApiVersion, List<UpdatePermission> Permissions, string Message)
            : this(RootFolderID, FileVersion, ApiVersion, Permissions, Message, null)
        { }

        /// <summary>
        /// FileVersion must be non-null. Its name, path and checksum are copied once here, so later
        /// edits to fileVersion are not reflected in the URL.
        /// </summary>
        public DriveUpdateFileMetadataRequest(string RootFolderID, FileVersionWithPath FileVersion, int ApiVersion, List<UpdatePermission> Permissions, string Message, bool? SendNotification)
            
        {
            fileVersion = FileVersion;
            name = fileVersion.Name;
            path = fileVersion.Path;
            checksum = fileVersion.Checksum;

            rootFolderID = RootFolderID;

            apiVersion = ApiVersion;
            permissions = Permissions;
            message = Message;
            sendNotification = SendNotification;            
        }

        public FileVersionWithPath fileVersion { get; set; }
        public string rootFolderID { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public string checksum { get; set; }
        public int apiVersion { get; set; }
        public List<UpdatePermission> permissions { get; set; }
        public string message { get; set; }
        public bool? sendNotification { get; set; }

        public override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/drive?action=updateFile"; }
        }

        /// <summary>
        /// Order of parameters: root, path, name, checksum, then apiVersion.
        /// </summary>
        public override List<Parameter> URLParameters
        {
            get
            {
                 List<Parameter> rtn = new List<Parameter>();
                rtn.Add(new Parameter("root", rootFolderID));
                rtn.Add(new Parameter("path", path));
                rtn.Add(new Parameter("name", name));
                rtn.Add(new Parameter("checksum", checksum));
                rtn.Add(new Parameter("apiVersion", apiVersion.ToString()));


                return rtn;
            }
        }

        public override String PutData
        {
            get
            {
                DriveUpdateFilePutData data = new DriveUpdateFilePutData();
                data.file = new Dictionary<string, UpdatePermission[]>();

                // Unlike the folder update, the key here is object_permissions. permissions must
                // be non-null because ToArray throws on a null source.
                data.file.Add("object_permissions", permissions.ToArray<UpdatePermission>());

                // Same rule as for folders: a true flag always notifies, a null flag notifies only
                // when message is non-empty, and false never does.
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
