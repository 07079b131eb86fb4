/*
 * Code-behind for the key-creation window. It builds a CreateKeysViewModel from the executor and
 * account and closes with the dialog result the view model reports. Once content has rendered, it
 * brings the process main window forward and hands this window's native handle to the view model.
 */
using System.Windows;
using System.Windows.Interop;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.UI.View.Helper;
using ZenneNor.CyleVel.UI.ViewModel;
using ZenneNor.Public.Ajax;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for CreateKeysDialogWindow.xaml
    /// </summary>
    public partial class CreateKeysDialog
    {
        public CreateKeysDialog(Executor executor, Account account)
        {
            InitializeComponent();

            DataContext = new CreateKeysViewModel(executor, account);
            ((CreateKeysViewModel) DataContext).RequestClosing += OnRequestClosing;
            // Closing the window any way stops a key creation that is still running.
            Closing += (sender, e) => ((CreateKeysViewModel) DataContext).ClosingCommand.Execute(null);
        }

        private void OnRequestClosing(object sender, System.EventArgs e)
        {
            // The inherited close command carries plain EventArgs, which give no result.
            DialogResult = (e as DialogResultEventArgs)?.DialogResult;
            Close();
        }

        private void CreateKeysDialog_OnContentRendered(object sender, System.EventArgs e)
        {
            // ContentRendered fires after the window's HWND exists, so WindowInteropHelper.Handle
            // is non-zero here; read in the constructor, it would still be zero.
            WindowHelper.ActivateWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
            ((CreateKeysViewModel) DataContext).WindowHandle = new WindowInteropHelper(this).Handle;
        }
    }
}
