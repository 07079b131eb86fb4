/*
 * Maps the data array of the list reply onto MailFilterRule objects.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterListResponse : BaseResponse
    {
        [JsonFx.Json.JsonName("data")]
        public MailFilterRule[] Rules { get; set; }
    }
}
