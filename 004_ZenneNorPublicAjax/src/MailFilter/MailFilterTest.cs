using System.ComponentModel;

namespace ZenneNor.Public.Ajax.MailFilter
{
    /// <summary>
    /// All test the server supports. Refer to the MailFilterConfig.cs and
    /// test this value against the MailFilterTestCapability.Test string.
    /// </summary>
    public class MailFilterTest
    {
        /// <summary>
        /// Address test
        /// 
        /// See: http://tools.ietf.org/html/rfc5228#section-5.1
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string ADDRESS = "address";

        /// <summary>
        /// Envelope test
        /// 
        /// See: http://tools.ietf.org/html/rfc5228#section-5.4
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string ENVELOPE = "envelope";

        /// <summary>
        /// True test
        /// 
        /// See: http://tools.ietf.org/html/rfc5228#section-5.6
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string TRUE = "true";

        /// <summary>
        /// Not test
        /// 
        /// See: http://tools.ietf.org/html/rfc5228#section-5.7
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string NOT = "not";

        /// <summary>
        /// Size test
        /// 
        /// See: http://tools.ietf.org/html/rfc5228#section-5.12
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string SIZE = "size";

        /// <summary>
        /// Currentdate test (extension)
        /// 
        /// See: http://tools.ietf.org/html/rfc5260#section-3
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string CURRENTDATE = "currentdate";

        /// <summary>
        /// Header test
        /// 
        /// See: http://tools.ietf.org/html/rfc5228#section-5.7
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string HEADER = "header";

        /// <summary>
        /// Body test (extension)
        /// 
        /// See: http://tools.ietf.org/html/rfc5173
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public const string BODY = "body";
        [JsonFx.Json.JsonIgnore]
        public const string ALLOF = "allof";
        [JsonFx.Json.JsonIgnore]
        public const string ANYOF = "anyof";

        /// <summary>
        /// The typ of test.
        /// </summary>
        [JsonFx.Json.JsonName("id")]
        [DefaultValue(null)]
        public string Id { get; set; }
        
        /// <summary>
        /// Use this comparison algorithm in the test.
        /// Only required for tests: address, envelope, header and body
        /// Allowed comparison algorithms are refer to the MailFilterCapability.MailFilterConfig names.
        /// </summary>
        [JsonFx.Json.JsonName("comparison")]
        [DefaultValue(null)]
        public string Comparison { get; set; }

        /// <summary>
        /// A list with header names to check.
        /// 
        /// Example:
        /// 
        /// "headers" : [ "To", "Cc" ]
        /// 
        /// Only required for the test: address, envelope, header
        /// </summary>
        [JsonFx.Json.JsonName("headers")]
        [DefaultValue(null)]
        public string[] Headers { get; set; }

        /// <summary>
        /// A list of header values. These could include wildcards.
        /// 
        /// Example:
        /// 
        /// "values" : [ "info", "sales" ]
        /// "values" : [ "*@domain.tld" ]
        /// 
        /// Only required for the test: address, envelope, header, body
        /// </summary>
        [JsonFx.Json.JsonName("values")]
        [DefaultValue(null)]
        public string[] Values { get; set; }

        /// <summary>
        /// A test. This field is used by the test: not
        /// </summary>
        [JsonFx.Json.JsonName("test")]
        [DefaultValue(null)]
        public MailFilterTest Test { get; set; }

        /// <summary>
        /// A list of tests. This filed is used by the test: allof and anyof.
        /// </summary>
        [JsonFx.Json.JsonName("tests")]
        [DefaultValue(null)]
        public MailFilterTest[] Tests { get; set; }

        [JsonFx.Json.JsonIgnore]
        private int size = int.MinValue;
        
        /// <summary>
        /// The size value in bytes.
        /// 
        /// Example: 500
        /// 
        /// Only required for the test: size
        /// </summary>
        [JsonFx.Json.JsonName("size")]
        [DefaultValue(int.MinValue)]
        public int Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        /// <summary>
        /// The extensions key. This value is used by the body test only.
        /// 
        /// Example: "text"
        /// </summary>
        [JsonFx.Json.JsonName("extensionskey")]
        [DefaultValue(null)]
        public string ExtensionsKey { get; set; }

        /// <summary>
        /// The extensions value. This value is used by the body test only.
        /// 
        /// Example: "plain"
        /// </summary>
        [JsonFx.Json.JsonName("extensionsvalue")]
        [DefaultValue(null)]
        public string ExtensionsValue { get; set; }

        /// <summary>
        /// The datepart, required for the currentdate test.
        /// 
        /// See: http://tools.ietf.org/html/rfc5260#section-3.2
        /// </summary>
        [JsonFx.Json.JsonName("datepart")]
        [DefaultValue(null)]
        public string DatePart { get; set; }

        /// <summary>
        /// The value of the datepart, required for the currentdate test.
        /// 
        /// See: http://tools.ietf.org/html/rfc5260#section-3.2
        /// </summary>
        [JsonFx.Json.JsonName("datevalue")]
        [DefaultValue(null)]
        public long[] DateValue { get; set; }
    }
}
