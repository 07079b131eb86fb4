/*
 * Looks up a server URL for an email address or a URL. It takes the host part of the input, sends
 * a GET request with the domain to a remote autodiscovery service through the application's proxy,
 * and reads the JSON reply into an AutoDiscoveryResponse. Only three strings come back through one
 * channel: the found URL, a service error code, or "NOTHING_FOUND". It returns null when no domain
 * can be taken or when any step throws, and it logs the exception.
 */
using System;
using System.IO;
using System.Net;
using JsonFx.Json;
using ZenneNor.CyleVel.Configuration;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    public static class AutoDiscovery
    {
        /// <summary>
        /// Checks for URL for a given eMail address. Returns null if not found
        /// </summary>
        /// <param name="emailOrUrl"></param>
        /// <returns></returns>
        public static String AutoDiscoveryCheck(String emailOrUrl)
        {
            // Failures from the Uri fallback, the web request and deserialization all land in the
            // outer catch, which logs them and returns null.
            try
            {
                // Extract domain from emailOrUrl
                String domain = null;
                try
                {
                    System.Net.Mail.MailAddress address = new System.Net.Mail.MailAddress(emailOrUrl);
                    domain = address.Host;
                }
                catch (Exception)
                {
                    domain = new Uri(emailOrUrl).Host;
                }

                if (!String.IsNullOrEmpty(domain))
                {
                    HttpWebRequest httpWebRequest = (WebRequest.Create(new Uri("https://autodiscovery.example/v1/drive/config?domain=" + domain)) as HttpWebRequest);
                    httpWebRequest.Method = "GET";
                    httpWebRequest.Proxy = WebProxyFactory.GetProxy();
                    httpWebRequest.ContentType = "text/xml";

                    String HTTPResult = String.Empty;
                    using (HttpWebResponse httpWebResponse = (httpWebRequest.GetResponse() as HttpWebResponse)) //await the server response and convert to HttpWebResponse format
                    {
                        using (StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream()))//read response
                        {
                            HTTPResult = sr.ReadToEnd();
                        }
                    }


                    // The reply is treated as JSON even though ContentType names XML; result is
                    // checked before error, so result wins when both are present.
                    AutoDiscoveryResponse autoDiscoveryResponse = JsonReader.Deserialize<AutoDiscoveryResponse>(HTTPResult);
                    if (autoDiscoveryResponse.result != null)
                    {
                        // Success
                        return autoDiscoveryResponse.result["url"] as String;
                    }
                    else if (autoDiscoveryResponse.error != null)
                    {
                        // Service side error
                        return autoDiscoveryResponse.error["code"] as String;
                    }
                    else
                    {
                        // Nothing was found
                        return "NOTHING_FOUND";
                    }
                }

                // Reached only when the taken host is null or empty.
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error("Error autoDiscovery: " + ex.Message);
                Logger.Verbose(ex.StackTrace);
                return null;
            }
        }
    }
}
