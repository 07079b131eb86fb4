/*
 * Stateless request that issues a PUT to the fixed action=deletescript URL. It overrides neither
 * PutData nor URLParameters.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterScriptDeleteRequest : BaseRequest<MailFilterScriptDeleteResponse>
    {
        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.Put;
            }
        }

        public override string RelativeURL
        {
            get
            {
                return "/ajax/mailfilter?action=deletescript";
            }
        }
    }
}
