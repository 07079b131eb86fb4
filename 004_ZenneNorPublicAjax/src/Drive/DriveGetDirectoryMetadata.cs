/*
 * Issues a GET to the drive getFolder action and reads the reply as folder metadata. No body is
 * built, so everything, including the folder's path and checksum, goes into URL parameters.
 */
using System.Collections.Generic;


namespace ZenneNor.Public.Ajax.Drive
{
    public class DriveGetDirectoryMetadataRequest : BaseRequest<DriveGetDirectoryMetadataResponse>
    {
        private int apiVersion;
        private string rootFolderID;
		private DirectoryVersion directoryVersion;

        /// <summary>
        /// The directory version is stored as given and only read when URLParameters is built, so a
        /// null argument surfaces there rather than here.
        /// </summary>
        public DriveGetDirectoryMetadataRequest(int ApiVersion, string RootFolderID, DirectoryVersion DirectoryVersion)
        {
			apiVersion = ApiVersion;
            rootFolderID = RootFolderID;
			directoryVersion = DirectoryVersion;
		}

        public override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/drive?action=getFolder"; }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> rtn = new List<Parameter>();
                rtn.Add(new Parameter("root", rootFolderID));
                rtn.Add(new Parameter("apiVersion", apiVersion.ToString()));
                // Path and checksum come from the stored DirectoryVersion on every read, so edits
                // to that object after construction are picked up.
                rtn.Add(new Parameter("path", directoryVersion.Path));
                rtn.Add(new Parameter("checksum", directoryVersion.Checksum));


                return rtn;
            }
        }
    }

    public class DriveGetDirectoryMetadataResponse : BaseResponse
    {
        /// <summary>
        /// The reply's data member is mapped to a DriveMeta.
        /// </summary>
        [JsonFx.Json.JsonName("data")]
        public DriveMeta Result { get; set; }
    }
}
