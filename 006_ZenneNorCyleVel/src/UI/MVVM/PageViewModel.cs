/*
 * Base class for wizard page view models. Subclasses implement Activate and DeActivate and raise
 * NextPage, PreviousPage, Finished and GotoLastPage, whose arguments carry a navigation state and
 * actions for the wizard to collect. Every page also exposes a ShowHelp command that loads a help
 * address from the remote settings of the configured server, caches it per server, and opens it in
 * the default browser when it is an http or https address.
 */
using System;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.UI.MVVM
{
    public class PageViewModelEventArgs : EventArgs
    {
        /// <summary>
        /// Passed on to Navigate and to Activate/DeActivate of the pages involved.
        /// </summary>
        public object NavigationState { get; set; }

        /// <summary>
        /// Work the page hands to the wizard, which runs it when the wizard finishes; may be null.
        /// </summary>
        public Action[] Actions { get; set; }
    }

    public delegate void PageViewModelEventHandler(object sender, PageViewModelEventArgs e);

    public abstract class PageViewModel : ViewModel
    {
        #region help link
        /// <summary>
        /// The cached help address and the server it was loaded for; an empty helpURL means it has
        /// to be fetched again.
        /// </summary>
        private string helpURL = string.Empty;
        private string helpUrlServer = string.Empty;

        private System.Windows.Input.ICommand showHelpCommand;
        public System.Windows.Input.ICommand ShowHelp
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
                // Reloads when nothing is cached or when the configured server has changed since
                // the last load.
                if ((!string.IsNullOrEmpty(helpURL)) && (helpUrlServer == IocContainer.Get<Configuration.IConfiguration>().Server))
                {
                    //in this case we have already loaded the help link
                }
                else
                {
                    helpUrlServer = IocContainer.Get<Configuration.IConfiguration>().Server;
                    Logger.Verbose("Retrieving Help link...");
                    try
                    {
                        // Cleared first so that a failed Update leaves nothing cached; the "No
                        // help link available" branch is then logged, and the next click retries.
                        helpURL = string.Empty;
                        //load settings
                        IRemoteSettings settings = IocContainer.Get<IRemoteSettings>();
                        settings.Update();
                        //check if help link is available
                        helpURL = settings.HelpLink;
                    }
                    catch(Exception ex)
                    {
                        Logger.Error(ex.Message);
                        Logger.Verbose(ex.StackTrace);
                    }
                }
                //show help or show an error message box
                Uri helpUri;
                if (!string.IsNullOrEmpty(helpURL) && TryGetWebUri(helpURL, out helpUri))
                {
                    Logger.Verbose("Showing Help in external Web-Browser");
                    // Opens the address through the shell, which launches the default browser.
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
        #endregion

        /// <summary>
        /// The wizard calls this with the navigation state just before the page is shown;
        /// DeActivate is called on the page being left.
        /// </summary>
        public abstract void Activate(object navigationState);

        public abstract void DeActivate(object navigationState);

        public event PageViewModelEventHandler NextPage;

        protected virtual void OnNextPage(PageViewModelEventArgs e)
        {
            // Copying the delegate first means the null check and the call use the same handler
            // list, even if a subscriber detaches in between.
            PageViewModelEventHandler handler = NextPage;
            if (handler != null) handler(this, e);
        }

        public event PageViewModelEventHandler PreviousPage;

        protected virtual void OnPreviousPage(PageViewModelEventArgs e)
        {
            PageViewModelEventHandler handler = PreviousPage;
            if (handler != null) handler(this, e);
        }

        public event PageViewModelEventHandler Finished;

        protected virtual void OnFinished(PageViewModelEventArgs e)
        {
            PageViewModelEventHandler handler = Finished;
            if (handler != null) handler(this, e);
        }

        public event PageViewModelEventHandler GotoLastPage;

        protected virtual void OnGotoLastPage(PageViewModelEventArgs e)
        {
            PageViewModelEventHandler handler = GotoLastPage;
            if (handler != null) handler(this, e);
        }
    }
}
