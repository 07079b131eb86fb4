/*
 * Password re-entry dialog with its view model declared in XAML. It closes with the view model's
 * dialog result and, after the first render, brings the process main window to the front.
 */
using System;
using System.Diagnostics;
using ZenneNor.CyleVel.UI.View.Helper;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for ReEnterPasswordDialogWindow.xaml
    /// </summary>
    public partial class ReEnterPasswordDialogWindow
    {
        public ReEnterPasswordDialogWindow()
        {
            // DataContext exists only once InitializeComponent has run, so the RequestClosing
            // subscription must come after it.
            InitializeComponent();

            ((ReEnterPasswordDialogViewModel) DataContext).RequestClosing += ReEnterPasswordDialog_RequestClosing;
            // The view model reads the account's server and user name once the window is loaded.
            Loaded += (sender, e) => ((ReEnterPasswordDialogViewModel) DataContext).WindowLoaded.Execute(null);
        }

        private void ReEnterPasswordDialog_RequestClosing(object sender, EventArgs e)
        {
            DialogResult = (e as DialogResultEventArgs)?.DialogResult;
            Close();
        }

        private void ReEnterPasswordDialog_OnContentRendered(object sender, EventArgs e)
        {
            WindowHelper.ActivateWindow(Process.GetCurrentProcess().MainWindowHandle);
        }
    }
}
