/*
 * Builds a POST request that imports mail files into a folder. The folder, the force switch and an
 * optional flags value travel in the query string. Each listed file path is added to the posted
 * body.
 */
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Mail
{
    public class MailImportRequest : BaseRequest<MailImportResponse>
    {
        private const int FLAG_SEEN = 32;

        public List<string> FileNames { get; set; }
        public string FolderID { get; set; }
        public bool Unseen { get; set; }

        /// <summary>
        /// Defaults Unseen to false, which means the imported mails are sent with the seen flag.
        /// </summary>
        public MailImportRequest(List<string> fileNames, string folderID)
            : this(fileNames, folderID, false)
        {
        }

        public MailImportRequest(List<string> fileNames, string folderID, bool unseen)
        {
            FileNames = fileNames;
            FolderID = folderID;
            Unseen = unseen;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/mail?action=import"; }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("folder", FolderID));
                parameters.Add(new Parameter("force", "true"));

                // When Unseen is false, the FLAG_SEEN value 32 is sent as flags; when Unseen is
                // true, no flags parameter is sent at all.
                if (!Unseen)
                {
                    parameters.Add(new Parameter("flags", FLAG_SEEN.ToString()));
                }

                return parameters;
            }
        }

        public override PostData PostData
        {
            get
            {
                PostData retval = new PostData();

                // Every path in FileNames is added as a file, in list order. FileNames must not be
                // null, and an empty list produces PostData with no files.
                foreach (string path in FileNames)
                    retval.AddFile(path);

                return retval;
            }
        }
    }
}
