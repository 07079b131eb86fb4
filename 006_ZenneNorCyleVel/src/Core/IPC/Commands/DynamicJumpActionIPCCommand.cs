/*
 * Opens a server-side view for a tracked file or folder, as named by one jump action. Each
 * instance carries one action name taken from metadata; the name selects its caption's translation
 * key and is sent with the request. Execute hands the work to a background thread and returns at
 * once. That thread checks connectivity, resolves the local path to its file or directory record
 * and root folder mapping, asks the server for a redirect URL and opens it with Process.Start.
 * Errors are logged and shown in a message box from that thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.CyleVel.DAL;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
	internal class DynamicJumpActionIPCCommand : AbstractIPCCommand
	{
		/// <summary>
		/// GetMenuCommandsCommand reads this through CommandName to drop "version_history" and
		/// "permissions". It also serializes the name through GetConstructorParameters.
		/// </summary>
		private readonly string commandName;
		private readonly ITranslationManager translationManager;

		public DynamicJumpActionIPCCommand(string commandName)
		{
			this.commandName = commandName;
			translationManager = IocContainer.Get<ITranslationManager>();
		}

		public string CommandName
		{
			get
			{
				return commandName;
			}
		}

		public override string Caption
		{
			get
			{
				return (string)translationManager.Translate("ShellExtension_Context_Jump_" + commandName);
			}
		}

		private void ExecuteInternal(object parameters)
		{
			try
			{
				if (!IocContainer.Get<IConnectionCheck>().IsConnected())
				{
					MessageBox.Show(IocContainer.Get<ITranslationManager>().Translate("Error_Sharing_Network").ToString(), IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				// GetLongPathName expands short 8.3 segments into a buffer of Int16.MaxValue
				// (32767) characters, so the lookup matches stored full names.
				var longPath = new StringBuilder(Int16.MaxValue);
				NativeMethods.GetLongPathName(((string[])parameters)[0], longPath, longPath.Capacity);
				string lPathName = longPath.ToString();

				FolderMapping folder = null;
				string remoteFolderId = null;
				string remoteFilename = null;
				using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
				{
					var cyleVelFile = unitOfWork.CyleVelFileRepository.FindByFullName(lPathName);
					if (cyleVelFile != null)
					{
						folder = DirectoryManager.Instance.GetRootFolderForItem(cyleVelFile);
						remoteFilename = cyleVelFile.FileName;
						remoteFolderId = cyleVelFile.Directory.RemoteDirectoryName;
					}
					else
					{
						// Directory records are keyed with a trailing separator, so C:\Drive\Docs
						// is looked up as C:\Drive\Docs\. For a directory, remoteFilename stays
						// null.
						lPathName = lPathName.EndsWith(Path.DirectorySeparatorChar.ToString()) ? lPathName : string.Format("{0}{1}", lPathName, Path.DirectorySeparatorChar);
						var cyleVelDirectory = unitOfWork.CyleVelDirectoryRepository.FindByName(lPathName);
						if (cyleVelDirectory != null)
						{
							folder = DirectoryManager.Instance.GetRootFolderForItem(cyleVelDirectory);
							remoteFolderId = cyleVelDirectory.RemoteDirectoryName;
						}
					}
				}

				// Creates two new GUIDs in 32-hex-digit form. The second one also serves as the
				// session, which is appended as clientToken when the response asks for it.
				var remoteSession = Guid.NewGuid().ToString("N");
				// If neither lookup found a record, folder is still null here and the resulting
				// exception ends in the catch block.
				var req = new DriveJumpRequest(Guid.NewGuid().ToString("N"), remoteSession, commandName, folder.RemoteFolderId, remoteFolderId, remoteFilename);
				var connectionManager = IocContainer.Get<IConnectionManager>();
				var executor = connectionManager.GetExecutor(folder.Account, true);
				var result = req.GetResponse(executor);
				Process.Start(result.Data.AppendClientToken ? result.Data.RedirectURL + "&clientToken=" + remoteSession : result.Data.RedirectURL);
			}
			catch (Exception exception)
			{
				Logger.Error(exception.Message);
				Logger.Verbose(exception.StackTrace);

				MessageBox.Show(exception.Message, IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		public override string Execute(string[] parameters)
		{
			// The network call and the browser launch run off the caller's thread. As a background
			// thread it does not keep the process alive, and the "True" returned says nothing
			// about success.
			var worker = new Thread(ExecuteInternal);
			worker.IsBackground = true;
			worker.Start(parameters);

			return true.ToString();
		}

		public override bool IsEnabled(string[] parameters)
		{
			var isEnabled = false;

			var attrs = Alphaleonis.Win32.Filesystem.File.GetAttributes(parameters[0]);
			if (attrs.HasFlag(FileAttributes.Directory))
			{
				// Uses parameters[0] exactly as given. GetMenuCommandsCommand has already appended
				// the trailing separator for directories before calling this.
				isEnabled = IocContainer.Get<ICyleVelDirectoryRepository>().FindByName(parameters[0]) != null;
			}
			else
			{
				isEnabled = IocContainer.Get<ICyleVelFileRepository>().FindByFullName(parameters[0]) != null;
			}

			return isEnabled;
		}

		public override object[] GetConstructorParameters()
		{
			return new object[] { commandName };
		}

		public override bool IsVisible(string[] parameters)
		{
			return parameters.Length == 1;
		}
	}
}
