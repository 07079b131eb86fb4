/*
 * Creates and removes an Explorer shortcut for a synchronized folder. When
 * Globals.NavigationPaneEntryPossible is set, adding registers a navigation pane entry and stores
 * its GUID on the account. Otherwise the WSH COM shortcut object writes a .lnk file into the
 * folder that SHGetKnownFolderPath resolves for the links ID. Removal handles only the .lnk case:
 * it resolves the same folder and deletes the file by name.
 */
namespace ZenneNor.CyleVel.Configuration.Favorites
{
    using System;
    using System.Runtime.InteropServices;
    using Core.FileSystem;
    using IoC;

    internal class ComFavorites : IFavorites
    {
        [DllImport("shell32.dll")]
        static extern int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)]Guid rfid,
            uint dwFlags,
            IntPtr hToken,
            out IntPtr pszPath);
        /// <summary>
        /// Known-folder ID that both methods pass to SHGetKnownFolderPath; shortcuts are created in
        /// and deleted from the folder it resolves to.
        /// </summary>
        private static readonly Guid links = new Guid("bfb9d5e0-c6a9-404c-b2b2-ae6db6af4968");

        public void AddToWindowsExplorerFavorites(string name, string fullPath, Account account)
        {
            // The handler must be a CredentialAuthenticationHandler; for any other type the
            // as-cast yields null and reading Username throws.
            string username = (account.AuthenticationHandler as Core.Authentication.CredentialAuthenticationHandler).Username;
            // This label is shown to the user and also names the shortcut file; for example, name
            // "Docs", username "u1" and a server host "srv" give "Docs (u1, srv)".
            string representativeName = string.Format("{0} ({1}, {2})", name, username, new Uri(account.RemoteServer).Host);

            if (Globals.NavigationPaneEntryPossible)
            {
                account.NavPaneGuid = NavigationPaneEntry.GenerateNavigationPaneEntry(
                    representativeName,
                    fullPath,
                    (IocContainer.Get<UI.Theming.IIconTheme>().CyleVelLogo as System.Windows.Media.Imaging.BitmapFrame).Decoder.ToString().Replace("file:///", ""));
                // A null GUID is logged and replaced with an empty string, so the account never
                // keeps a null NavPaneGuid.
                if (account.NavPaneGuid is null)
                {
                    Logger.Error("Error setting navigation pane GUID in foldermapping, GUID is null");
                    account.NavPaneGuid = string.Empty;
                }
            }
            else
            {
                var pathPtr = IntPtr.Zero;
                string folder = null;
                // A return of 0 (S_OK) means pathPtr holds a COM-allocated string, which is copied
                // into a managed string and then released with FreeCoTaskMem.
                if (SHGetKnownFolderPath(links, 0, IntPtr.Zero, out pathPtr) == 0)
                {
                    folder = Marshal.PtrToStringUni(pathPtr);
                    Marshal.FreeCoTaskMem(pathPtr);
                }
                if (!string.IsNullOrEmpty(folder))
                {
                    var shell = new IWshRuntimeLibrary.WshShell();
                    var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(
                        folder + "\\" + representativeName + ".lnk");
                    shortcut.TargetPath = fullPath;
                    shortcut.WorkingDirectory = fullPath;
                    shortcut.Description = representativeName;
                    shortcut.Save();
                }
                else
                {
                    throw new System.IO.DirectoryNotFoundException("Could not red the path to the user's favorite link folder.");
                }
            }
        }

        public void RemoveFromWindowsExplorerFavorites(string name)
        {
            try
            {
                var pathPtr = IntPtr.Zero;
                string folder = null;
                Logger.Verbose("Trying to delete favorite link for {0}", name);

                if (SHGetKnownFolderPath(links, 0, IntPtr.Zero, out pathPtr) == 0)
                {
                    folder = Marshal.PtrToStringUni(pathPtr);
                    Marshal.FreeCoTaskMem(pathPtr);
                }
                if (!String.IsNullOrEmpty(folder))
                {
                    Logger.Verbose("Favorite folder is: {0}", folder);
                    // The file is looked up as name plus ".lnk", so to remove a link made by
                    // AddToWindowsExplorerFavorites the caller must pass the full representative
                    // name, not the bare name.
                    string linkPath = Alphaleonis.Win32.Filesystem.Path.Combine(folder, string.Format("{0}{1}", name, ".lnk"));
                    if (Alphaleonis.Win32.Filesystem.File.Exists(linkPath))
                    {
                        Alphaleonis.Win32.Filesystem.File.Delete(linkPath);
                        Logger.Verbose("Successfully delete: {0}", linkPath);
                    }
                }
                else
                {
                    Logger.Error("Favorite folder is null.");
                }
            }
            catch (Exception)
            {
                // Any failure is logged and swallowed, so removal never throws; a missing link
                // file is silently ignored.
                Logger.Error("Error deleting favorite link for: {0}", name);
            }
        }
    }
}
