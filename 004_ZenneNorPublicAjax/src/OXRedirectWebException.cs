/*
 * A WebException that also carries the Host and Location strings given to its constructor.
 */
using System.Net;

namespace ZenneNor.Public.Ajax
{
    public class OXRedirectWebException : WebException
    {
        public OXRedirectWebException(string Message, string Host, string Location)
            : base(Message)
        {
            this.Host = Host;
            this.Location = Location;
        }

        public string Host { get; set; }

        public string Location { get; set; }
    }
}
