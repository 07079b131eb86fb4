/*
 * Creates a mail filter rule with a PUT to action=new. The PutData is the rule serialized by
 * JsonFx.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterNewRequest : BaseRequest<MailFilterNewResponse>
    {
        public MailFilterRule Rule { get; set; }

        public MailFilterNewRequest(MailFilterRule rule)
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
                return "/ajax/mailfilter?action=new";
            }
        }

        public override string PutData
        {
            get
            {
                // The rule is serialized as it stands, with no check of its tests or actions, each
                // time PutData is read.
                return JsonFx.Json.JsonWriter.Serialize(Rule);
            }
        }
    }
}
