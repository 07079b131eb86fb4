/*
 * GET request for the fixed /ajax/user/me path. It has no fields, so every instance describes the
 * same call.
 */
namespace ZenneNor.Public.Ajax.User
{
    public class UserMeRequest : BaseRequest<UserMeResponse>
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
                return "/ajax/user/me";
            }
        }
    }
}
