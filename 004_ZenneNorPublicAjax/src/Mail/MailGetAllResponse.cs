/*
 * Reads the reply's data member as an array of arrays, one inner array per row.
 */
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Mail
{
    public class MailGetAllResponse : BaseResponse
    {
        [JsonName("data")]
        public object[][] MailData
        {
            get;
            set;
        }
    }
}
