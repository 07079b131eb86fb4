/*
 * Password prompt for a single file path: the path goes to the view model, and the window closes
 * whenever that view model raises RequestClosing.
 */
using System.Windows;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for DecryptPasswordDialogWindow.xaml
    /// </summary>
    public partial class DecryptPasswordDialogWindow
    {
        public DecryptPasswordDialogWindow(string path)
        {
            InitializeComponent();

            DataContext = new DecryptPasswordDialogViewModel(path);
            ((DecryptPasswordDialogViewModel) DataContext).RequestClosing += OnRequestClosing;
        }

        private void OnRequestClosing(object sender, System.EventArgs e)
        {
            // DialogResult is never set, so ShowDialog returns false whatever the user chose.
            Close();
        }
    }
}
