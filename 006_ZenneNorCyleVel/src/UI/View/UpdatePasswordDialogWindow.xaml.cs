/*
 * Password re-entry dialog whose view model is created by the XAML, so the constructor can only
 * subscribe to RequestClosing after InitializeComponent has built it.
 */
using System;
using System.Diagnostics;
using ZenneNor.CyleVel.UI.View.Controls;
using ZenneNor.CyleVel.UI.View.Helper;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    public partial class UpdatePasswordDialogWindow
    {
        public UpdatePasswordDialogWindow()
        {
            InitializeComponent();

            ((UpdatePasswordDialogViewModel)DataContext).RequestClosing += UpdatePasswordDialog_RequestClosing;
            // The view model reads the account's server and user name once the window is loaded,
            // after the caller has set the account.
            Loaded += (sender, e) => ((UpdatePasswordDialogViewModel)DataContext).WindowLoaded.Execute(null);
        }

        private void UpdatePasswordDialog_RequestClosing(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Once the content has rendered, activates the process's main window handle through
        /// WindowHelper, which brings the app forward.
        /// </summary>
        private void UpdatePasswordDialog_OnContentRendered(object sender, EventArgs e)
        {
            WindowHelper.ActivateWindow(Process.GetCurrentProcess().MainWindowHandle);
        }
    }
}
