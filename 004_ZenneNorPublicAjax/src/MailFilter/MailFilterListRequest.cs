/*
 * Lists mail filter rules with a GET to action=list. A flag query parameter narrows the list and
 * is sent only when it is set.
 */
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterListRequest : BaseRequest<MailFilterListResponse>
    {
        public string Flag { get; set; }

        public MailFilterListRequest(string flag)
        {
            Flag = flag;
        }

        /// <summary>
        /// The parameterless form passes null, so no flag parameter is added.
        /// </summary>
        public MailFilterListRequest()
            : this(null)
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
                return "/ajax/mailfilter?action=list";
            }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> _ret = new List<Parameter>();
                // Null and empty flags are both skipped. For example, flag "vacation" yields one
                // parameter, flag=vacation, while null yields an empty list.
                if(!string.IsNullOrEmpty(Flag))_ret.Add(new Parameter("flag", Flag));
                return _ret;
            }
        }
    }
}
