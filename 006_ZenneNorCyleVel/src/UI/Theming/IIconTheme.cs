/*
 * Gives the UI every image it shows as an ImageSource, so views bind to one theme object instead
 * of picking files. It covers logos, wizard pictures, tray and balloon state icons, preferences
 * tab icons, and loading animations.
 */
using System.Globalization;
using System.Windows.Media;

namespace ZenneNor.CyleVel.UI.Theming
{
    public interface IIconTheme
    {
        ImageSource CyleVelLogo { get; }
        ImageSource CyleVelLogoDeactivated { get; }
        ImageSource WizardAccountSetup { get; }
        ImageSource WizardNoAppsuite { get; }
        ImageSource WizardNoDrive { get; }
        ImageSource WizardServerDenyListed { get; }
        ImageSource TrayIconSynchronized { get; }
        /// <summary>
        /// Each tray state has a plain icon and a Badge variant, so switching state means choosing
        /// from matching pairs.
        /// </summary>
        ImageSource TrayIconSynchronizedBadge { get; }
        ImageSource TrayIconSynchronizing { get; }
        ImageSource TrayIconSynchronizingBadge { get; }
        ImageSource TrayIconPause { get; }
        ImageSource TrayIconPauseBadge { get; }
        ImageSource TrayIconError { get; }
        ImageSource TrayIconErrorBadge { get; }
        ImageSource BalloonIconClose { get; }
        ImageSource BalloonIconPreferences { get; }
        ImageSource BalloonIconSynchronized { get; }
        ImageSource BalloonIconSynchronizing { get; }
        ImageSource BalloonIconPaused { get; }
        ImageSource BalloonIconError { get; }
        ImageSource PreferencesSyncTabAbout { get; }
        /// <summary>
        /// Each preferences tab icon has a partner ending in Select, so a tab can show a different
        /// image when selected.
        /// </summary>
        ImageSource PreferencesSyncTabAboutSelect { get; }
        ImageSource PreferencesSyncTabGeneral { get; }
        ImageSource PreferencesSyncTabGeneralSelect { get; }
        ImageSource PreferencesSyncTabKonto { get; }
        ImageSource PreferencesSyncTabKontoSelect { get; }
        ImageSource PreferencesSyncTabMessage { get; }
        ImageSource PreferencesSyncTabMessageSelect { get; }
        ImageSource PreferencesSyncTabAdvanced { get; }
        ImageSource PreferencesSyncTabAdvancedSelect { get; }
        ImageSource SharingMoreMenu { get; }
        ImageSource LoadingAnimated16X16 { get; }
        ImageSource LoadingAnimated100X100 { get; }

        /// <summary>
        /// Returns a flag image for the given culture; what comes back for a culture without a flag
        /// is left to the implementation.
        /// </summary>
        ImageSource GetFlag(CultureInfo Info);
        /// <summary>
        /// Unlike the other members, the app image is given as a string rather than an ImageSource.
        /// </summary>
        string AppImageString { get; }
        ImageSource PreferencesActivityLogFolderIcon { get; }
        ImageSource PreferencesActivityLogFileIcon { get; }
        ImageSource PreferencesSyncAdd { get; }
        ImageSource PreferencesSyncDialogFolderCyleVel { get; }
        ImageSource PreferencesSyncDialogFolderLocal { get; }
        ImageSource PreferencesSyncDialogStatusOn { get; }
        ImageSource PreferencesSyncDialogStatusOff { get; }
        ImageSource PreferencesSyncDialogueStartAnimated { get; }
        ImageSource PreferencesSyncDialogueStopAnimated { get; }
        ImageSource PreferencesSyncTabProxy { get; }
        ImageSource PreferencesSyncTabProxySelect { get; }
        ImageSource PreferencesSyncTabSyncOption { get; }
        ImageSource PreferencesSyncTabSyncOptionSelect { get; }
        ImageSource WizardIconFolder { get; }
        ImageSource WizardLogo { get; }
    }
}
