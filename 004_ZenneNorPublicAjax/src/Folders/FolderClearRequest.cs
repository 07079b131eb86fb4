/*
 * Empties folders: the body is the list of folder ids, the timestamp the last one the client
 * knows. The server answers with the ids it could not clear, so an empty list means success.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Folders
{
    /// <summary>
    /// Deletes the contents of one or more folders.
    /// </summary>
    public class FolderClearRequest : BaseRequest<FolderClearResponse>
    {
        /// <summary>
        /// The folders to clear.
        /// </summary>
        public string[] FolderIDs { get; set; }

        /// <summary>
        /// The last timestamp of the folders known to the client.
        /// </summary>
        public string TimeStamp { get; set; }

        public FolderClearRequest(string[] folderIDs, string timestamp)
        {
            FolderIDs = folderIDs;
            TimeStamp = timestamp;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/folders?action=clear"; }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("timestamp", TimeStamp));
                return parameters;
            }
        }

        public override string PutData
        {
            get { return JsonWriter.Serialize(FolderIDs); }
        }
    }

    public class FolderClearResponse : BaseResponse
    {
        /// <summary>
        /// The ids of the folders that could not be cleared.
        /// </summary>
        [JsonName("data")]
        public object[] Data { get; set; }
    }
}
