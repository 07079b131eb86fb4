/*
 * Shows the share link of one synchronised file or folder through SharingLinkViewModel and closes
 * when the view model asks.
 */
using System;
using ZenneNor.CyleVel.UI.View.Controls;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for SharingLinkWindow.xaml
    /// </summary>
    public partial class SharingLinkWindow : OxWindowChrome
    {
        public SharingLinkWindow(string item)
        {
            InitializeComponent();

            DataContext = new SharingLinkViewModel(item);
            ((SharingLinkViewModel)DataContext).RequestClosing += OnRequestClosing;
        }

        private void OnRequestClosing(object sender, EventArgs e)
        {
            Close();
        }
    }
}
