/*
 * The preferences window (general, account, sync options, messages, proxy, about). Callers that
 * open it for a purpose select a tab by its name, e.g. "TabItemMessages" after a sync error or
 * "TabItemAbout" for an update.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;
using ZenneNor.CyleVel.UI.View.Controls;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    public partial class PreferencesWindow : OxWindowChrome
    {
        public PreferencesWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects the tab with the given x:Name; an unknown name changes nothing.
        /// </summary>
        /// <param name="tabItemName">The tab's name, e.g. "TabItemMessages".</param>
        public void FocusMessageTabByName(string tabItemName)
        {
            // Callers on the pipe thread are handed to the window's own thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => FocusMessageTabByName(tabItemName));
                return;
            }
            if (FindName(tabItemName) is TabItem tabItem)
            {
                tabItem.IsSelected = true;
                tabItem.Focus();
            }
        }

        private void HelpLink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Only web addresses are handed to the shell.
            if (e.Uri != null && e.Uri.IsAbsoluteUri && (e.Uri.Scheme == "http" || e.Uri.Scheme == "https"))
            {
                Process.Start(e.Uri.AbsoluteUri);
            }
            e.Handled = true;
        }
    }
}
