/*
 * Lists the direct subfolders of one folder as rows of the requested columns, in the order the
 * columns were named, so the rows can be handed to OXCommonObject<Folder>.FromCSV with the same
 * column list.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Folders
{
    /// <summary>
    /// Requests the direct subfolders of a folder.
    /// </summary>
    public class SubfolderGetRequest : BaseRequest<SubfolderGetResponse>
    {
        /// <summary>
        /// The folder whose subfolders are listed.
        /// </summary>
        public string Parent { get; set; }

        /// <summary>
        /// Comma separated column ids, see <see cref="OXColumnIDAttribute"/>.
        /// </summary>
        public string Columns { get; set; }

        public SubfolderGetRequest(string parent, string columns)
        {
            Parent = parent;
            Columns = columns;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/folders?action=list"; }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("parent", Parent));
                parameters.Add(new Parameter("columns", Columns));
                return parameters;
            }
        }
    }

    public class SubfolderGetResponse : BaseResponse
    {
        /// <summary>
        /// One row per subfolder with the values of the requested columns.
        /// </summary>
        [JsonName("data")]
        public object[][] Data { get; set; }
    }
}
