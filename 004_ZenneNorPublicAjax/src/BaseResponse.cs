using System;
using System.Net;

using JsonFx.Json;
using ZenneNor.Public.Ajax.Common;

namespace ZenneNor.Public.Ajax
{
    /// <summary>
    /// Represents the standard response to OX (AJAX) requests. 
    /// </summary>
    public abstract class BaseResponse : OXError, IAJAXResponse
    {
        /// <summary>
        /// A reference to the building date and time (on server side).
        /// </summary>
        [JsonName("timestamp")]
        public string Timestamp { get; set; }

        #region IAJAXResponse Members

        /// <summary>
        /// Returns the plain text response sent by the Connector Server.
        /// </summary>
        /// <returns>A string value with the complete response body.</returns>
        [JsonIgnore()]
        public string ResponseString { get; set; }

        // A reference to the response HTTP status.
        [JsonIgnore()]
        public HttpStatusCode Status { get; set; }

        [JsonIgnore]
        public byte[] RawData { get; set; }

        [JsonIgnore]
        public long Length { get; set; }

        #endregion

        /// <summary>
        /// Indicates whether or not a response has been sent with error codes.
        /// </summary>
        /// <remarks>
        /// If this property returns true, you might find more information at the inherited properties <see cref="OXError.Code"/>, <see cref="OXError.Error"/>, and
        /// <see cref="OXError.ErrorDesc"/> that describe the error in detail.
        /// </remarks>
        [JsonIgnore()]
        public bool HasErrors
        {
            get
            {
                return (HttpStatusCode.OK != Status || !String.IsNullOrEmpty(Error));
            }
        }

        #region Overridden Base Class Methods
        /// <summary>
        /// Returns the complete response body as <see cref="System.String"/>.
        /// </summary>
        public override string ToString()
        {
            return JsonWriter.Serialize(this);
        }
        #endregion
    }
}
