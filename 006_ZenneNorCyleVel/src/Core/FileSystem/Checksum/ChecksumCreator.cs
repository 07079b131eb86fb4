/*
 * Decides when stored file and directory checksums are stale and recomputes them through an
 * IChecksum, giving it an ignore-pattern lookup and a callback that reads per-file checksums from
 * the repository. A directory check first compares the folder's last write time with
 * ChecksumCreatedOn, then scans its top-level files for released locks and changed repository
 * entries. A directory update hashes the files on disk together with the repository's virtual
 * files. Any unreadable file makes the result false and is reported either as an exact ignore
 * pattern or through FilesNotAccessible.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.Error.Exceptions;
using ZenneNor.CyleVel.Core.IgnoreDefinitions;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.Logging.DotDriveLogging;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
	using IoC;

	public class ChecksumCreator : IChecksumCreator
	{
		#region Private Fields

		private readonly IChecksum creator;
		private readonly IIgnoreDefinitionSet ignoreDefinitionSet;
		/// <summary>
		/// Set by each directory update just before hashing and read by GetCachedHashForFile during
		/// that pass; afterwards it still refers to the last unit of work used.
		/// </summary>
		private IUnitOfWork internalUnitOfWork;

		#endregion Private Fields

		#region Public Constructors

		public ChecksumCreator(IChecksum creator, IIgnoreDefinitionSet fileFilter)
		{
			try
			{
				ignoreDefinitionSet = fileFilter;
				this.creator = creator;
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message);
				Logger.Verbose(ex.StackTrace);
				throw;
			}
		}

		#endregion Public Constructors

		#region Private Methods

		/// <summary>
		/// Returns the first pattern that any ignore definition reports, in the set's order, or
		/// null when none matches; it is passed to the checksum pass as its file filter.
		/// </summary>
		private FilePattern IsFileIgnored(FolderMapping rootFolderMapping, string fullFileName)
		{
			foreach (var ignoreDefiniton in ignoreDefinitionSet.IgnoreDefinitions)
			{
				var result = ignoreDefiniton.GetIgnoreFilePattern(rootFolderMapping, fullFileName);
				if (null != result)
				{
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// Cache callback for the checksum pass. It returns the repository checksum of a known
		/// file, first recomputing and saving it when the file's write time differs from
		/// ChecksumCreatedOn. Null, for an unknown file or after any failure, makes the pass hash
		/// the file from disk; an inaccessible file is also announced through FilesNotAccessible.
		/// </summary>
		private string GetCachedHashForFile(string fullFileName)
		{
			{
				var file = internalUnitOfWork.CyleVelFileRepository.FindByFullName(fullFileName);
				if (file != null)
				{
					try
					{
						if (UpdateIfNecessary(file))
						{
							internalUnitOfWork.CyleVelFileRepository.Update(file);
						}
						return file.Checksum;
					}
					catch (Exception ioException)
					{
						Logger.Error(ioException.Message);
						Logger.Verbose(ioException.StackTrace);
						if (IocContainer.Get<IFileSystemItemInAccessHandler>().IsNotAccessibleExecption(ioException))
						{
							Logger.Error("The file {0} was not accessible for checksum creation. We use the old checksum {1}", fullFileName, file.Checksum);
							OnFilesNotAccessible(new ChecksumCreatorEventArgs()
						{
							NotAccessibleFiles = new List<FileDescription> { new FileDescription() { FullName = fullFileName, Name = new Alphaleonis.Win32.Filesystem.FileInfo(fullFileName).Name } }
						});
						}
					}
				}
				return null;
			}
		}

		private string CreateForDirectory(FolderMapping rootFolderMapping, string localPath, IList<FileDescription> additionalFiles, IList<FileDescription> notAccessible, IList<FilePattern> ignoredFiles)
		{
			return creator.ChecksumFromDirectory(rootFolderMapping, localPath, additionalFiles, notAccessible, ignoredFiles, IsFileIgnored, GetCachedHashForFile);
		}

		/// <summary>
		/// Virtual entries come from the repository with their stored checksums, so they enter the
		/// directory hash even though the disk listing does not contain them.
		/// </summary>
		private IList<FileDescription> GetAdditionalFiles(CyleVelDirectory directory, IUnitOfWork unitOfWork)
		{
			var additionalFiles = new List<FileDescription>();
			var virtualChilds = unitOfWork.CyleVelFileRepository.FindVirtual(directory.DirectoryName);
			foreach (var file in virtualChilds)
			{
				additionalFiles.Add(new FileDescription()
				{
					FullName = file.FullName,
					Name = file.FileName,
					Checksum = file.Checksum
				});
			}
			return additionalFiles;
		}

		#endregion Private Methods

		#region Public Methods

		public event ChecksumCreatorEventHandler FilesNotAccessible;

		public string ChecksumForEmptyDirectory()
		{
			return creator.ChecksumForEmptyDirectory();
		}

		/// <summary>
		/// Throws FileNotFoundException for a missing file. When stale, it stores the new checksum
		/// together with the file's last write time rather than the current time, so the next
		/// IsUpdateNecessary sees equal values; the entity itself is not saved here.
		/// </summary>
		public bool UpdateIfNecessary(CyleVelFile file)
		{
			if (!Alphaleonis.Win32.Filesystem.File.Exists(file.FullName))
				throw new FileNotFoundException(file.FullName);

			if (IsUpdateNecessary(file))
			{
				var fi = new Alphaleonis.Win32.Filesystem.FileInfo(file.FullName);
				file.Checksum = creator.ChecksumFromFile(file.FullName);
                file.ChecksumCreatedOn = fi.LastWriteTimeUtc;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Overload that discards both the collected file patterns and the directory pattern.
		/// </summary>
		public bool UpdateIfNecessary(FolderMapping rootFolderMapping, CyleVelDirectory directory, IUnitOfWork unitOfWork)
		{
			IList<FilePattern> ignoredFilesPatterns = new List<FilePattern>();
			return UpdateIfNecessary(rootFolderMapping, directory, ignoredFilesPatterns, out DirectoryPattern ignoreDirectoryPattern, unitOfWork);
		}

		public bool UpdateIfNecessary(FolderMapping rootFolderMapping, CyleVelDirectory directory, IList<FilePattern> ignoredFilesOut, out DirectoryPattern ignoreDirectoryPattern, IUnitOfWork unitOfWork)
		{
			// A null list is replaced by a local one, so the caller then receives no patterns.
			if (ignoredFilesOut == null)
			{
				ignoredFilesOut = new List<FilePattern>();
			}

			// Throws DirectoryNotFoundException when the folder is not on disk.
			if (!Alphaleonis.Win32.Filesystem.Directory.Exists(directory.DirectoryName))
				throw new DirectoryNotFoundException(directory.DirectoryName);

			// Read before hashing, so a write that lands during the pass leaves ChecksumCreatedOn
			// older than the folder and the next check recomputes.
			var lastWriteTimeUtc = Alphaleonis.Win32.Filesystem.Directory.GetLastWriteTimeUtc(directory.DirectoryName);

			List<FilePattern> newIgnoredFiles = new List<FilePattern>();
			if (IsUpdateNecessary(rootFolderMapping, directory, newIgnoredFiles, out ignoreDirectoryPattern, unitOfWork))
			{
				// Patterns from the staleness scan are dropped here, because the checksum pass
				// fills ignoredFilesOut with its own.
				newIgnoredFiles.Clear();
				Logger.Verbose("Directory {0} needs an checksum update.", directory.RemoteDirectoryName);
				if (directory.RemoteDirectoryName.EndsWith(".drive"))
				{
					DotDriveLogger.Info(MethodBase.GetCurrentMethod().Name + " --> '" + directory.RemoteDirectoryName + "' needs an checksum update");
				}
				var notAccessible = new List<FileDescription>();
				// Must be set before CreateForDirectory, whose cache callback reads it.
				internalUnitOfWork = unitOfWork;
				directory.Checksum = CreateForDirectory(rootFolderMapping, directory.DirectoryName, GetAdditionalFiles(directory, unitOfWork), notAccessible, ignoredFilesOut);
				// directory.Checksum has already been overwritten at this point, but
				// ChecksumCreatedOn stays unchanged when any file could not be read.
				if (notAccessible != null && (notAccessible.Count > 0))
				{
					foreach (var notAccesibleFile in notAccessible)
					{
						// The text before the last backslash is the file's local folder, e.g.
						// C:\Sync\docs\a.txt gives C:\Sync\docs; it is converted to the remote
						// path for an exact, case-sensitive pattern.
						var remoteDir = notAccesibleFile.FullName.Substring(0, notAccesibleFile.FullName.LastIndexOf("\\"));
						ignoredFilesOut.Add(new FilePattern() { CaseSensitive = true, Name = notAccesibleFile.Name, Path = DirectoryManager.Instance.LocalPathToRemotePath(rootFolderMapping, remoteDir), Type = PatternType.Exact });
					}
					return false;
				}

				directory.ChecksumCreatedOn = lastWriteTimeUtc;
				return true;
			}
			else
			{
				// No update was needed, so the patterns the scan collected are passed on to the
				// caller.
				foreach (var ignored in newIgnoredFiles)
				{
					ignoredFilesOut.Add(ignored);
				}
			}
			return false;
		}

		/// <summary>
		/// Any difference counts, whether the file is newer or older than the recorded time.
		/// </summary>
		public bool IsUpdateNecessary(CyleVelFile file)
		{
			return new Alphaleonis.Win32.Filesystem.FileInfo(file.FullName).LastWriteTimeUtc != file.ChecksumCreatedOn;
		}

		/// <summary>
		/// Throws for a null list. Returns true when the folder's write time differs from
		/// ChecksumCreatedOn. Otherwise it scans the top-level files and stops at the first one
		/// that was released from access or whose repository entry has a different write time.
		/// Files absent from the repository never trigger an update. Any failure yields false; a
		/// failed listing also sets directoryIgnorePattern and records a local error.
		/// </summary>
		public bool IsUpdateNecessary(FolderMapping rootFolderMapping, CyleVelDirectory directory, List<FilePattern> ignoredFilesOut, out DirectoryPattern directoryIgnorePattern, IUnitOfWork unitOfWork)
		{
			if (ignoredFilesOut == null)
			{
				throw new ArgumentNullException(nameof(ignoredFilesOut));
			}

			FilePattern isFileIgnoredPattern = null;
			directoryIgnorePattern = null;
			try
			{
				var result = Alphaleonis.Win32.Filesystem.Directory.GetLastWriteTimeUtc(directory.DirectoryName) != directory.ChecksumCreatedOn;
				if (!result)
				{
					Alphaleonis.Win32.Filesystem.FileInfo[] fileInfos;
					try
					{
						Alphaleonis.Win32.Filesystem.DirectoryInfo di = new Alphaleonis.Win32.Filesystem.DirectoryInfo(directory.DirectoryName);
						fileInfos = di.GetFiles();
					}
					catch (Exception exception)
					{
						directoryIgnorePattern = new DirectoryPattern() { CaseSensitive = true, Path = DirectoryManager.Instance.LocalPathToRemotePath(rootFolderMapping, directory.DirectoryName), Type = PatternType.Exact };
						IocContainer.Get<Core.Error.IErrorManager>().AddError(new Core.Error.LocalExceptionSynchronizationError(rootFolderMapping, exception, directory.DirectoryName, null, "client"), true, false);
						Logger.Error(exception.Message);
						Logger.Verbose(exception.StackTrace);
						return false;
					}

					var fileSituationHandler = IocContainer.Get<IFileSystemItemInAccessHandler>();
					var filesystemItemHandler = IocContainer.Get<ITemporaryFilesystemItemHandler>();
					foreach (var file in fileInfos)
					{
						var itemInAccess = fileSituationHandler.IsFileStillInAccess(file.FullName, out bool newItemInAccessReal);
						var fileInTemporaryFileList = filesystemItemHandler.ContainsFile(file.FullName);
						isFileIgnoredPattern = IocContainer.Get<IIgnoreDefinitionSet>().GetIgnoreFilePattern(rootFolderMapping, file.FullName);
						var fileIgnored = (null != isFileIgnoredPattern);

						// A false in-access result combined with a set out flag forces an update
						// and ends the scan.
						if (!itemInAccess & newItemInAccessReal)
						{
							result = true;
							break;
						}

						var oxFile = unitOfWork.CyleVelFileRepository.FindByFullName(file.FullName);
						if ((oxFile != null) && (file.LastWriteTimeUtc != oxFile.ChecksumCreatedOn))
						{
							result = true;
							break;
						}

						// Only files that have an ignore pattern are recorded, and a pattern whose
						// Name and Path are already in the list is skipped.
						if ((itemInAccess | fileIgnored | fileInTemporaryFileList) && (null != isFileIgnoredPattern) && (null == ignoredFilesOut.Find(p => (p.Name == isFileIgnoredPattern.Name) && (p.Path == isFileIgnoredPattern.Path))))
						{
							ignoredFilesOut.Add(isFileIgnoredPattern);
						}
					}
				}

				return result;
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message);
				Logger.Verbose(ex.StackTrace);
				return false;
			}
		}

		/// <summary>
		/// Overload that uses a throwaway pattern list.
		/// </summary>
		public bool UpdateVirtual(FolderMapping rootFolderMapping, CyleVelDirectory directory, IUnitOfWork unitOfWork)
		{
			IList<FilePattern> ignoredFiles = new List<FilePattern>();
			return UpdateVirtual(rootFolderMapping, directory, ignoredFiles, unitOfWork);
		}

		/// <summary>
		/// Recomputes without any staleness check. On unreadable files it raises FilesNotAccessible
		/// with them and returns false without saving. Otherwise it stamps ChecksumCreatedOn with
		/// the current UTC time, not the folder's write time, and saves the directory through the
		/// repository.
		/// </summary>
		public bool UpdateVirtual(FolderMapping rootFolderMapping, CyleVelDirectory directory, IList<FilePattern> ignoredFiles, IUnitOfWork unitOfWork)
		{
			if (ignoredFiles == null)
			{
				ignoredFiles = new List<FilePattern>();
			}

			IList<FileDescription> notAccessible = new List<FileDescription>();

			internalUnitOfWork = unitOfWork;
			directory.Checksum = CreateForDirectory(rootFolderMapping, directory.DirectoryName, GetAdditionalFiles(directory, unitOfWork), notAccessible, ignoredFiles);
			if (notAccessible != null && (notAccessible.Count > 0))
			{
				OnFilesNotAccessible(new ChecksumCreatorEventArgs()
				{
					NotAccessibleFiles = notAccessible
				});
				return false;
			}
			else
			{
				directory.ChecksumCreatedOn = DateTime.UtcNow;
				unitOfWork.CyleVelDirectoryRepository.Update(directory);
			}
			return true;
		}

		#endregion Public Methods

		protected virtual void OnFilesNotAccessible(ChecksumCreatorEventArgs e)
		{
			// Copying the delegate first stops a handler that is removed on another thread from
			// causing a null invocation.
			ChecksumCreatorEventHandler handler = FilesNotAccessible;
			handler?.Invoke(this, e);
		}
	}

	/// <summary>
	/// Carries the files that could not be read during a checksum pass.
	/// </summary>
	public class ChecksumCreatorEventArgs : EventArgs
	{
		#region Public Properties

		public IList<FileDescription> NotAccessibleFiles { get; set; }

		#endregion Public Properties
	}
}
