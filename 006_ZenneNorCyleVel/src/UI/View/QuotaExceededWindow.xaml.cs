/*
 * Quota-exceeded notice for one account. The view model is built from the account and raises
 * RequestClosing with a dialog result, which the window copies before closing. After the first
 * render, the process main window is brought forward.
 */
using System.Diagnostics;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.UI.View.Helper;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for QuotaExceededWindow.xaml
    /// </summary>
    public partial class QuotaExceededWindow
    {
        public QuotaExceededWindow(Account account)
        {
            InitializeComponent();

            DataContext = new QuotaExceededViewModel(account);
            ((QuotaExceededViewModel) DataContext).RequestClosing += QuotaExceededWindow_RequestClosing;
        }

        private void QuotaExceededWindow_RequestClosing(object sender, System.EventArgs e)
        {
            DialogResult = (e as DialogResultEventArgs)?.DialogResult;
            Close();
        }

        private void QuotaExceededWindow_OnContentRendered(object sender, System.EventArgs e)
        {
            // ContentRendered fires only once, after the first layout and render, so activation
            // happens just when the window first appears.
            WindowHelper.ActivateWindow(Process.GetCurrentProcess().MainWindowHandle);
        }
    }
}
