/*
 * Maps the reply's data member to a MailFilterConfig holding the tests and action commands.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterConfigGetResponse : BaseResponse
    {
        [JsonFx.Json.JsonName("data")]
        public MailFilterConfig Config { get; set; }
    }
}
