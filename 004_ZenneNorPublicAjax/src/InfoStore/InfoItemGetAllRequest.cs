/*
 * Lists the documents of a folder as rows of the requested columns (see the OXColumnID values of
 * InfoItem, e.g. 1 id, 702 filename, 708 MD5 sum), in the order the columns were named.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.InfoStore
{
    public class InfoItemGetAllRequest : BaseRequest<InfoItemGetAllResponse>
    {
        public string Columns { get; set; }
        public string FolderID { get; set; }

        public InfoItemGetAllRequest(string columns, string folderID)
        {
            Columns = columns;
            FolderID = folderID;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Get; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/infostore?action=all"; }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("folder", FolderID));
                parameters.Add(new Parameter("columns", Columns));
                return parameters;
            }
        }
    }

    public class InfoItemGetAllResponse : BaseResponse
    {
        /// <summary>
        /// One row per document with the values of the requested columns.
        /// </summary>
        [JsonName("data")]
        public object[][] Data { get; set; }
    }
}
