/*
 * Reads the reply's autologin JSON member into the boolean HasAutologin property.
 */
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Login
{
    public class HasAutoLoginResponse : BaseResponse
    {
        [JsonName("autologin")]
        public bool HasAutologin
        {
            get;
            set;
        }
    }
}
