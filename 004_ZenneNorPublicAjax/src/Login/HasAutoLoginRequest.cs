/*
 * Describes a GET request that asks the login endpoint whether auto-login is available; it sends
 * no parameters, and the reply is parsed as HasAutoLoginResponse.
 */
namespace ZenneNor.Public.Ajax.Login
{
    public class HasAutoLoginRequest : BaseRequest<HasAutoLoginResponse>
    {
        public HasAutoLoginRequest()
        {

        }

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
                return "/ajax/login?action=hasAutologin";
            }
        }
    }
}
