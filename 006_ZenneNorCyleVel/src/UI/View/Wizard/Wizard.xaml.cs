/*
 * Navigation window that hosts the wizard pages: it removes the back and forward keyboard
 * gestures, and once content has rendered it passes the process main window handle to
 * WindowHelper.ActivateWindow.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using ZenneNor.CyleVel.UI.View.Controls;
using ZenneNor.CyleVel.UI.View.Helper;

namespace ZenneNor.CyleVel.UI.View.Wizard
{
    /// <summary>
    ///     Interaction logic for Wizard.xaml
    /// </summary>
    public partial class Wizard : OxNavigationWindowChrome
    {
        public Wizard()
        {
            InitializeComponent();

            //Get rid of ctrl+left/right navigation
            NavigationCommands.BrowseBack.InputGestures.Clear();
            // These gestures belong to static commands, so clearing them affects every navigation
            // host in the process, not just this window.
            NavigationCommands.BrowseForward.InputGestures.Clear();
        }

        private void Wizard_OnContentRendered(object sender, EventArgs e)
        {
            //Ensure wizard window is visible after rendered content
            WindowHelper.ActivateWindow(Process.GetCurrentProcess().MainWindowHandle);
        }
    }
}
