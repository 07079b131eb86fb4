/*
 * Event data carrying a share link list entry and a flag for whether a setting changed, both fixed
 * at construction.
 */
using System;
using ZenneNor.CyleVel.UI.View.Helper;

namespace ZenneNor.CyleVel.Core.Util.EventArgs
{
    public class ShareLinkEventArgs : System.EventArgs
    {
        public ShareLinkEventArgs(InviteListEntry shareLink, bool settingHasChanged)
        {
            ShareLink = shareLink;
            SettingHasChanged = settingHasChanged;
        }

        public InviteListEntry ShareLink { get; }

        public bool SettingHasChanged { get; }
    }
}
