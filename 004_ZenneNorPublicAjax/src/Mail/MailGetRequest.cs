/*
 * Builds a GET request for a single mail, identified by id and folder, with an optional unseen
 * switch that defaults to false.
 */
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Mail
{
    public class MailGetRequest : BaseRequest<MailGetResponse>
    {
        public string Id { get; set; }

        public string Folder { get; set; }

        public bool Unseen { get; set; }

        public MailGetRequest(string id, string folder)
        {
            Id = id;
            Folder = folder;
        }

        public MailGetRequest(string id, string folder, bool unseen)
            : this(id, folder)
        {
            Unseen = unseen;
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
                return "/ajax/mail?action=get";
            }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> retval = new List<Parameter>();

                retval.Add(new Parameter("id", Id));
                retval.Add(new Parameter("folder", Folder));
                // All three parameters are always sent, even when null. Here the bool is passed as
                // bool.ToString(), giving "True" or "False", without lowercasing.
                retval.Add(new Parameter("unseen", Unseen.ToString()));

                return retval;
            }
        }
    }
}
