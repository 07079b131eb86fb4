/*
 * Stateless request that uses a PUT to the fixed action=getscript URL, like deletescript. It
 * overrides neither PutData nor URLParameters.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterScriptGetRequest : BaseRequest<MailFilterScriptGetResponse>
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
                return "/ajax/mailfilter?action=getscript";
            }
        }
    }
}
