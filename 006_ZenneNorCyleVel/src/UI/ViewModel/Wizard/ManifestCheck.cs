/*
 * Fetches the server's app manifest configuration over HTTP and reports whether logging in with an
 * email address is sufficient. The answer is yes unless the configuration sets
 * allowOnlyUsernameForLogin.
 */
using System;
using System.IO;
using System.Net;

using JsonFx.Json;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    /// <summary>
    /// Helper class to check manifest
    /// </summary>
    public static class ManifestCheck
    {
        /// <summary>
        /// Check if email is sufficient
        /// </summary>
        /// <param name="server">Server info</param>
        /// <returns>True when sufficient</returns>
        public static bool IsEmailSufficient(string server)
        {
            var manifestResponse = GetManifest(server);

            // A failed request, a response without data, or a configuration without the key all
            // count as sufficient.
            if (manifestResponse == null || manifestResponse.Data == null)
                return true;

            if (!manifestResponse.Data.ContainsKey("allowOnlyUsernameForLogin"))
                return true;

            // A value of true gives false, and false gives true.
            bool allowOnlyUsernameForLogin = Convert.ToBoolean(manifestResponse.Data["allowOnlyUsernameForLogin"]);

            return !allowOnlyUsernameForLogin;
        }

        /// <summary>
        /// Get manifest info from backend
        /// </summary>
        /// <param name="server">Server info</param>
        /// <returns>Response</returns>
        private static ManifestResponse GetManifest(string server)
        {
            try
            {
                // The manifest path is appended directly to server with no separator handling.
                var request = WebRequest.Create(new Uri(server + "/appsuite/api/apps/manifests?action=config")) as HttpWebRequest;

                request.Method = "GET";
                request.ContentType = "text/xml";

                string result = string.Empty;
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    result = new StreamReader(response.GetResponseStream()).ReadToEnd();
                }

                return JsonReader.Deserialize<ManifestResponse>(result);
            }
            catch (Exception ex)
            {
                // An exception during the request, reading or deserialisation is logged and turned
                // into null, which IsEmailSufficient treats as sufficient.
                Logger.Error("Error isEmailSufficient: " + ex.Message);
                Logger.Verbose(ex.StackTrace);
                return null;
            }
        }
    }
}
