/*
 * Imports iCal files into a calendar or tasks folder: each file is posted as one "file" part of a
 * multipart form. The answer lists one entry per imported appointment or task.
 */
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Import
{
    public class ICalImportRequest : BaseRequest<ICalImportResponse>
    {
        public List<string> FileNames { get; set; }
        public string FolderID { get; set; }
        /// <summary>
        /// Sent as the "ignoreUIDs" URL parameter, not under this property's own name.
        /// </summary>
        public bool RemoveUIDs { get; set; }
        public bool RemoveParticipants { get; set; }

        public ICalImportRequest(List<string> fileNames, string folderID, bool removeUIDs, bool removeParticipants)
        {
            FileNames = fileNames;
            FolderID = folderID;
            RemoveUIDs = removeUIDs;
            RemoveParticipants = removeParticipants;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/import?action=ICAL"; }
        }

        /// <summary>
        /// The folder is always sent, but each flag is added only when it is true, so a false flag
        /// sends nothing rather than "false". For example, RemoveUIDs true and RemoveParticipants
        /// false give folder and ignoreUIDs=true.
        /// </summary>
        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("folder", FolderID));

                if (RemoveUIDs)
                {
                    parameters.Add(new Parameter("ignoreUIDs", "true"));
                }

                if (RemoveParticipants)
                {
                    parameters.Add(new Parameter("removeParticipants", "true"));
                }

                return parameters;
            }
        }

        /// <summary>
        /// A new form is built on each read. Each path becomes one file part, in the list's order,
        /// and an empty list posts a form with no files.
        /// </summary>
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
}
