/*
 * Applies or removes localized folder names for account directories and reapplies them whenever
 * the UI language changes. The constructor subscribes through LanguageChangedEventManager, which
 * holds the listener weakly. ReceiveWeakEvent then reruns the localization for every folder the
 * definition set lists. LocalizeDirectory asks the definition set whether a folder should be
 * localized, then either hands it to the strategy or deletes its desktop.ini. Both bulk methods
 * then notify the shell about the touched folders, including the account roots.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Util;
using ZenneNor.CyleVel.Core.IPC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ZenneNor.CyleVel.i18n
{
    public class DirectoryLocalizer : IDirectoryLocalizer, IWeakEventListener
    {
        private readonly IDirectoryLocalizingStrategy directoryLocalizingStrategy;
        private readonly IDirectoryLocalizingDefinitionSet localizingDefinitionSet;

        /// <summary>
        /// The translation manager serves only as the event source for the subscription; the
        /// translations themselves are fetched by the strategy.
        /// </summary>
        public DirectoryLocalizer(ITranslationManager translationManager, IDirectoryLocalizingDefinitionSet localizingDefinitionSet, IDirectoryLocalizingStrategy directoryLocalizingStrategy)
        {
            this.localizingDefinitionSet = localizingDefinitionSet;
            this.directoryLocalizingStrategy = directoryLocalizingStrategy;

            LanguageChangedEventManager.AddListener(translationManager, this);
        }

        private void UpdateDirectoryLocalization()
        {
            var shellNotification = new ShellNotification();

            var dirs = localizingDefinitionSet.GetAllLocalizedDirectories().ToList();

            foreach (var dir in dirs)
            {
                LocalizeDirectory(dir.EndsWith("\\") ? dir : dir + "\\");
            }

            // Account roots are added only for the shell notification; they are not localized
            // themselves.
            dirs.AddRange(DirectoryManager.Instance.Accounts.Select(x => x.MainFolderPath).ToList());

            shellNotification.UpdateShellDirectories(dirs);
        }

        public bool LocalizeDirectory(string localPath)
        {
            if (localizingDefinitionSet.IsDirectoryLocalized(localPath))
            {
                return directoryLocalizingStrategy.LocalizeDirectory(localPath);
            }
            else
            {
                // A folder that should not be localized loses any desktop.ini it has, whoever
                // wrote it. Delete failures are logged, and the method still returns false.
                string desktopIniPath = Alphaleonis.Win32.Filesystem.Path.Combine(localPath, "desktop.ini");

                if (Alphaleonis.Win32.Filesystem.File.Exists(desktopIniPath))
                {
                    try
                    {
                        DirectoryManager.Instance.UnlockDesktopIni(desktopIniPath);
                        Alphaleonis.Win32.Filesystem.File.Delete(desktopIniPath);
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Error deleting desktop.ini: " + e.Message);
                        Logger.Verbose(e.StackTrace);
                    }
                }

                return false;
            }
        }

        public bool LocalizeAccounts(int depth, params Account[] accounts)
        {
            try
            {
                var dirs = new List<string>();

                foreach (var account in accounts)
                {
                    dirs.Add(account.MainFolderPath);
                    // depth sets how many levels below the root are scanned; the root itself is
                    // notified but not localized.
                    var accountFolders = account.MainFolderPath.GetDirectories(depth);
                    dirs.AddRange(accountFolders);
                    foreach (var directory in accountFolders)
                    {
                        LocalizeDirectory(directory.EndsWith("\\") ? directory : directory + "\\");
                    }
                }

                // Any exception stops work on the remaining accounts and skips the notification.
                // An empty accounts array sends an empty notification and returns true.
                new ShellNotification().UpdateShellDirectories(dirs.ToArray());
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Error localizing account: " + e.Message);
                Logger.Verbose(e.StackTrace);
                return false;
            }
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(LanguageChangedEventManager))
            {
                UpdateDirectoryLocalization();
                // Returning true tells the weak event manager that the event was handled; any
                // other manager type returns false.
                return true;
            }
            return false;
        }
    }
}
