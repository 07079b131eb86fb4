/*
 * Reads the reply's data member into a nested TaskData that carries a single id.
 */
using System.ComponentModel;

namespace ZenneNor.Public.Ajax.Tasks
{
    public class TaskUpdateResponse : BaseResponse
    {
        [JsonFx.Json.JsonName("data")]
        public TaskData Data { get; set; }

        public class TaskData
        {
            [JsonFx.Json.JsonName("id")]
            [DefaultValue(null)]
            public string Id { get; set; }

            /// <summary>
            /// Returns the bare id, or null when the reply had none.
            /// </summary>
            public override string ToString()
            {
                return Id;
            }
        }
    }
}
