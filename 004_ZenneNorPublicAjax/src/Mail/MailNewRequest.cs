using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Mail
{
    /// <summary>
    /// Represents the server's response to a ajax/mail?action=new request.
    /// </summary>
    public class MailNewResponse : BaseResponse
    {
        /// <summary>
        /// The id of the newly created mail
        /// </summary>
        [JsonName("data")]
        public object Data
        {
            get;
            set;
        }
    }

    public class MailNewRequest : BaseRequest<MailNewResponse>
    {
        public Mail Mail { get; set; }

        /// <summary>
        /// Creates a new request.
        /// </summary>
        /// <param name="mail">The Mail to be inserted into DB.</param>
        public MailNewRequest(Mail mail)
        {
            Mail = mail;
        }

        /// <summary>
        /// HTTP Method of this request is 'POST'
        /// </summary>
        public override RequestMethod Method
        {
            get { return RequestMethod.Post; }
        }

        /// <summary>
        /// This Request is called with 'new'
        /// </summary>
        public override string RelativeURL
        {
            get { return "/ajax/mail?action=new"; }
        }

        /// <summary>
        /// The data to be added to the DB, in JSON format.
        /// </summary>
        public override PostData PostData
        {
            get
            {
                PostData retval = new PostData();

                retval.AddJSON(JsonWriter.Serialize(Mail), "json_0");

                return retval;
            }
        }

    }
}
