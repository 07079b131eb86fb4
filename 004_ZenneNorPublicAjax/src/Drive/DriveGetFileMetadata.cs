/*
 * Issues a GET to the drive getFile action and maps the reply's data member to FileMeta. The file
 * is identified only through URL parameters: root, API version, path, name and checksum.
 */
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Drive
{
    public class DriveGetFileMetadataRequest : BaseRequest<DriveGetFileMetadataResponse>
    {
        private int apiVersion;
        private string rootFolderID;
        private FileVersionWithPath fileVersion;

        /// <summary>
        /// The file version is stored as given and only read when URLParameters is built, so a null
        /// argument surfaces there rather than here.
        /// </summary>
        public DriveGetFileMetadataRequest(int ApiVersion, string RootFolderID, FileVersionWithPath FileVersion)
        {
            apiVersion = ApiVersion;
            rootFolderID = RootFolderID;
            fileVersion = FileVersion;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/drive?action=getFile"; }
        }

        /// <summary>
        /// Parameters are added in a fixed order: root, apiVersion, then the file's path, name and
        /// checksum, each read from the stored FileVersionWithPath at call time.
        /// </summary>
        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> rtn = new List<Parameter>();
                rtn.Add(new Parameter("root", rootFolderID));
                rtn.Add(new Parameter("apiVersion", apiVersion.ToString()));
                rtn.Add(new Parameter("path", fileVersion.Path));
                rtn.Add(new Parameter("name", fileVersion.Name));
                rtn.Add(new Parameter("checksum", fileVersion.Checksum));
                return rtn;
            }
        }
    }

    public class DriveGetFileMetadataResponse : BaseResponse
    {
        [JsonFx.Json.JsonName("data")]
        public FileMeta Result { get; set; }
    }
}
