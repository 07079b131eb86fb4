/*
 * Keeps the data member of the reply untyped, as a plain object.
 */
namespace ZenneNor.Public.Ajax.User
{
    public class UserMeResponse : BaseResponse
    {
        [JsonFx.Json.JsonName("data")]
        public object Data { get; set; }
    }
}
