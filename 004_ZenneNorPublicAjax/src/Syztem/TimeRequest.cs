using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Syztem
{
    public class TimeRequest : BaseRequest<TimeResponse>
    {
        public TimeRequest() : base()
        {

        }
        public override RequestMethod Method => RequestMethod.Get;
        public override string RelativeURL => $"/ajax/system?action=time";

    }

    /// <summary>
    /// Result is nullable so a reply whose "data" is null or absent gives null rather than a
    /// number; callers must check HasValue first.
    /// </summary>
    public class TimeResponse : BaseResponse
    {
        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        [JsonName("data")]
        public double? Result { get; set; }
    }
}
