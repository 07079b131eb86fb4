/*
 * Checks the server for a newer privacy policy, downloads it into a Policies folder under the
 * install directory, stores its path and version for the account, and shows a notice window when
 * an already accepted policy changes. CheckLegalPage drives the flow. It asks
 * IsUpdateAvailableAsync for a LegalUpdateResult, streams the file from UpdateUrl, then reads,
 * updates and saves the account's legal registry data through IConfiguration. Both methods catch
 * every exception and log it, so a failed check never reaches the caller. The check itself reports
 * failure as UpdateAvailable false with UrlVersion -1.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Alphaleonis.Win32.Filesystem;
using Newtonsoft.Json;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Legal;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.View;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace ZenneNor.CyleVel.Legal
{
    public static class LegalPageAccess
    {
        /// <summary>
        /// Because this is async void, callers cannot await it or see when it finishes; every
        /// failure ends in the logging catch below. Only the directory manager's standard account
        /// is checked.
        /// </summary>
        public static async void CheckLegalPage()
        {
            try
            {
                var account = DirectoryManager.Instance.StandardAccount;
                var updateAvailability = await IsUpdateAvailable(account);

                if (updateAvailability.UpdateAvailable)
                {
                    using (var client = new HttpClient())
                    {
                        using (var s = await client.GetStreamAsync(updateAvailability.UpdateUrl))
                        {
                            var configuration = IocContainer.Get<IConfiguration>();
                            var legalDir = Path.Combine(configuration.InstallDir, "Policies");
                            System.IO.Directory.CreateDirectory(legalDir);
                            var filename = GetFileNameFromUrl(updateAvailability.UpdateUrl);

                            if (!string.IsNullOrEmpty(filename))
                            {
                                var destination = Path.Combine(legalDir, filename);
                                // FileMode.Create overwrites an existing file of the same name, so
                                // a new version published under an unchanged name replaces the old
                                // copy.
                                using (var fs = new FileStream(destination, FileMode.Create))
                                {
                                    await s.CopyToAsync(fs);
                                }

                                var legalRegistryData = configuration.GetLegalData(account);
                                // Both flags are taken before LegalUrlVersion is overwritten
                                // below. Taking them afterwards would compare the new version with
                                // itself. Example: stored 0 and server 3 give notYetAccepted true,
                                // so version 3 is saved with DoNotShow true and no window appears.
                                // Stored 2 and server 3 give updated true and DoNotShow false, so
                                // the notice is shown.
                                var notYetAccepted = legalRegistryData.LegalUrlVersion == 0;
                                var updated = updateAvailability.UrlVersion > legalRegistryData.LegalUrlVersion;

                                legalRegistryData.LegalFile = destination;
                                legalRegistryData.LegalUrlVersion = updateAvailability.UrlVersion;

                                if (notYetAccepted)
                                {
                                    legalRegistryData.DoNotShow = true;
                                }
                                else
                                {
                                    legalRegistryData.DoNotShow = !updated;
                                }

                                // The data is saved before the dialog opens, so the new version is
                                // already recorded while the notice is still on screen.
                                configuration.SaveLegalData(account, legalRegistryData);

                                if (!legalRegistryData.DoNotShow)
                                {
                                    ShowLegalNotice(account, updateAvailability.UpdateText);
                                }
                            }
                            // The method ends here whether or not a file name was found. With an
                            // empty name nothing is written, saved or shown.
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error checking for updates at startup for legal page: " + e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        private static void ShowLegalNotice(Account account, string updateText)
        {
            // Dispatcher.Invoke blocks the calling thread until the modal dialog closes, so the
            // rest of CheckLegalPage waits for the user.
            var mw = new LegalNoticeWindow(account, updateText);
            Application.Current.Dispatcher.Invoke(() =>
            {
                mw.ShowDialog();
            });
        }

        private static string GetFileNameFromUrl(string url)
        {
            Uri uri = new Uri(url);
            return Path.GetFileName(uri.LocalPath);
        }

        /// <summary>
        /// Only awaits the private implementation and adds no handling of its own.
        /// </summary>
        public static async Task<LegalUpdateResult> IsUpdateAvailable(Account account)
        {
            return await IsUpdateAvailableAsync(account);
        }

        private static async Task<LegalUpdateResult> IsUpdateAvailableAsync(Account account)
        {
            try
            {
                // If the account has no executor or no session id, no request is made; both cases
                // log and return the no-update result.
                var executor = IocContainer.Get<IConnectionManager>().GetExecutor(account, false);
                if (executor != null)
                {
                    if (!string.IsNullOrEmpty(executor.Settings.SessionId))
                    {
                        var function = new LegalRequest("io.ox/drive/apps");
                        LegalResponse result = await function.GetResponseAsync(executor, Globals.ct);

                        // A null or erroneous response falls through to the final no-update return
                        // after these blocks.
                        if (result != null && !result.HasErrors)
                        {
                            LegalData legalData = JsonConvert.DeserializeObject<LegalData>(result.ResponseString);
                            LegalRegistryData legalRegistryData = IocContainer.Get<Configuration.IConfiguration>().GetLegalData(account);
                            // An update counts only when the server's UrlVersion is strictly
                            // greater than the stored one, so an equal or older version returns no
                            // update. A missing LegalInformation or Tree throws, and the outer
                            // catch turns that into the no-update result.
                            if (legalData != null
                                && legalData.LegalInformation.Tree.PrivacyPolicy != null
                                && legalData.LegalInformation.Tree.PrivacyPolicy.UrlVersion > legalRegistryData.LegalUrlVersion)
                            {
                                // Converts the culture name to the underscore form used as
                                // dictionary keys. For example, en-US becomes en_US, and a neutral
                                // culture such as en stays en.
                                var currentLanguage = IocContainer.Get<ITranslationManager>().CurrentLanguage.TextInfo.CultureName.Replace('-', '_');
                                var url = string.Empty;
                                var updateText = string.Empty;

                                // Tries the current language first, then the policy's fallback
                                // language. UpdateTexts is indexed with the same key, so a URL
                                // entry without a matching text throws and ends in the outer
                                // catch.
                                if (legalData.LegalInformation.Tree.PrivacyPolicy.Url.ContainsKey(currentLanguage))
                                {
                                    url = legalData.LegalInformation.Tree.PrivacyPolicy.Url[currentLanguage];
                                    updateText = legalData.LegalInformation.Tree.PrivacyPolicy.UpdateTexts[currentLanguage];
                                }
                                else if(legalData.LegalInformation.Tree.PrivacyPolicy.Url.ContainsKey(legalData.LegalInformation.Tree.PrivacyPolicy.FallbackLanguage))
                                {
                                    url = legalData.LegalInformation.Tree.PrivacyPolicy.Url[legalData.LegalInformation.Tree.PrivacyPolicy.FallbackLanguage];
                                    updateText = legalData.LegalInformation.Tree.PrivacyPolicy.UpdateTexts[legalData.LegalInformation.Tree.PrivacyPolicy.FallbackLanguage];
                                }
                                else
                                {
                                    Logger.Error("Error getting fallback url for legal page: " + legalData.LegalInformation.Tree.PrivacyPolicy.FallbackLanguage);
                                }

                                var urlVersion = legalData.LegalInformation.Tree.PrivacyPolicy.UrlVersion;

                                // If neither language matched, url is still empty, and the result
                                // reports no update even though the server version is newer.
                                if (string.IsNullOrEmpty(url))
                                {
                                    return new LegalUpdateResult() { UpdateAvailable = false, UpdateText = string.Empty, UpdateUrl = string.Empty, UrlVersion = -1 };
                                }
                                else
                                {
                                    return new LegalUpdateResult() { UpdateAvailable = true, UpdateText = updateText, UpdateUrl = url, UrlVersion = urlVersion };
                                }
                            }
                            else
                            {
                                return new LegalUpdateResult() { UpdateAvailable = false, UpdateText = string.Empty, UpdateUrl = string.Empty, UrlVersion = -1 };
                            }
                        }
                    }
                    else
                    {
                        Logger.Error("Error checking if update of legal page is available: Session id is null for " + account.ShortDescription);
                        return new LegalUpdateResult() { UpdateAvailable = false, UpdateText = string.Empty, UpdateUrl = string.Empty, UrlVersion = -1 };
                    }
                }
                else
                {
                    Logger.Error("Error checking if update of legal page is available: No executor found for " + account?.ShortDescription);
                    return new LegalUpdateResult() { UpdateAvailable = false, UpdateText = string.Empty, UpdateUrl = string.Empty, UrlVersion = -1 };
                }

                return new LegalUpdateResult() { UpdateAvailable = false, UpdateText = string.Empty, UpdateUrl = string.Empty, UrlVersion = -1 };
            }
            catch (Exception e)
            {
                Logger.Error("Error checking for legal page update: " + e.Message);
                Logger.Verbose(e.StackTrace);
                return new LegalUpdateResult() { UpdateAvailable = false, UpdateText = string.Empty, UpdateUrl = string.Empty, UrlVersion = -1 };
            }
        }
    }

    /// <summary>
    /// Holds the outcome of a legal update check. Every no-update path fills it with empty strings
    /// and UrlVersion -1, so URL, text and version are meaningful only when UpdateAvailable is
    /// true.
    /// </summary>
    public class LegalUpdateResult
    {
        public bool UpdateAvailable { get; set; }
        public string UpdateText { get; set; }
        public string UpdateUrl { get; set; }
        public int UrlVersion { get; set; }
    }
}
