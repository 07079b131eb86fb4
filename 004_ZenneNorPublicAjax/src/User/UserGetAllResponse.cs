/*
 * Keeps the data member as a jagged array of untyped values.
 */
using ZenneNor.Public.Ajax.USM;

namespace ZenneNor.Public.Ajax.User
{
    public class UserGetAllResponse : BaseResponse
    {
        [JsonFx.Json.JsonName("data")]
        public object[][] UserData { get; set; }
    }
}
