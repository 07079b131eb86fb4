/*
 * Describes a GET request to the auto-login action of the login endpoint; it sends no parameters
 * and expects an AutoLoginResponse back.
 */
namespace ZenneNor.Public.Ajax.Login
{
    public class AutoLoginRequest : BaseRequest<AutoLoginResponse>
    {
        public AutoLoginRequest()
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
                return "/ajax/login?action=autologin";
            }
        }
    }
}
