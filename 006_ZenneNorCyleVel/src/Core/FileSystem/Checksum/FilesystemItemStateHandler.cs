/*
 * Keeps watch lists of file and directory paths and reports, once per entry, when a watched item's
 * stored checksum has gone stale. The add methods ignore duplicates, the getters return copies,
 * and every list access takes the shared lock, while the repository and checksum checks run
 * outside it. A positive check removes the path, so later calls return false until the path is
 * added again.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
	internal class FilesystemItemStateHandler : IFilesystemItemStateHandler
	{
		#region Private Fields

		private readonly List<string> directoryStates = new List<string>();
		private readonly List<string> fileStates = new List<string>();
		private readonly object locker = new object();

		#endregion Private Fields

		#region Public Methods

		/// <summary>
		/// Unwatched paths and files unknown to the repository return false without touching the
		/// disk.
		/// </summary>
		public bool HasFileStateChanged(string fullFileName)
		{
			if (ContainsLocked(fileStates, fullFileName))
			{
				var file = IocContainer.Get<DAL.ICyleVelFileRepository>().FindByFullName(fullFileName);
				if (file != null && IocContainer.Get<IChecksumCreator>().IsUpdateNecessary(file))
				{
					RemoveLocked(fileStates, fullFileName);
					return true;
				}
			}
			return false;
		}

		public bool HasDirectoryStateChanged(string fullPath)
		{
			if (ContainsLocked(directoryStates, fullPath))
			{
				// Reuses IChecksumCreator.IsUpdateNecessary with a fresh pattern list and discards
				// the patterns it collects. The unit of work is disposed once the check is done.
				var directory = IocContainer.Get<DAL.ICyleVelDirectoryRepository>().FindByName(fullPath);
				if (directory != null)
				{
					var rootFolder = DirectoryManager.Instance.GetRootFolderForItem(fullPath);
					using (var unitOfWork = IocContainer.Get<DAL.IUnitOfWork>())
					{
						if (IocContainer.Get<IChecksumCreator>().IsUpdateNecessary(rootFolder, directory, new List<Public.Ajax.Drive.FilePattern>(), out Public.Ajax.Drive.DirectoryPattern _ , unitOfWork))
						{
							RemoveLocked(directoryStates, fullPath);
							return true;
						}
					}
				}
			}
			return false;
		}

		public void AddFileState(string fullFileName)
		{
			lock (locker)
			{
				if (!fileStates.Contains(fullFileName))
				{
					fileStates.Add(fullFileName);
				}
			}
		}

		public void AddDirectoryState(string fullPath)
		{
			lock (locker)
			{
				if (!directoryStates.Contains(fullPath))
				{
					directoryStates.Add(fullPath);
				}
			}
		}

		public IEnumerable<string> GetWatchedFiles()
		{
			lock (locker)
			{
				// A snapshot, so callers can enumerate it while other threads add or remove
				// entries.
				return new List<string>(fileStates);
			}
		}

		public IEnumerable<string> GetWatchedDirectories()
		{
			lock (locker)
			{
				return new List<string>(directoryStates);
			}
		}

		#endregion Public Methods

		#region Private Methods

		private bool ContainsLocked(List<string> states, string item)
		{
			lock (locker)
			{
				return states.Contains(item);
			}
		}

		private void RemoveLocked(List<string> states, string item)
		{
			lock (locker)
			{
				states.Remove(item);
			}
		}

		#endregion Private Methods
	}
}
