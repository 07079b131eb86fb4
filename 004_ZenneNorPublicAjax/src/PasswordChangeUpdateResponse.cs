/*
 * Keeps the reply's data member untyped, as a plain object.
 */
namespace ZenneNor.Public.Ajax
{
    public class PasswordChangeUpdateResponse : BaseResponse
    {
        [JsonFx.Json.JsonName("data")]
        public object Data { get; set; }
    }
}
