/*
 * Builds a GET request for the account "all" action. The caller's column list is its only query
 * parameter.
 */
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Mail_Account
{
    public class MailAccountGetAllRequest : BaseRequest<MailAccountGetAllResponse>
    {
        public string Columns { get; set; }

        public MailAccountGetAllRequest(string columns)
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
                return "/ajax/account?action=all";
            }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> retval = new List<Parameter>();

                // Columns is added unconditionally, so a null or empty value is still sent as a
                // parameter.
                retval.Add(new Parameter("columns", Columns));

                return retval;
            }
        }
    }
}
