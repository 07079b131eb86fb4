/*
 * Shows an HTML page through WhatsNewViewModel and, after each page load, turns on scrollbars in
 * the embedded browser.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using ZenneNor.CyleVel.UI.View.Controls;
using ZenneNor.CyleVel.UI.ViewModel;


namespace ZenneNor.CyleVel.UI.View
{
    public partial class WhatsNewWindow
    {
        public WhatsNewWindow(string htmlFile)
        {
            InitializeComponent();

            DataContext = new WhatsNewViewModel(htmlFile);
        }
        private void wb_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // execScript runs this text as script in the page; overflow auto shows scrollbars only
            // when the content is larger than the view.
            const string script = "document.documentElement.style.overflow ='auto'";
            WebBrowser webBrowser = (WebBrowser)sender;
            webBrowser.InvokeScript("execScript", script, "JavaScript");
        }
    }
}
