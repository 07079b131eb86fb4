using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Login
{
    public class AutoLoginResponse : BaseResponse
    {
        /// <summary>
        /// The data sent by the server.
        /// </summary>
        [JsonName("data")]
        public object Data
        {
            get;
            set;
        }
    }
}
