using System;
using System.ComponentModel;

namespace ZenneNor.Public.Ajax.MailFilter
{
    /// <summary>
    /// More details concerning the actions can be found here:
    /// 
    /// http://tools.ietf.org/html/rfc5228#section-4
    /// http://tools.ietf.org/html/rfc5232#section-6
    /// http://tools.ietf.org/html/rfc5230#section-4.1
    /// http://tools.ietf.org/html/rfc6134#section-9
    /// </summary>
    public class MailFilterActionCommand
    {
        /// <summary>
        /// Keep action
        /// 
        /// See: http://tools.ietf.org/html/rfc5228#section-4.1
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string KEEP = "keep";

        /// <summary>
        /// Discard action
        /// 
        /// See: http://tools.ietf.org/html/rfc5228#section-4.3
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string DISCARD = "discard";

        /// <summary>
        /// Redirec action
        /// 
        /// See: http://tools.ietf.org/html/rfc5228#section-4.2
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string REDIRECT = "redirect";

        /// <summary>
        /// Move action
        /// 
        /// See: http://tools.ietf.org/html/rfc5490
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string MOVE = "move";

        /// <summary>
        /// Reject action
        /// 
        /// See: http://tools.ietf.org/html/rfc5429#section-2.1
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string REJECT = "reject";

        /// <summary>
        /// Stop action
        /// 
        /// See: http://tools.ietf.org/html/rfc5228#section-4.4
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string STOP = "stop";

        /// <summary>
        /// Vacation action
        /// 
        /// See: http://tools.ietf.org/html/rfc5230#section-4.1
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string VACATION = "vacation";

        /// <summary>
        /// Addflags action
        /// 
        /// See: http://tools.ietf.org/html/rfc5232#section-6
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string ADDFLAGS = "addflags";

        /// <summary>
        /// Id of the action command.
        /// Refer to the const values of this class for the allowed ones.
        /// </summary>
        [JsonFx.Json.JsonName("id")]
        [DefaultValue(null)]
        public string Id { get; set; }

        /// <summary>
        /// The mail address to send the E-Mail redirect to.
        /// Only required for the action command redirect.
        /// </summary>
        [JsonFx.Json.JsonName("to")]
        [DefaultValue(null)]
        public string To { get; set; }

        /// <summary>
        /// The name of the folder where the mail should be moved into.
        /// 
        /// Example: INBOX/test
        /// 
        /// Only required for the action command move.
        /// </summary>
        [JsonFx.Json.JsonName("into")]
        [DefaultValue(null)]
        public string Into { get; set; }

        /// <summary>
        /// The text to use for this reaction.
        /// Either the reason of a rejection. For example
        /// You are not allowed to send a mail to this account.
        /// 
        /// Or the text of a vacation message.
        /// 
        /// Only required for the action commands: reject and vacation
        /// </summary>
        [JsonFx.Json.JsonName("text")]
        [DefaultValue(null)]
        public string Text { get; set; }
                
        [JsonFx.Json.JsonIgnore]
        private int days = int.MinValue;
        /// <summary>
        /// The number of days how long the vacation filter should be active.
        /// 
        /// Example: 7
        /// 
        /// Only required for the action command vacation
        /// </summary>
        [JsonFx.Json.JsonName("days")]
        [DefaultValue(int.MinValue)]
        public int Days 
        {
            get
            {
                return days;
            }
            set
            {
                days = value;
            }
        }

        /// <summary>
        /// List of recipient addresses to use for the vacation filter.
        /// 
        /// Example: info@domain.tld
        /// 
        /// The list might also contain addresses with wildcards or aliases.
        /// </summary>
        [JsonFx.Json.JsonName("addresses")]
        [DefaultValue(null)]
        public string[] Addresses { get; set; }

        /// <summary>
        /// The subject of the vacation E-Mail.
        /// 
        /// Example: I am out of office.
        /// 
        /// This field is optional and is only used for the vacation reaction.
        /// </summary>
        [JsonFx.Json.JsonName("subject")]
        [DefaultValue(null)]
        public string Subject { get; set; }

        /// <summary>
        /// The flags which are set when this reaction is triggered.
        /// 
        /// Example:
        /// 
        /// "flags" : [ "Draft" ]
        /// 
        /// This field is required only for the addflags reaction.
        /// 
        /// See http://tools.ietf.org/html/rfc5232#section-6
        /// </summary>
        [JsonFx.Json.JsonName("flags")]
        [DefaultValue(null)]
        public string[] Flags { get; set; }

        /// <summary>
        /// Simple validation to check if all required fields are set.
        /// </summary>
        /// <param name="errorMessage">The error message if something is wrong/missing.</param>
        /// <returns>True if all required fields are set.</returns>
        public bool Validate(out string errorMessage)
        {
            errorMessage = null;

            if (string.IsNullOrEmpty(Id))
            {
                errorMessage = "The action must contain an Id.";
                return false;
            }

            switch (Id.ToLower())
            {
                case KEEP:
                case DISCARD:
                case STOP:
                case ADDFLAGS:
                    return true;
                case REJECT:
                    if (string.IsNullOrEmpty(Text))
                    {
                        errorMessage = "The action must contain the text of the rejection.";
                        return false;
                    }
                    return true;
                case REDIRECT:
                    if (string.IsNullOrEmpty(To))
                    {
                        errorMessage = "The action must contain an E-Mail address where the mail should be rediretced to.";
                        return false;
                    }
                    return true;
                case MOVE:
                    if (string.IsNullOrEmpty(Into))
                    {
                        errorMessage = "The action must contain the folder where the mail should be moved into.";
                        return false;
                    }
                    return true;
                case VACATION:
                    if (1 > Days)
                    {
                        errorMessage = "The number of days must be greater than 0.";
                        return false;
                    }
                    if (string.IsNullOrEmpty(Text))
                    {
                        errorMessage = "The action must contain the text of the vacation message.";
                        return false;
                    }
                    return true;
                default:
                    errorMessage = string.Format("The id {0} is not supported.", Id);
                    return false;
            }
        }
    }
}
