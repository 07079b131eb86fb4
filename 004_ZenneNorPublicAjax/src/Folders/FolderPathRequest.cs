/*
 * Lists a folder and its parents up to the root as rows of the requested columns, the folder
 * itself first and the root last.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Folders
{
    /// <summary>
    /// Requests the path of a folder, from the folder up to the root.
    /// </summary>
    public class FolderPathRequest : BaseRequest<FolderPathResponse>
    {
        /// <summary>
        /// The folder whose path is requested.
        /// </summary>
        public string FolderID { get; set; }

        /// <summary>
        /// Comma separated column ids, see <see cref="OXColumnIDAttribute"/>.
        /// </summary>
        public string Columns { get; set; }

        public FolderPathRequest(string folderID, string columns)
        {
            FolderID = folderID;
            Columns = columns;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/folders?action=path"; }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("id", FolderID));
                parameters.Add(new Parameter("columns", Columns));
                return parameters;
            }
        }
    }

    public class FolderPathResponse : BaseResponse
    {
        /// <summary>
        /// One row per folder on the path with the values of the requested columns.
        /// </summary>
        [JsonName("data")]
        public object[][] Data { get; set; }
    }
}
