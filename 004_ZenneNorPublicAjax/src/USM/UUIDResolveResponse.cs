/*
 * Maps the resolve reply to a status number and a data object holding the folder id and a map of
 * object ids.
 */
namespace ZenneNor.Public.Ajax.USM
{
    public class UUIDResolveResponse : BaseResponse
    {
        [JsonFx.Json.JsonName("data")]
        public JSONData Data { get; set; }

        [JsonFx.Json.JsonName("status")]
        public int status { get; set; }

        public class JSONData{
            [JsonFx.Json.JsonName("folder_id")]
            public string FolderID { get; set; }

            /// <summary>
            /// Both the keys and the values are kept as strings, exactly as sent under objectids.
            /// </summary>
            [JsonFx.Json.JsonName("objectids")]
            public System.Collections.Generic.Dictionary<string,string> ObjectIDS { get; set; }

        }
    }
}
