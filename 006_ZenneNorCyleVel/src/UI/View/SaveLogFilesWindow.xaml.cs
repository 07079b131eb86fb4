/*
 * Log-saving window with its view model declared in XAML; the window closes when the view model
 * raises RequestClosing.
 */
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for SaveLogFilesWindow.xaml
    /// </summary>
    public partial class SaveLogFilesWindow
    {
        public SaveLogFilesWindow()
        {
            InitializeComponent();

            ((SaveLogFilesWindowViewModel)DataContext).RequestClosing += SaveLogFilesWindow_RequestClosing;
        }

        private void SaveLogFilesWindow_RequestClosing(object sender, System.EventArgs e)
        {
            // No DialogResult is set, so ShowDialog returns false here whatever happened.
            Close();
        }
    }
}
