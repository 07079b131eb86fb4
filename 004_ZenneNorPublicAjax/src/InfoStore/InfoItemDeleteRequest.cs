/*
 * Deletes a document: moved to the trash, or removed for good when hardDelete is set. The body
 * lists the document by id and folder; the answer lists the ids that could not be deleted.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.InfoStore
{
    public class InfoItemDeleteRequest : BaseRequest<InfoItemDeleteResponse>
    {
        public InfoItem File { get; set; }
        public string TimeStamp { get; set; }
        public bool HardDelete { get; set; }

        public InfoItemDeleteRequest(InfoItem file, string timestamp, bool hardDelete)
        {
            File = file;
            TimeStamp = timestamp;
            HardDelete = hardDelete;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/infostore?action=delete"; }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("timestamp", TimeStamp));
                parameters.Add(new Parameter("hardDelete", HardDelete.ToString()));
                return parameters;
            }
        }

        public override string PutData
        {
            get
            {
                Dictionary<string, object> item = new Dictionary<string, object>();
                item.Add("id", File.Id);
                item.Add("folder", File.FolderId);
                return JsonWriter.Serialize(new object[] { item });
            }
        }
    }

    public class InfoItemDeleteResponse : BaseResponse
    {
        /// <summary>
        /// The ids of the documents that could not be deleted.
        /// </summary>
        [JsonName("data")]
        public object Data { get; set; }
    }
}
