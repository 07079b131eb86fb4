/*
 * Fetches one user by numeric id with a GET to action=get.
 */
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.User
{
    public class UserGETRequest : BaseRequest<UserGETResponse>
    {
        public int Id { get; set; }

        public UserGETRequest(int id)
        {
            Id = id;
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
                return "/ajax/user?action=get";
            }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> _ret = new List<Parameter>();
                // The id becomes the only query parameter; for example, Id 42 gives id=42.
                _ret.Add(new Parameter("id", Id.ToString()));

                return _ret;
            }
        }
    }
}
