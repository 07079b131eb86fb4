/*
 * Builds the serialized context menu for one selected path. Execute expands the path to its long
 * form and collects candidate commands from every registered factory. It then resolves the path's
 * file or directory record and root folder mapping, and reads the remote settings of that folder's
 * account. Each candidate passes filters for sharing capability, Guard availability, hidden
 * entries and IsVisible. Each surviving command becomes one entry of Name, constructor parameters,
 * Caption and IsEnabled. parameters[0] is rewritten along the way, so the later IsVisible and
 * IsEnabled calls see the rewritten path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Config;
using ZenneNor.Public.Ajax.Guard;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
	internal class GetMenuCommandsCommand : AbstractIPCCommand
	{
		#region Implementation of IIPCCommand
		/// <summary>
		/// Used only for IsMenuEntryHidden; Execute reads its other flags from a freshly resolved
		/// configurationLocal.
		/// </summary>
		private readonly IConfiguration configuration;

		public GetMenuCommandsCommand()
		{
			configuration = IocContainer.Get<IConfiguration>();
		}

		public override string Caption
		{
			get { return Name; }
		}

		public override string Execute(string[] parameters)
		{
			Logger.Verbose(string.Format("GetMenuCommands: Found {0} parameter", parameters.Length));
			// Any other parameter count returns null rather than an empty string. A disabled
			// context menu returns an empty string.
			if (parameters.Length == 1)
			{
                var configurationLocal = IocContainer.Get<IConfiguration>();
                if (configurationLocal.DisableContextMenuExplorer)
			    {
			        Logger.Verbose("Context menu should be disabled. Don't show it...");
                    return string.Empty;   
			    }

				var longPath = new StringBuilder(32767);
				NativeMethods.GetLongPathName(parameters[0], longPath, longPath.Capacity);

				var lPathName = longPath.ToString();
				var ipcCommands = new List<string>();
				// The long path replaces the caller's first element, so the factories and all
				// later checks see the expanded form.
				parameters[0] = lPathName;
				// Candidates are created before the directory separator is appended below, so the
				// factories receive the path without it.
				var commands = IocContainer.Get<IIPCCommandFactorySet>().GetCommandsForParameter(parameters);
				FolderMapping item = null;
				CyleVelFile file = null;
				CyleVelDirectory dir = null;

				if (!string.IsNullOrEmpty(lPathName))
				{
					Logger.Verbose("Determing if \"{0}\" is a file or a directory...", lPathName);
					var attrs = Alphaleonis.Win32.Filesystem.File.GetAttributes(lPathName);
					if (attrs.HasFlag(System.IO.FileAttributes.Directory))
					{
						Logger.Verbose("\"{0}\" is a directory...", lPathName);

						Logger.Verbose("Getting CyleVelDirectory...");
						// Directory records are keyed with a trailing separator. parameters[0] is
						// updated too, and DynamicJumpActionIPCCommand.IsEnabled depends on that
						// for its directory lookup.
						lPathName = lPathName.EndsWith(Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar.ToString()) ? lPathName : string.Format("{0}{1}", lPathName, Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar);
						parameters[0] = lPathName;

						dir = IocContainer.Get<ICyleVelDirectoryRepository>().FindByName(lPathName);

						if (dir != null)
						{
							Logger.Verbose("CyleVelDirectory found...");
						}
						else { Logger.Error("CyleVelDirectory not found..."); }

						Logger.Verbose("Getting rootfolder...");
						if (dir != null)
						{
							item = Core.FileSystem.DirectoryManager.Instance.GetRootFolderForItem(dir);
						}
					}
					else
					{
						Logger.Verbose("\"{0}\" is a file...", lPathName);

						Logger.Verbose("Getting CyleVelFile...");
						file = IocContainer.Get<ICyleVelFileRepository>().FindByFullName(lPathName);

						if (file != null)
						{
							Logger.Verbose("CyleVelFile found...");
						}
						else { Logger.Error("CyleVelFile not found..."); }

						Logger.Verbose("Getting rootfolder...");
						if (file != null)
						{
							item = Core.FileSystem.DirectoryManager.Instance.GetRootFolderForItem(file);
						}
					}
				}

				IRemoteSettings remoteSettings = null;

				// Without a root folder, remoteSettings stays null. The remote capability checks
				// below are then skipped and only the configuration flags apply.
				if (item != null)
				{
					Logger.Verbose("Rootfolder found. Local folder path is \"{0}\"", item.LocalFolderPath);
					remoteSettings = RemoteSettingsCache.GetSettings(item.Account);
				}
				else { Logger.Error("Rootfolder not found..."); }

				foreach (var command in commands)
				{
                    // These two jump actions are never offered in the menu.
                    if (command is DynamicJumpActionIPCCommand && ((command as DynamicJumpActionIPCCommand).CommandName == "version_history" || (command as DynamicJumpActionIPCCommand).CommandName == "permissions"))
					{
						continue;
					}

					// The invite entry is dropped when configuration disables it. It is also
					// dropped when error-free settings report an API older than 4.0, or allow
					// neither guest nor user and group invites. Example: SupportedApiVersion 3.9
					// gives CompareTo -1, so the entry is skipped.
					if (command.Name == "SharingInviteCommand" && (!configurationLocal.InvitePeopleAvailable || (remoteSettings != null && remoteSettings.ErrorFree && ((remoteSettings.SupportedApiVersion != null && remoteSettings.SupportedApiVersion.CompareTo(new Version(4, 0)) == -1) || (!remoteSettings.CanInviteGuests && !remoteSettings.CanInviteUsersAndGroups)))))
					{
						continue;
					}

					// Link sharing is checked against the settings only when SupportedApiVersion
					// is known. In that case, an API below 4.0 or CanShareLinks being false hides
					// the entry.
					if (command.Name == "SharingLinkCommand" && (!configurationLocal.GetALinkAvailable || (remoteSettings != null && remoteSettings.ErrorFree && remoteSettings.SupportedApiVersion != null && (remoteSettings.SupportedApiVersion.CompareTo(new Version(4, 0)) == -1 || !remoteSettings.CanShareLinks))))
					{
						continue;
					}

					// Each Guard command makes its own server round trip for the account that owns
					// the path. It stays in the menu only if some available module contains
					// "oxguard" and a key ring exists.
					if (command.Name == "DecryptCommand" || command.Name == "EncryptCommand")
					{
						var connectionManager = IocContainer.Get<IConnectionManager>();						
						Account account = DirectoryManager.Instance.GetAccountForItem(parameters[0]);
						Executor executor = connectionManager.GetExecutor(account, true);
						ConfigGetResponse listOfModules = new ConfigGetRequest("availableModules/").GetResponse(executor);
						bool guardAccess = GuardAccess.HasKeyRing(executor);
						string[] availabelModules = listOfModules.Data as string[];

						if (!availabelModules.Any(x => x.Contains("oxguard"))) // do not display if oxguard not available....
						{
							continue;
						}

						if (availabelModules.Any(x => x.Contains("oxguard")) && !guardAccess) // do not display if no keys were found
						{
							continue;
						}
					}

					if (configuration.IsMenuEntryHidden(command.Name))
					{
						continue;
					}
					
					if (!command.IsVisible(parameters))
					{
						continue;
					}
                    // Constructor parameters are joined with ParameterSeparator, nulls are skipped
                    // and the trailing separator is removed. For a jump action this part is just
                    // its name; when GetConstructorParameters returns null the part is empty.
                    var parameterList = command.GetConstructorParameters();
				    var parameterString = string.Empty;
                    if (parameterList != null)
				    {
                        foreach (var parameter in parameterList)
				        {
				            if (parameter != null)
				            {
                                parameterString += parameter.ToString() + NamedPipeServer.ParameterSeparator;
				            }	
				        }    
				        if(!string.IsNullOrEmpty(parameterString))
				        {
                            if (parameterString.EndsWith(NamedPipeServer.ParameterSeparator.ToString()))
				            {
                                parameterString = parameterString.Substring(0, parameterString.Length - 1);
				            }
				        }
				    }
				    // An entry is Name, parameters, Caption and "True" or "False" from IsEnabled,
				    // separated by CommandPartSeparator. An empty parameter part leaves two
				    // separators next to each other.
				    ipcCommands.Add(command.Name + NamedPipeServer.CommandPartSeparator + parameterString + NamedPipeServer.CommandPartSeparator + command.Caption + NamedPipeServer.CommandPartSeparator + command.IsEnabled(parameters));
				}
				var returnString = string.Empty;
				foreach (var ipcCommand in ipcCommands)
				{
					// Every entry, the last one included, is followed by CommandSeparator. If no
					// command survives the filters, the result is an empty string.
					returnString += ipcCommand + NamedPipeServer.CommandSeparator;
				}
				return returnString;
			}

			Logger.Verbose("Do not show context menu because too many parameter...");
			return null;
		}

		public override bool IsEnabled(string[] parameter)
		{
			return parameter.Length == 1;
		}

		public override bool IsVisible(string[] parameter)
		{
			return parameter.Length == 1;
		}
		#endregion
	}
}
