/*
 * Downloads an update.xml feed with the account's credentials and looks for a Product entry whose
 * UpgradeCode matches; the first such entry with a higher Version yields its MSIURL as the update
 * location. Parsing runs on a thread-pool task while the caller awaits, and the download stream
 * stays open until that task finishes because the using block encloses the await. Parse errors
 * become a no-update result, while network errors from opening the stream reach the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml;

namespace ZenneNor.CyleVel.Update.Check.XML
{
    public class XmlUpdateChecker : IUpdateChecker
    {
        private CheckUpdateResult CheckForUpdate
            (Stream xmlStream, string productName, string upgradeCode, Version localVersion)
        {
            try
            {
                Logger.Info("Checking updates in update.xml for product {0}...", productName);

                var xmlDoc = new XmlDocument();
                // With no resolver, references to external resources such as DTDs are not fetched
                // while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(xmlStream);

                var products = xmlDoc.SelectNodes("/Products/Product");
                if (products != null)
                {
                    foreach (XmlNode product in products)
                    {
                        var upgradeCodeTag = product["UpgradeCode"];
                        var versionTag = product["Version"];
                        var msiUrlTag = product["MSIURL"];

                        // Entries missing any of the three tags, or carrying another upgrade code,
                        // are skipped.
                        if (upgradeCodeTag != null && (upgradeCodeTag.InnerText == upgradeCode && msiUrlTag != null && versionTag != null))
                        {
                            var remoteVersion = new Version(versionTag.InnerText);
                            if (remoteVersion > localVersion)
                            {
                                Logger.Info("Found update in update.xml: RemoteVersion {0} is newer than local version {1}", versionTag.InnerText, localVersion);
                                var updateUri = new Uri(msiUrlTag.InnerText);
                                return new CheckUpdateResult(remoteVersion, updateUri, true);
                            }
                            Logger.Info("No update in update.xml: RemoteVersion {0} is older or equals than local version {1}", versionTag.InnerText, localVersion);
                        }
                    }
                }
                Logger.Info("No update found in update.xml for local version {0}", localVersion);
                return new CheckUpdateResult(null, null, false);
            }
            catch(Exception e)
            {
                // Malformed XML, a bad version string or a bad URL lands here and is reported as
                // no update instead of being thrown.
                Logger.Error("Error CheckForUpdate: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                return new CheckUpdateResult(null, null, false);
            }   
        }

        private Task<CheckUpdateResult> CheckForUpdateAsync(Stream xmlStream, string productName, string upgradeCode, Version localVersion)
        {
            return Task.Run(() => CheckForUpdate(xmlStream, productName, upgradeCode, localVersion));
        }

        public async Task<CheckUpdateResult> UpdateAvailableAsync(string userName, string password, string productName, string upgradeCode, Uri updateUri, Version currentVersion)
        {
            using (var webclient = new WebClient
                                {
                                    Credentials =
                                        new NetworkCredential(userName, password)
                                })
            using (Stream updateXml = await webclient.OpenReadTaskAsync(updateUri))
            {
                return await CheckForUpdateAsync(updateXml, productName, upgradeCode, currentVersion);
            }
        }
    }
}
