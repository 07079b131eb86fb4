/*
 * Two-factor sign-in window with two constructors: one takes only an account, the other also takes
 * user name, password and server URL. Both build a MultiFactorViewModel, and the window closes
 * with the dialog result it reports.
 */
using System.Windows;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for MultiFactorWindow.xaml
    /// </summary>
    public partial class MultiFactorWindow
    {
        public MultiFactorWindow(Account account)
        {
            InitializeComponent();

            DataContext = new MultiFactorViewModel(account);
            ((MultiFactorViewModel) DataContext).RequestClosing += MultiFactorWindow_Request_Closing;
        }

        public MultiFactorWindow(string username, string password, string serverUrl, Account account)
        {
            InitializeComponent();

            // The credentials and server URL go straight to the view model; the window keeps no
            // copy.
            DataContext = new MultiFactorViewModel(username, password, serverUrl, account);
            ((MultiFactorViewModel) DataContext).RequestClosing += MultiFactorWindow_Request_Closing;
        }

        private void MultiFactorWindow_Request_Closing(object sender, System.EventArgs e)
        {
            // The inherited close command carries plain EventArgs, which give no result.
            DialogResult = (e as DialogResultEventArgs)?.DialogResult;
            Close();
        }
    }
}
