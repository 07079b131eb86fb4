/*
 * Base class of the setup wizard's page view models. It adds to the library's PageViewModel the
 * ShowHelp command of the client's older page base (UI/MVVM/PageViewModel.cs, left out of the build):
 * it loads a help address from the remote settings of the standard account's server, caches it per
 * server, and opens it in the default browser when it is an http or https address.
 */
using System;
using System.Windows.Input;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.IoC;
using ZenneNor.PublicUI.WPF.MVVM;
using ZenneNor.PublicUI.WPF.MVVM.Wizard;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    public abstract class CyleVelPageViewModel : PageViewModel
    {
        /// <summary>
        /// The cached help address and the server it was loaded for; an empty helpURL means it has
        /// to be fetched again.
        /// </summary>
        private string helpURL = string.Empty;
        private string helpUrlServer = string.Empty;

        private ICommand showHelpCommand;

        /// <summary>
        /// Opens the server's help page in the default browser.
        /// </summary>
        public ICommand ShowHelp
        {
            get
            {
                if (showHelpCommand == null)
                {
                    showHelpCommand = new RelayCommand(x => ShowHelpInternal());
                }
                return showHelpCommand;
            }
        }

        private void ShowHelpInternal()
        {
            try
            {
                var account = IocContainer.Get<IConfiguration>().GetStandardAccount();
                var server = account?.RemoteServer ?? string.Empty;
                // Reloads when nothing is cached or when the server has changed since the last load.
                if (string.IsNullOrEmpty(helpURL) || helpUrlServer != server)
                {
                    helpUrlServer = server;
                    Logger.Verbose("Retrieving Help link...");
                    try
                    {
                        // Cleared first so that a failed Update leaves nothing cached and the next
                        // click retries.
                        helpURL = string.Empty;
                        IRemoteSettings settings = IocContainer.Get<IRemoteSettings>();
                        settings.Update(account);
                        helpURL = settings.HelpLink;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message);
                        Logger.Verbose(ex.StackTrace);
                    }
                }
                Uri helpUri;
                if (!string.IsNullOrEmpty(helpURL) && TryGetWebUri(helpURL, out helpUri))
                {
                    Logger.Verbose("Showing Help in external Web-Browser");
                    System.Diagnostics.Process.Start(helpUri.AbsoluteUri);
                }
                else if (!string.IsNullOrEmpty(helpURL))
                {
                    Logger.Error("Help link is not a web address");
                }
                else
                {
                    Logger.Error("No help link available");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        private static bool TryGetWebUri(string url, out Uri uri)
        {
            return Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
