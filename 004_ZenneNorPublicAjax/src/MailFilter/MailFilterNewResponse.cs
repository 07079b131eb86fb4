/*
 * Reads the data member of the reply as an integer id.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterNewResponse : BaseResponse
    {
        [JsonFx.Json.JsonName("data")]
        public int Id { get; set; }
    }
}
