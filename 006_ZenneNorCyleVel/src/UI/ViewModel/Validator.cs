/*
 * Checks user input: whether a text is an e-mail address (name@domain.tld) and whether it is an
 * absolute http or https address.
 */
using System;
using System.Text.RegularExpressions;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public static class Validator
    {
        private static readonly Regex EmailRegex = new Regex(
            @"^[^@\s]+@[^@\s]+\.[^@\s.]{2,}$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Whether the text is an e-mail address: one @ with a name before it and a domain with a
        /// dot after it, no white space.
        /// </summary>
        public static bool EmailIsValid(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email.Trim());
        }

        /// <summary>
        /// Whether the text is an absolute http or https address with a host.
        /// </summary>
        public static bool UrlIsValid(string url)
        {
            Uri uri;
            return !string.IsNullOrWhiteSpace(url)
                && Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && !string.IsNullOrEmpty(uri.Host);
        }
    }
}
