/*
 * Lets the embedded browser load only its initial page. That page comes from the view model built
 * from the constructor arguments, and the Navigating handler diverts every navigation after it.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using ZenneNor.CyleVel.UI.View.Controls;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for BrowserWindow.xaml
    /// </summary>
    public partial class BrowserWindow : OxWindowChrome
    {
        /// <summary>
        /// True until the first Navigating event, which is the window's own page load.
        /// </summary>
        private bool _firstNavigation;

        public BrowserWindow(string url, string title, double height, double width)
        {
            InitializeComponent();

            _firstNavigation = true;
            DataContext = new BrowserViewModel(url, title, height, width);
        }

        private void WebBrowser_OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            if (!_firstNavigation)
            {
                e.Cancel = true;
                var uri = e.Uri;
                // Only absolute http or https addresses are passed to the shell. Other targets,
                // such as a relative or mailto link, are cancelled and go nowhere.
                if (uri != null && uri.IsAbsoluteUri &&
                    (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(uri.AbsoluteUri);
                }
            }
            else
            {
                _firstNavigation = false;
            }
        }
    }
}
