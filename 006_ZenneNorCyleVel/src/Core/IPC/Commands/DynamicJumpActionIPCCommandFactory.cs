/*
 * Builds one DynamicJumpActionIPCCommand for each jump action stored in the selected path's
 * metadata. File metadata is tried first, then directory metadata. A path found in neither gives
 * an empty array.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.DAL;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
	public class DynamicJumpActionIPCCommandFactory : IIPCCommandFactory
	{
		public AbstractIPCCommand[] GetCommandsForParameters(string[] parameters)
		{
			// Only the first parameter is read, and it must be present.
			var fullFilePath = parameters[0];
			var ipcCommands = new List<AbstractIPCCommand>();
			using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
			{
				var cyleVelFileMetaData = unitOfWork.CyleVelFileMetadataRepository.FindByFullName(fullFilePath);
				if (cyleVelFileMetaData != null)
				{
					foreach (var jumpAction in cyleVelFileMetaData.JumpActions)
					{
						ipcCommands.Add(new DynamicJumpActionIPCCommand(jumpAction.Name));
					}
				}
				else
				{
					// Directory metadata is keyed with a trailing separator, so one is appended
					// before the second lookup.
					if (!fullFilePath.EndsWith(Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar.ToString()))
					{
						fullFilePath = fullFilePath + Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar;
					}
					var cyleVelDirectoryMetaData = unitOfWork.CyleVelDirectoryMetadataRepository.FindByName(fullFilePath);
					if (cyleVelDirectoryMetaData != null)
					{
						foreach (var jumpAction in cyleVelDirectoryMetaData.JumpActions)
						{
							ipcCommands.Add(new DynamicJumpActionIPCCommand(jumpAction.Name));
						}
					}
				}
			}
			return ipcCommands.ToArray();
		}
	}
}
