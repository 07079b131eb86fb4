/*
 * Fetches the mail filter capabilities with a GET to a fixed URL that carries action=config in its
 * own query string. It overrides neither URLParameters nor PutData.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterConfigGetRequest : BaseRequest<MailFilterConfigGetResponse>
    {
        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.Get;
            }
        }

        public override string RelativeURL
        {
            get
            {
                return "/ajax/mailfilter?action=config";
            }
        }
    }
}
