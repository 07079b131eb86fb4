/*
 * Sends a PUT to the drive updateLink action that changes a share link for one file or folder,
 * with the same reply as getLink. Each optional setting (password, expiry date, subfolder
 * inclusion) is paired with a private flag that its setter raises. As a result, the body only
 * names settings the caller actually assigned. The URL carries API version and root, and PutData
 * builds a fresh dictionary on each read.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Drive
{
    public class DriveUpdateLinkRequest : BaseRequest<DriveGetLinkResponse>
    {
        public int ApiVersion { get; set; }
        public string RootFolderID { get; set; }
        public DirectoryVersion DirectoryVersion { get; set; }
        public FileVersionWithPath FileVersion { get; set; }

        /// <summary>
        /// The flags start false and nothing resets them, so a setting assigned once appears in
        /// every later body.
        /// </summary>
        private bool hasPassword = false;
        private string password;

        private bool hasExpiryDate = false;
        private DateTime expiryDate;

        private bool hasIncludeSubfolders = false;
        private bool includeSubfolders;

        public String Password
        {
            get { return password; }
            // Assigning null still raises the flag, so the body then contains password with a null
            // value.
            set { password = value; hasPassword = true; }
        }

        public DateTime ExpiryDate
        {
            get { return expiryDate; }
            set { expiryDate = value; hasExpiryDate = true; }
        }

        public bool IncludeSubfolders
        {
            set { includeSubfolders = value; hasIncludeSubfolders = true; }
            get { return includeSubfolders; }
        }


        public DriveUpdateLinkRequest(int apiVersion, string rootFolderID, DirectoryVersion directoryVersion)
        {
            ApiVersion = apiVersion;
            RootFolderID = rootFolderID;
            DirectoryVersion = directoryVersion;
        }

        public DriveUpdateLinkRequest(int apiVersion, string rootFolderID, FileVersionWithPath fileVersion)
        {
            ApiVersion = apiVersion;
            RootFolderID = rootFolderID;
            FileVersion = fileVersion;
        }


        public override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/drive?action=updateLink"; }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> rtn = new List<Parameter>();
                rtn.Add(new Parameter("apiVersion", ApiVersion.ToString()));
                rtn.Add(new Parameter("root", RootFolderID));
                return rtn;
            }
        }


        public override String PutData
        {
            get
            {
                Dictionary<String, Object> jsonObject = new Dictionary<string, object>();

                // File wins over folder. With neither set, no path, name or checksum keys are
                // written.
                if (FileVersion != null)
                {
                    jsonObject.Add("path", FileVersion.Path);
                    jsonObject.Add("name", FileVersion.Name);
                    jsonObject.Add("checksum", FileVersion.Checksum);
                }
                else if (DirectoryVersion != null)
                {
                    jsonObject.Add("path", DirectoryVersion.Path);
                    jsonObject.Add("checksum", DirectoryVersion.Checksum);
                }

                if (hasExpiryDate)
                {
                    // DateTime.MinValue acts as a marker: assigning it sends expiry_date as JSON
                    // null instead of a timestamp. Any other date is converted with
                    // Tools.DateTimeToJsonDate.
                    if (DateTime.MinValue == expiryDate)
                        jsonObject.Add("expiry_date", null);
                    else
                        jsonObject.Add("expiry_date", Tools.DateTimeToJsonDate(expiryDate));
                }
                if (hasPassword)
                {
                    jsonObject.Add("password", password);
                }
                // For example, setting only IncludeSubfolders to true on a folder request yields
                // the keys path, checksum and includeSubfolders.
                if (hasIncludeSubfolders)
                {
                    jsonObject.Add("includeSubfolders", includeSubfolders);
                }
                return JsonFx.Json.JsonWriter.Serialize(jsonObject);
            }
        }

    }
    
}
