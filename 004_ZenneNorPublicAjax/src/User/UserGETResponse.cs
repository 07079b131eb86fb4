/*
 * Reads the reply's data member into a typed User object.
 */
using ZenneNor.Public.Ajax.USM;

namespace ZenneNor.Public.Ajax.User
{
    public class UserGETResponse : BaseResponse
    {
        [JsonFx.Json.JsonName("data")]
        public User Data { get; set; }
    }
}
