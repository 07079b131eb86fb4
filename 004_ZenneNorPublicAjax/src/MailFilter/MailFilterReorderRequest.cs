/*
 * Sends a new rule order with a PUT to action=reorder. The body is the Order array written as
 * plain JSON.
 */
namespace ZenneNor.Public.Ajax.MailFilter
{
    public class MailFilterReorderRequest : BaseRequest<MailFilterReorderResponse>
    {
        public int[] Order { get; set; }

        public MailFilterReorderRequest(int[] order)
        {
            Order = order;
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
                return "/ajax/mailfilter?action=reorder";
            }
        }

        public override string PutData
        {
            get
            {
                // The array is serialized bare, with no wrapping object. For example, the order
                // {3, 1, 2} becomes [3,1,2].
                return JsonFx.Json.JsonWriter.Serialize(Order);
            }
        }
    }
}
