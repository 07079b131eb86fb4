/*
 * Stand-in for Nunycode.Punycode (not served by NuGet): turns an internationalised host name into
 * its ASCII (punycode) form, handing the work to System.Globalization.IdnMapping.
 */
using System.Globalization;

namespace Nunycode
{
    public static class Punycode
    {
        /// <summary>
        /// Returns the ASCII form of a host name ("bücher.example" gives "xn--bcher-kva.example").
        /// </summary>
        public static string ToAscii(string host)
        {
            return new IdnMapping().GetAscii(host);
        }
    }
}
