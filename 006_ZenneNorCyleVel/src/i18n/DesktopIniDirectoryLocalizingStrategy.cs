/*
 * Gives a folder a translated display name by writing LocalizedResourceName into its desktop.ini
 * and setting the attributes the shell needs to honor it. LocalizeDirectory turns the folder name
 * into a resource key, translates it and passes the result to LocalizeDirectoryInternal. That
 * method unlocks the ini through the directory manager, writes it, locks it again and asks the
 * shell to refresh the folder and its parent.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.IPC;
using System;
using System.Collections.Generic;
using System.Text;
using Alphaleonis.Win32.Filesystem;
using SysIO = System.IO;

namespace ZenneNor.CyleVel.i18n
{
    internal class DesktopIniDirectoryLocalizingStrategy : IDirectoryLocalizingStrategy
    {
        private bool LocalizeDirectoryInternal(string path, string name)
        {
            // Adds a trailing separator because the ini path below is built by plain string
            // concatenation.
            if (!path.EndsWith(Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar.ToString()))
            {
                path += Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar;
            }

            if (Directory.Exists(path))
            {
                var desktopIniFilePath = path + "desktop.ini";
                DirectoryManager.Instance.UnlockDesktopIni(desktopIniFilePath);

                var ini = new IniFileAccess(desktopIniFilePath);

                ini.WriteValue(".ShellClassInfo", "LocalizedResourceName", name);

                // Clears the hidden and system attributes before rereading the file. The whole
                // file is then rewritten as UTF-16 little-endian with a byte order mark and marked
                // hidden and system again.
                Alphaleonis.Win32.Filesystem.File.SetAttributes(desktopIniFilePath, SysIO.FileAttributes.Normal);
                var content = Alphaleonis.Win32.Filesystem.File.ReadAllText(desktopIniFilePath);
                Alphaleonis.Win32.Filesystem.File.WriteAllText(desktopIniFilePath, content, new UnicodeEncoding(false, true));
                Alphaleonis.Win32.Filesystem.File.SetAttributes(desktopIniFilePath, SysIO.FileAttributes.Hidden | SysIO.FileAttributes.System);

                var di = new DirectoryInfo(path);
                // Explorer applies desktop.ini only to folders that have the System or ReadOnly
                // attribute, so the System flag is added here.
                di.Attributes = di.Attributes | SysIO.FileAttributes.System | SysIO.FileAttributes.Directory;

                var changedDirs = new List<string> { di.FullName };
                if (di.Parent != null)
                {
                    changedDirs.Add(di.Parent.FullName);
                }

                DirectoryManager.Instance.LockDesktopIni(desktopIniFilePath);
                new ShellNotification().UpdateShellDirectories(changedDirs.ToArray());
                return true;
            }
            else
            {
                // A missing folder throws instead of returning false. LocalizeDirectory catches
                // this exception, but RemoveDirectoryLocalization does not.
                throw new SysIO.DirectoryNotFoundException(string.Format("Cannot write desktop.ini file: The directory {0} is unknown", path));
            }
        }

        public bool LocalizeDirectory(string path)
        {
            try
            {
                string name = new DirectoryInfo(path).Name;
                // Four display names map to key suffixes; for example, My files gives
                // SpecialDirectory_Caption_My_Files. Any other name is used unchanged, so
                // Documents gives SpecialDirectory_Caption_Documents.
                switch (name)
                {
                    case "My files": name = "My_Files"; break;
                    case "Public files": name = "Public"; break;
                    case "Shared files": name = "Shared"; break;
                    case "Other files": name = "Other"; break;
                }
                bool success;
                var translation = (string)IoC.IocContainer.Get<ITranslationManager>().Translate(string.Format("SpecialDirectory_Caption_{0}", name), out success);
                // If translation fails, the folder is left untouched and false is returned.
                return success ? LocalizeDirectoryInternal(path, translation) : false;
            }
            catch (Exception exc)
            {
                Logger.Error(string.Format("Cannot translate the directory name for {0}: {1}", path, exc.Message));
                Logger.Verbose(exc.StackTrace);

                return false;
            }
        }

        public void RemoveDirectoryLocalization(string path)
        {
            // Sends a null name through the same write path, so a missing folder raises
            // DirectoryNotFoundException to the caller.
            LocalizeDirectoryInternal(path, null);
        }
    }
}
