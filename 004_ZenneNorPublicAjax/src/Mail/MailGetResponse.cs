/*
 * Reads the reply's data member into a single Mail object.
 */
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Mail
{
    public class MailGetResponse : BaseResponse
    {
        [JsonName("data")]
        public Mail Mail
        {
            get;
            set;
        }
    }
}
