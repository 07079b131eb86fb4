/*
 * Edits the settings of one share link through SharingSettingsViewModel. When the view model asks
 * to close, the window copies the possibly changed link and a change flag into public properties,
 * which the caller reads after the window closes.
 */
using System;
using ZenneNor.CyleVel.Core.Util.EventArgs;
using ZenneNor.CyleVel.UI.View.Controls;
using ZenneNor.CyleVel.UI.View.Helper;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    public partial class SharingSettingsWindow
    {
        public InviteListEntry ShareLink { get; set; }

        public bool SettingHasChanged { get; set; }

        public SharingSettingsWindow(InviteListEntry shareLink, string title)
        {
            InitializeComponent();

            DataContext = new SharingSettingsViewModel(shareLink, title);
            ((SharingSettingsViewModel)DataContext).RequestClosing += SharingSettingsViewModel_RequestClosing;
        }

        private void SharingSettingsViewModel_RequestClosing(object sender, EventArgs e)
        {
            // Closing with any other event args leaves ShareLink at its initial null and
            // SettingHasChanged false, so callers see no change.
            var shareLinkEventArgs = e as ShareLinkEventArgs;
            if (shareLinkEventArgs != null)
            {
                ShareLink = shareLinkEventArgs.ShareLink;
                SettingHasChanged = shareLinkEventArgs.SettingHasChanged;
            }

            Close();
        }
    }
}
