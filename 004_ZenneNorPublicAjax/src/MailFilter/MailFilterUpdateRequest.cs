/*
 * Updates a mail filter rule by sending the JsonFx-serialized rule in a PUT to action=update.
 * URLParameters is overridden to return a fresh empty list, so nothing is added to the query here.
 */
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterUpdateRequest : BaseRequest<MailFilterUpdateResponse>
    {
        public MailFilterRule Rule { get; set; }

        public MailFilterUpdateRequest(MailFilterRule rule)
        {
            Rule = rule;
        }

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
                return "/ajax/mailfilter?action=update";
            }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                return new List<Parameter>();
            }
        }

        public override string PutData
        {
            get
            {
                // The rule is serialized again each time PutData is read, so changes made to Rule
                // after construction are included.
                return JsonFx.Json.JsonWriter.Serialize(Rule);
            }
        }
    }
}
