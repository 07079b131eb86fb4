/*
 * Lists all users with a GET to action=all, requesting the columns given as a single string.
 */
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.User
{
    public class UserGetAllRequest : BaseRequest<UserGetAllResponse>
    {
        public string Columns { get; set; }

        public UserGetAllRequest(string columns)
        {
            Columns = columns;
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
                return "/ajax/user?action=all";
            }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> _ret = new List<Parameter>();
                // Columns is passed through unchecked, so a null or empty value still adds a
                // columns parameter, unlike the flag in the mail filter list request.
                _ret.Add(new Parameter("columns", Columns));

                return _ret;
            }
        }
    }
}
