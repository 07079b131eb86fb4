/*
 * Imports vCard files into an address book folder: each file is posted as one "file" part of a
 * multipart form. The answer lists one entry per imported contact.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Import
{
    public class VCardImportRequest : BaseRequest<VCardImportResponse>
    {
        public List<string> FileNames { get; set; }
        public string FolderID { get; set; }

        public VCardImportRequest(List<string> fileNames, string folderID)
        {
            FileNames = fileNames;
            FolderID = folderID;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/import?action=VCARD"; }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("folder", FolderID));
                return parameters;
            }
        }

        public override PostData PostData
        {
            get
            {
                PostData retval = new PostData();

                foreach (string path in FileNames)
                    retval.AddFile(path);

                return retval;
            }
        }
    }

    public class VCardImportResponse : BaseResponse
    {
        /// <summary>
        /// One entry per imported contact.
        /// </summary>
        [JsonName("data")]
        public object Data { get; set; }
    }
}
