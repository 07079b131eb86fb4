/*
 * Proxy settings window with its view model declared in XAML. It puts focus on the host box at
 * start, selects the whole port text on focus, and closes with the view model's dialog result.
 */
using System.Windows;
using System.Windows.Controls;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for ProxySettingsWindow.xaml
    /// </summary>
    public partial class ProxySettingsWindow
    {
        public ProxySettingsWindow()
        {
            InitializeComponent();

            ((ProxySettingsViewModel) DataContext).RequestClosing += OnRequestClosing;
            // Focus goes to the host box so typing starts there.
            TextBoxProxyHost.Focus();
        }

        private void OnRequestClosing(object sender, System.EventArgs e)
        {
            DialogResult = (e as DialogResultEventArgs)?.DialogResult;
            Close();
        }

        private void TextBoxPort_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting everything lets a new port number replace the old one instead of being
            // added to it.
            TextBoxPort.SelectAll();
        }
    }
}
