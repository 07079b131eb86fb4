/*
 * Supplies the client's images by reading PNG files from the configured theme directory, one file
 * per image name. Each named property and GetFlag pass a name to Load. Load builds the path
 * through GetImagePath, decodes the file once, freezes it and keeps it in a locked dictionary
 * keyed by that name, so later reads return the same object. A missing file is logged and cached
 * as null, so callers get null rather than an exception. AppImageString returns the logo's path
 * without reading the file.
 */
namespace ZenneNor.CyleVel.UI.Theming
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using ZenneNor.CyleVel.Configuration;

    /// <summary>
    /// Icon theme that loads every image from a PNG file named after it (e.g. CyleVelLogo.png) in the theme
    /// directory of the configuration (<see cref="IConfiguration.CurrentThemePath"/>); flags are read from
    /// Flags\&lt;two letter language&gt;.png there. The images shipped with the client are blank placeholders.
    /// </summary>
    public class FileSystemIconTheme : IIconTheme
    {
        /// <summary>
        /// Read on every GetImagePath call, so a changed CurrentThemePath affects only names not
        /// yet cached; the cache key holds the name alone, never the directory.
        /// </summary>
        private readonly IConfiguration configuration;

        /// <summary>
        /// The loaded images (held as object, so that the type loads without WPF, e.g. when the IoC contracts are registered under Mono).
        /// </summary>
        private readonly Dictionary<string, object> images = new Dictionary<string, object>();

        /// <summary>
        /// Creates the theme for the configured theme directory.
        /// </summary>
        public FileSystemIconTheme(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Appends .png to the name and joins it under the theme directory, so names may carry
        /// subfolders: the name Flags\de gives &lt;theme directory&gt;\Flags\de.png.
        /// </summary>
        private string GetImagePath(string relativeName)
        {
            return Path.Combine(configuration.CurrentThemePath, relativeName + ".png");
        }

        /// <summary>
        /// Loads (once) the image with the given name; null if the theme has no such file.
        /// </summary>
        private ImageSource Load(string relativeName)
        {
            // The dictionary is also the lock object, so concurrent first reads of one name decode
            // the file only once; the whole decode runs inside the lock, so readers of other names
            // wait for it too.
            lock (images)
            {
                object image;
                // A stored null counts as found, because TryGetValue returns true, so a missing
                // file is logged only on its first read and is not looked for again, even if it
                // appears later.
                if (!images.TryGetValue(relativeName, out image))
                {
                    var file = GetImagePath(relativeName);
                    if (File.Exists(file))
                    {
                        // OnLoad decodes the whole image now and lets go of the file, instead of
                        // reading it when the image is first drawn; a damaged file throws here,
                        // before anything is cached, so the next read tries again.
                        var frame = BitmapFrame.Create(new Uri(file, UriKind.Absolute), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        if (frame.CanFreeze)
                        {
                            // A frozen image can be read on threads other than the one that made
                            // it, which the shared cache needs.
                            frame.Freeze();
                        }
                        image = frame;
                    }
                    else
                    {
                        // The full path is logged, which shows which theme directory was searched.
                        Logger.Error("Image {0} not found in the theme", file);
                    }
                    // Runs for both outcomes; for a missing file, image is still null here.
                    images[relativeName] = image;
                }
                // Casting a null object gives a null ImageSource, which is how a missing image
                // reaches the caller.
                return (ImageSource)image;
            }
        }

        /// <summary>
        /// Each property below loads the file named by its string argument; renaming the string
        /// without renaming the file makes the property return null and log an error.
        /// </summary>
        public ImageSource CyleVelLogo
        {
            get { return Load("CyleVelLogo"); }
        }

        public ImageSource CyleVelLogoDeactivated
        {
            get { return Load("CyleVelLogoDeactivated"); }
        }

        public ImageSource WizardAccountSetup
        {
            get { return Load("WizardAccountSetup"); }
        }

        public ImageSource WizardNoAppsuite
        {
            get { return Load("WizardNoAppsuite"); }
        }

        public ImageSource WizardNoDrive
        {
            get { return Load("WizardNoDrive"); }
        }

        public ImageSource WizardServerDenyListed
        {
            get { return Load("WizardServerDenyListed"); }
        }

        public ImageSource TrayIconSynchronized
        {
            get { return Load("TrayIconSynchronized"); }
        }

        public ImageSource TrayIconSynchronizedBadge
        {
            get { return Load("TrayIconSynchronizedBadge"); }
        }

        public ImageSource TrayIconSynchronizing
        {
            get { return Load("TrayIconSynchronizing"); }
        }

        public ImageSource TrayIconSynchronizingBadge
        {
            get { return Load("TrayIconSynchronizingBadge"); }
        }

        public ImageSource TrayIconPause
        {
            get { return Load("TrayIconPause"); }
        }

        public ImageSource TrayIconPauseBadge
        {
            get { return Load("TrayIconPauseBadge"); }
        }

        public ImageSource TrayIconError
        {
            get { return Load("TrayIconError"); }
        }

        public ImageSource TrayIconErrorBadge
        {
            get { return Load("TrayIconErrorBadge"); }
        }

        public ImageSource BalloonIconClose
        {
            get { return Load("BalloonIconClose"); }
        }

        public ImageSource BalloonIconPreferences
        {
            get { return Load("BalloonIconPreferences"); }
        }

        public ImageSource BalloonIconSynchronized
        {
            get { return Load("BalloonIconSynchronized"); }
        }

        public ImageSource BalloonIconSynchronizing
        {
            get { return Load("BalloonIconSynchronizing"); }
        }

        public ImageSource BalloonIconPaused
        {
            get { return Load("BalloonIconPaused"); }
        }

        public ImageSource BalloonIconError
        {
            get { return Load("BalloonIconError"); }
        }

        public ImageSource PreferencesSyncTabAbout
        {
            get { return Load("PreferencesSyncTabAbout"); }
        }

        public ImageSource PreferencesSyncTabAboutSelect
        {
            get { return Load("PreferencesSyncTabAboutSelect"); }
        }

        public ImageSource PreferencesSyncTabGeneral
        {
            get { return Load("PreferencesSyncTabGeneral"); }
        }

        public ImageSource PreferencesSyncTabGeneralSelect
        {
            get { return Load("PreferencesSyncTabGeneralSelect"); }
        }

        public ImageSource PreferencesSyncTabKonto
        {
            get { return Load("PreferencesSyncTabKonto"); }
        }

        public ImageSource PreferencesSyncTabKontoSelect
        {
            get { return Load("PreferencesSyncTabKontoSelect"); }
        }

        public ImageSource PreferencesSyncTabMessage
        {
            get { return Load("PreferencesSyncTabMessage"); }
        }

        public ImageSource PreferencesSyncTabMessageSelect
        {
            get { return Load("PreferencesSyncTabMessageSelect"); }
        }

        public ImageSource PreferencesSyncTabAdvanced
        {
            get { return Load("PreferencesSyncTabAdvanced"); }
        }

        public ImageSource PreferencesSyncTabAdvancedSelect
        {
            get { return Load("PreferencesSyncTabAdvancedSelect"); }
        }

        public ImageSource SharingMoreMenu
        {
            get { return Load("SharingMoreMenu"); }
        }

        public ImageSource LoadingAnimated16X16
        {
            get { return Load("LoadingAnimated16X16"); }
        }

        public ImageSource LoadingAnimated100X100
        {
            get { return Load("LoadingAnimated100X100"); }
        }

        public ImageSource PreferencesActivityLogFolderIcon
        {
            get { return Load("PreferencesActivityLogFolderIcon"); }
        }

        public ImageSource PreferencesActivityLogFileIcon
        {
            get { return Load("PreferencesActivityLogFileIcon"); }
        }

        public ImageSource PreferencesSyncAdd
        {
            get { return Load("PreferencesSyncAdd"); }
        }

        public ImageSource PreferencesSyncDialogFolderCyleVel
        {
            get { return Load("PreferencesSyncDialogFolderCyleVel"); }
        }

        public ImageSource PreferencesSyncDialogFolderLocal
        {
            get { return Load("PreferencesSyncDialogFolderLocal"); }
        }

        public ImageSource PreferencesSyncDialogStatusOn
        {
            get { return Load("PreferencesSyncDialogStatusOn"); }
        }

        public ImageSource PreferencesSyncDialogStatusOff
        {
            get { return Load("PreferencesSyncDialogStatusOff"); }
        }

        public ImageSource PreferencesSyncDialogueStartAnimated
        {
            get { return Load("PreferencesSyncDialogueStartAnimated"); }
        }

        public ImageSource PreferencesSyncDialogueStopAnimated
        {
            get { return Load("PreferencesSyncDialogueStopAnimated"); }
        }

        public ImageSource PreferencesSyncTabProxy
        {
            get { return Load("PreferencesSyncTabProxy"); }
        }

        public ImageSource PreferencesSyncTabProxySelect
        {
            get { return Load("PreferencesSyncTabProxySelect"); }
        }

        public ImageSource PreferencesSyncTabSyncOption
        {
            get { return Load("PreferencesSyncTabSyncOption"); }
        }

        public ImageSource PreferencesSyncTabSyncOptionSelect
        {
            get { return Load("PreferencesSyncTabSyncOptionSelect"); }
        }

        public ImageSource WizardIconFolder
        {
            get { return Load("WizardIconFolder"); }
        }

        /// <summary>
        /// Reads its own file, not CyleVelLogo, so a theme can give the wizard a different logo.
        /// </summary>
        public ImageSource WizardLogo
        {
            get { return Load("WizardLogo"); }
        }

        /// <summary>
        /// Returns the flag of the language, or null if the theme has no flag for it.
        /// </summary>
        public ImageSource GetFlag(CultureInfo Info)
        {
            // File.Exists is checked first so that a language without a flag returns null without
            // Load logging an error; for a culture such as de-DE the name is Flags\de. Once
            // loaded, the flag is served from the cache under that name.
            return File.Exists(GetImagePath(Path.Combine("Flags", Info.TwoLetterISOLanguageName)))
                ? Load(Path.Combine("Flags", Info.TwoLetterISOLanguageName))
                : null;
        }

        /// <summary>
        /// Gets the path of the application image (the logo).
        /// </summary>
        public string AppImageString
        {
            // Only builds the path: the file is neither checked nor loaded, so the string may name
            // a file that is missing.
            get { return GetImagePath("CyleVelLogo"); }
        }
    }
}
