/*
 * Deletes one mail filter rule by its numeric id, using a PUT to action=delete whose body wraps
 * the id in a JSON object.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterDeleteRequest : BaseRequest<MailFilterDeleteResponse>
    {
        public int Id { get; set; }

        public MailFilterDeleteRequest(int id)
        {
            Id = id;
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
                return "/ajax/mailfilter?action=delete";
            }
        }

        public override string PutData
        {
            get
            {
                // The private IdHolder makes the body an object with an id key rather than a bare
                // number. For example, Id 5 serializes to {"id":5}.
                IdHolder _holder = new IdHolder();
                _holder.Id = Id;
                return JsonFx.Json.JsonWriter.Serialize(_holder);
            }
        }

        private class IdHolder
        {
            [JsonFx.Json.JsonName("id")]
            public int Id { get; set; }
        }
    }
}
