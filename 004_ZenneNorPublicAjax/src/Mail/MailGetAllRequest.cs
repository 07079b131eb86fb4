/*
 * Builds a GET request for the mail "all" action, listing mails in a folder. Callers choose the
 * requested columns and may add sort, order, limit and an unseen switch. The constructor overloads
 * chain into each other, each adding one value. URLParameters turns the set values into query
 * parameters on every read.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Mail
{
    public class MailGetAllRequest : BaseRequest<MailGetAllResponse>
    {
        public string Columns { get; set; }

        public string Folder { get; set; }

        public string Sort { get; set; }

        public string Order { get; set; }

        public string Limit { get; set; }

        public bool Unseen { get; set; }

        /// <summary>
        /// Each longer overload calls the next shorter one first and then sets its own extra value,
        /// so the properties a call leaves out keep their defaults: null strings and Unseen false.
        /// </summary>
        public MailGetAllRequest(string columns, string folder)
        {
            Columns = columns;
            Folder = folder;
        }

        public MailGetAllRequest(string columns, string folder, string sort)
            : this(columns, folder)
        {
            Sort = sort;
        }

        public MailGetAllRequest(string columns, string folder, string sort, string order)
            : this(columns, folder, sort)
        {
            Order = order;
        }
        public MailGetAllRequest(string columns, string folder, string sort, string order, string limit)
            : this(columns, folder, sort, order)
        {
            Limit = limit;
        }

        public MailGetAllRequest(string columns, string folder, string sort, string order, string limit, bool unseen)
            : this(columns, folder, sort, order, limit)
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
                return "/ajax/mail?action=all";
            }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> retval = new List<Parameter>();

                // Columns is always added, even when it is null or empty, while Folder, Sort,
                // Order and Limit are added only when they hold text.
                retval.Add(new Parameter("columns", Columns));

                if (!string.IsNullOrEmpty(Folder))
                {
                    retval.Add(new Parameter("folder", Folder));
                }
                if (!string.IsNullOrEmpty(Sort))
                {
                    retval.Add(new Parameter("sort", Sort));
                }
                if (!string.IsNullOrEmpty(Order))
                {
                    retval.Add(new Parameter("order", Order));
                }
                if (!string.IsNullOrEmpty(Limit))
                {
                    retval.Add(new Parameter("limit", Limit));
                }

                // Unseen is always sent and is lowercased, so true becomes "true" rather than
                // bool.ToString()'s "True".
                retval.Add(new Parameter("unseen", Unseen.ToString().ToLower()));

                return retval;
            }
        }
    }
}
