/*
 * Shows a legal notice text for an account. The view model gets both values and decides when to
 * close, and no dialog result is reported back.
 */
using System.Windows;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for LegalNoticeWindow.xaml
    /// </summary>
    public partial class LegalNoticeWindow 
    {
        public LegalNoticeWindow(Account account, string text)
        {
            InitializeComponent();

            // The window keeps neither the account nor the text; only the view model holds them.
            DataContext = new LegalNoticeViewModel(account, text);
            ((LegalNoticeViewModel)DataContext).RequestClosing += LegalNoticeWindow_RequestClosing;
        }

        private void LegalNoticeWindow_RequestClosing(object sender, System.EventArgs e)
        {
            Close();
        }
    }
}
