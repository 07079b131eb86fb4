using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Syztem
{
    public class PingRequest : BaseRequest<PingResponse>
    {
        public PingRequest() : base()
        {

        }
        public override RequestMethod Method => RequestMethod.Get;
        public override string RelativeURL => $"/ajax/system?action=ping";

    }

    /// <summary>
    /// Result is bound to the reply's "data" field; if that field is absent it keeps the default
    /// false, so false can also mean no value.
    /// </summary>
    public class PingResponse : BaseResponse
    {
        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        [JsonName("data")]
        public bool Result { get; set; }

    }
}
