/*
 * Shows a folder as an entry in the Explorer navigation pane by writing keys under
 * HKEY_CURRENT_USER, and keeps the entries' names and icons in step with the configured accounts.
 * Each method uses the 64-bit registry view on a 64-bit OS and the 32-bit view otherwise, so later
 * reads and deletes hit the keys that were written. An entry is a braced GUID string that ties
 * together a subkey under ClassesKey, a subkey under NameSpaceKey and a value under StartPanelKey.
 * The rename, icon and delete methods must get that same GUID. Creating an entry ends by renaming
 * all entries from the account list.
 */
namespace ZenneNor.CyleVel.Configuration.Favorites
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Resources;
    using System.Windows.Media.Imaging;
    using Microsoft.Win32;
    using ZenneNor.CyleVel.Core.FileSystem;
    using ZenneNor.CyleVel.IoC;
    using ZenneNor.CyleVel.UI.Theming;

    public static class NavigationPaneEntry
    {
        /// <summary>
        /// Used for all GUIDs AND a registered COM-Component
        /// </summary>
        private const string ClassesKey = @"Software\Classes\CLSID\";

        /// <summary>
        /// Can NOT be used for an own COM-Component!!! (It has to be in HKCU and HKLM...)
        /// </summary>
        private const string NameSpaceKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace\";
        /// <summary>
        /// Holds one DWORD value per entry, named by the entry's GUID, so deleting an entry removes
        /// a value here rather than a subkey.
        /// </summary>
        private const string StartPanelKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\HideDesktopIcons\NewStartPanel\";

        /// <summary>
        /// Makes a fresh GUID in "B" format (hex digits with hyphens, in braces). The returned
        /// string is the only handle to the new entry; it is null if registration failed.
        /// </summary>
        public static string GenerateNavigationPaneEntry(string Name, string Path, string Icon)
        {
            string guid = Guid.NewGuid().ToString("B");
            Logger.Verbose("Created GUID: {0}", guid);
            return NavigationPaneEntry.GenerateNavigationPaneEntryWithGuid(Name, Path, Icon, guid);
        }

        /// <summary>
        /// Writes every registry part of one entry under the given GUID and returns that GUID, or
        /// null when any step throws. Nothing is rolled back, so keys written before a failure stay
        /// in place.
        /// </summary>
        public static string GenerateNavigationPaneEntryWithGuid(string Name, string Path, string Icon, string GUID)
		{
			try
			{
				Logger.Info("Try to create navigation pane entry for product \"{0}\" with path \"{1}\" and icon \"{2}\"", Name, Path, Icon);

				string myGUID = GUID;

				Logger.Verbose("Used GUID: {0}", myGUID);

				string pathToReg = null;
				RegistryKey regKey = null;

				#region ClassesKey

				// The entry's class subkey under ClassesKey; the DefaultIcon, InProcServer32,
				// Instance and ShellFolder subkeys are created below it.
				pathToReg = string.Format("{0}{1}", ClassesKey, myGUID);

				RegistryView rv = RegistryView.Registry32;
				// Passed to reg.exe further down so that its write lands in the same registry view
				// as the keys created through rv.
				string viewStr = "/reg:32";
				if (Environment.Is64BitOperatingSystem)
				{
					Logger.Verbose("Detected 64bit OS...");
					rv = RegistryView.Registry64;
					viewStr = "/reg:64";
				}

				Logger.Verbose("Used view: {0}", rv);
				Logger.Verbose("Used view string: {0}", viewStr);

				Logger.Verbose("Trying to create registry key: {0}", pathToReg);
				// CreateSubKey opens the key if it already exists, so a second call with the same
				// GUID overwrites values instead of failing.
				regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).CreateSubKey(pathToReg);

				if (regKey != null)
				{
					Logger.Verbose("Success...");
					regKey.SetValue("", Name, RegistryValueKind.String);

					regKey.SetValue("SortOrderIndex", 0x42, RegistryValueKind.DWord);

					regKey.SetValue("System.IsPinnedToNameSpaceTree", 1, RegistryValueKind.DWord);
				}

				Logger.Verbose("Trying to create registry key: {0}", pathToReg + "\\" + "DefaultIcon");
				regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).CreateSubKey(pathToReg + "\\" + "DefaultIcon");

				if (regKey != null)
				{
					Logger.Verbose("Success...");
					regKey.SetValue("", Icon, RegistryValueKind.ExpandString);
				}

				Logger.Verbose("Trying to create registry key: {0}", pathToReg + "\\" + "InProcServer32");
				regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).CreateSubKey(pathToReg + "\\" + "InProcServer32");

				if (regKey != null)
				{
					Logger.Verbose("Success...");
					regKey.SetValue("", @"%systemroot%\system32\shell32.dll", RegistryValueKind.ExpandString);
				}

				Logger.Verbose("Trying to create registry key: {0}", pathToReg + "\\" + "Instance");
				regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).CreateSubKey(pathToReg + "\\" + "Instance");

				if (regKey != null)
				{
					Logger.Verbose("Success...");
					regKey.SetValue("CLSID", "{0E5AAE11-A475-4c5b-AB00-C66DE400274E}", RegistryValueKind.String);
				}

				Logger.Verbose("Trying to create registry key: {0}", pathToReg + "\\" + @"Instance\InitPropertyBag");
				regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).CreateSubKey(pathToReg + "\\" + @"Instance\InitPropertyBag");

				if (regKey != null)
				{
					Logger.Verbose("Success...");
					regKey.SetValue("Attributes", 17, RegistryValueKind.DWord);

					regKey.SetValue("TargetFolderPath", Path, RegistryValueKind.ExpandString);
				}

				Logger.Verbose("Trying to create registry key: {0}", pathToReg + "\\" + @"ShellFolder");
				regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).CreateSubKey(pathToReg + "\\" + @"ShellFolder");

				if (regKey != null)
				{
					Logger.Verbose("Success...");
					regKey.SetValue("FolderValueFlags", 0x28, RegistryValueKind.DWord);

					Guid parsedGuid;
					// The Attributes value is written by an external reg.exe call, and only when
					// the GUID string parses. With an unparsable GUID this step is skipped, but
					// the other keys are still written under the raw string.
					if (Guid.TryParse(myGUID, out parsedGuid))
					{
						Process proc = new Process();
						proc.StartInfo.FileName = "reg.exe";
						proc.StartInfo.Arguments = string.Format(@"add HKCU\Software\Classes\CLSID\{0}\ShellFolder /v Attributes /t REG_DWORD /d 0xF080004D /f {1}", parsedGuid.ToString("B"), viewStr);
						proc.StartInfo.UseShellExecute = false;
						proc.StartInfo.RedirectStandardOutput = true;
						proc.StartInfo.CreateNoWindow = true;
						// The working directory is the install directory from the configuration
						// resolved through the IoC container.
						proc.StartInfo.WorkingDirectory = IocContainer.Get<IConfiguration>().InstallDir;
						proc.Start();
						// Standard output is read to the end before WaitForExit, so the child
						// cannot block on a full redirected pipe while this thread waits. The
						// output is only logged; the exit code is not checked.
						Logger.Verbose(proc.StandardOutput.ReadToEnd());
						proc.WaitForExit();
					}
				}

				#endregion

				#region NameSpaceKey

				// The NameSpace subkey also carries the display name in its default value;
				// RefreshNavigationPaneEntry rewrites that value.
				pathToReg = string.Format("{0}{1}", NameSpaceKey, myGUID);

				Logger.Verbose("Trying to create registry key: {0}", pathToReg);
				regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).CreateSubKey(pathToReg);

				if (regKey != null)
				{
					Logger.Verbose("Success...");
					regKey.SetValue("", Name, RegistryValueKind.String);

					regKey.SetValue("OX", 0x0000077D, RegistryValueKind.DWord);
				}

				#endregion

				#region StartPanelKey

				pathToReg = StartPanelKey;

				Logger.Verbose("Trying to create registry key: {0}", pathToReg);
				regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).CreateSubKey(pathToReg);

				if (regKey != null)
				{
					Logger.Verbose("Success...");
					regKey.SetValue(myGUID, 1, RegistryValueKind.DWord);
				}

				#endregion

				// Renames every account's entry now that a new one exists. Its own errors are
				// caught inside it, so they do not make this method return null.
				AdjustNavigationPaneEntries();

				return myGUID;
			}
			catch (Exception e)
			{
				Logger.Error(e.Message);
				Logger.Verbose(e.StackTrace);
				return null;
			}
		}

		/// <summary>
		/// Removes the three parts of an entry in this order: the class subkey tree, the NameSpace
		/// subkey and the StartPanel value. It returns false for a null or empty GUID or when any
		/// step throws. A throw skips the remaining steps, for example when OpenSubKey returns null
		/// or the delete call finds no key or value, so later parts are left in place.
		/// </summary>
		public static bool DeleteNavigationPaneEntry(string GUID)
		{
			try
			{
				Logger.Verbose("Trying to delete navigation pane entry for GUID: {0}", GUID);

				if (!string.IsNullOrEmpty(GUID))
				{
					RegistryView rv = RegistryView.Registry32;
					if (Environment.Is64BitOperatingSystem)
					{
						Logger.Verbose("Detected 64bit OS...");
						rv = RegistryView.Registry64;
					}

					#region Classes

					RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).OpenSubKey(ClassesKey, true).DeleteSubKeyTree(GUID);

					#endregion

					#region NameSpace

					RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).OpenSubKey(NameSpaceKey, true).DeleteSubKey(GUID);

					#endregion

					#region NewStartPanel

					RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).OpenSubKey(StartPanelKey, true).DeleteValue(GUID);

					#endregion

					return true;
				}
				else
				{
					Logger.Verbose("GUID is null or empty. Not able to delete navigation pane entry.");
					return false;
				}
			}
			catch (Exception e)
			{
				Logger.Error(e.Message);
				Logger.Verbose(e.StackTrace);
				return false;
			}
		}

		/// <summary>
		/// Sets only the default value of the existing class subkey. Because OpenSubKey is used
		/// instead of CreateSubKey, an unknown GUID changes nothing. Errors are logged and not
		/// thrown. Callers in this class follow it with RefreshNavigationPaneEntry.
		/// </summary>
		public static void UpdateNavigationPaneEntryName(string guid, string newName)
		{
			try
			{
				Logger.Verbose("Trying to update name for navigation pane entry of \"{0}\"", guid);

				string pathToReg = null;
				RegistryKey regKey = null;

				#region Classes

				pathToReg = string.Format("{0}{1}", ClassesKey, guid);

				RegistryView rv = RegistryView.Registry32;
				if (Environment.Is64BitOperatingSystem)
				{
					Logger.Verbose("Detected 64bit OS...");
					rv = RegistryView.Registry64;
				}

				regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).OpenSubKey(pathToReg, true);
				if (regKey != null)
				{
					regKey.SetValue("", newName, RegistryValueKind.String);
				}

				#endregion
			}
			catch (Exception e)
			{
				Logger.Error("Error updating name: {0}", e.Message);
				Logger.Verbose(e.StackTrace);
			}
		}

        public static void SetNavigationPaneEntryActive(params string[] guids)
        {
            foreach (var guid in guids)
            {
                NavigationPaneEntry.ChangeNavigationPaneEntryIcon(guid, (((IocContainer.Get<IIconTheme>().CyleVelLogo as BitmapFrame).Decoder).ToString()).Replace("file:///", ""));
            }
        }

        /// <summary>
        /// Same as SetNavigationPaneEntryActive, but uses the deactivated logo.
        /// </summary>
        public static void SetNavigationPaneEntryInactive(params string[] guids)
        {
            foreach (var guid in guids)
            {
                NavigationPaneEntry.ChangeNavigationPaneEntryIcon(guid, (((IocContainer.Get<IIconTheme>().CyleVelLogoDeactivated as BitmapFrame).Decoder).ToString()).Replace("file:///", ""));
            }
        }

        /// <summary>
        /// Unlike the other public methods it has no try/catch, so registry errors reach the
        /// caller. CreateSubKey creates DefaultIcon if it is missing, and the entry is refreshed
        /// after the write.
        /// </summary>
        public static void ChangeNavigationPaneEntryIcon(string guid, string icon)
        {
            RegistryView rv = RegistryView.Registry32;
            if (Environment.Is64BitOperatingSystem)
            {
                rv = RegistryView.Registry64;
            }
            string pathToReg = string.Format("{0}{1}", ClassesKey, guid);
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).CreateSubKey(pathToReg + "\\" + "DefaultIcon");
            key?.SetValue("", icon, RegistryValueKind.ExpandString);
            key.Close();

            RefreshNavigationPaneEntry(guid);
        }

        /// <summary>
        /// Renames the entries of the accounts held by DirectoryManager. With no accounts nothing
        /// changes. With one account, the standard account's entry gets the plain application name.
        /// With more, each name gets a suffix. Any exception, such as a RemoteServer that new Uri
        /// cannot parse, is logged and ends the pass, so the accounts after it keep their old
        /// names.
        /// </summary>
        public static void AdjustNavigationPaneEntries()
        {
            try
            {
                var config = IocContainer.Get<IConfiguration>();
                var accounts = DirectoryManager.Instance.Accounts;

                if (accounts.Count == 1)
                {
                    var account = DirectoryManager.Instance.StandardAccount;
                    // An account without a NavPaneGuid has no entry, so it is skipped.
                    if (account != null && account.NavPaneGuid != null) 
                    { 
                        NavigationPaneEntry.UpdateNavigationPaneEntryName(account.NavPaneGuid, config.ApplicationNameInApp); 
                        NavigationPaneEntry.RefreshNavigationPaneEntry(account.NavPaneGuid); 
                    }
                }
                else if (accounts.Count > 1)
                {
                    // True when at least two accounts share a username. Accounts whose handler is
                    // not a CredentialAuthenticationHandler all group under a null username, so
                    // two of them count as a shared name.
                    bool moreThanOneUsernames = accounts.GroupBy(x => x.AuthenticationHandler is Core.Authentication.CredentialAuthenticationHandler ? ((Core.Authentication.CredentialAuthenticationHandler)x.AuthenticationHandler).Username : null)
                                                          .Where(a => a.Count() > 1)
                                                          .ToList().Count > 0;
                    // True when at least two accounts share the host part of RemoteServer; ports
                    // and paths are ignored.
                    bool moreThanOneServerUrls = accounts.GroupBy(x => new Uri(x.RemoteServer).Host)
                                                         .Where(x => x.Count() > 1)
                                                         .ToList()
                                                         .Count > 0;

                    foreach (var account in accounts)
                    {
                        string name = String.Empty;
                        string defaultName = config.ApplicationNameInApp;
                        string username = account.AuthenticationHandler is Core.Authentication.CredentialAuthenticationHandler ? ((Core.Authentication.CredentialAuthenticationHandler)account.AuthenticationHandler).Username : null;
                        string serverUrl = new Uri(account.RemoteServer).Host;

                        // Example for App with accounts (alice, srv1) and (alice, srv2): usernames
                        // repeat and hosts do not, so the names become "App (srv1)" and "App
                        // (srv2)". When both repeat the result is "App (alice, srv1)"; in every
                        // other case the username alone is used, as in "App (alice)".
                        if (moreThanOneUsernames && moreThanOneServerUrls)
                        {
                            name = defaultName + " (" + username + ", " + serverUrl + ")";
                        }
                        else if (moreThanOneUsernames)
                        {
                            name = defaultName + " (" + serverUrl + ")";
                        }
                        else
                        {
                            name = defaultName + " (" + username + ")";
                        }

                        NavigationPaneEntry.UpdateNavigationPaneEntryName(account.NavPaneGuid, name);
                        NavigationPaneEntry.RefreshNavigationPaneEntry(account.NavPaneGuid);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error adjusting navigation pane entries: " + e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Writes the NameSpace default value with "refresh" appended and then writes the original
        /// back, so the value changes twice but ends as it was: "App", then "Apprefresh", then
        /// "App".
        /// </summary>
        private static void RefreshNavigationPaneEntry(string guid)
        {
            RegistryView rv = RegistryView.Registry32;
            if (Environment.Is64BitOperatingSystem)
            {
                rv = RegistryView.Registry64;
            }
            string pathToReg = string.Format("{0}{1}", NameSpaceKey, guid);

            var regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, rv).CreateSubKey(pathToReg);
            if (regKey != null)
            {
                var value = regKey.GetValue("", RegistryValueKind.String);
                string refreshedValue = string.Format("{0}refresh", value);
                regKey.SetValue("", refreshedValue, RegistryValueKind.String);
                regKey.SetValue("", value, RegistryValueKind.String);

                regKey.Close();
            }
        }
    }
}
