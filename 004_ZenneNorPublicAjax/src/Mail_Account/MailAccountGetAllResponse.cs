/*
 * Reads the reply's data member as an array of arrays, one inner array per account row.
 */
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Mail_Account
{
    public class MailAccountGetAllResponse : BaseResponse
    {
        [JsonName("data")]
        public object[][] Data
        {
            get;
            set;
        }
    }
}
