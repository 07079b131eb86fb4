/*
 * Keeps one shared instance that tracks every configured sync folder mapping, holds lock files and
 * desktop.ini handles on those folders, scans folders into directory and file records stored
 * through a unit of work, and converts between local and remote paths. ConsolidateFolders runs in
 * the constructor and fills Folders, ActiveFolders, Accounts and StandardAccount, which every
 * other member reads. LockAll checks each mapping's folder, recreating it or pausing its account,
 * then opens a lock file and locks desktop.ini files; Unlock and UnlockAll release them. The sync
 * scan pairs GetDirectoriesToSync, which walks folders recursively and handles virtual and deleted
 * folders, with GetFilesToSync, which reuses checksums from a temporary in-memory cache or the
 * database before computing new ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.Error.Exceptions;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.CyleVel.Core.IgnoreDefinitions;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax.Drive;
using Alphaleonis.Win32.Filesystem;
using ZetaLongPaths;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using File = Alphaleonis.Win32.Filesystem.File;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace ZenneNor.CyleVel.Core.FileSystem
{
	public class DirectoryManager
	{
		/// <summary>
		/// Guards only the creation of the instance; the lock methods lock on their own stream
		/// lists instead.
		/// </summary>
		private static readonly object locker = new object();

		private static DirectoryManager instance;

		/// <summary>
		/// Holds records of files that had neither a cached nor a database checksum, so later scans
		/// reuse their checksum; it is emptied only by ClearInternalCache and is accessed without a
		/// lock.
		/// </summary>
		private readonly List<CyleVelFile> _temporaryCache;
		/// <summary>
		/// Read handles opened with FileShare.Read on desktop.ini files, matched by
		/// FileStream.Name; every access locks this list.
		/// </summary>
		private readonly List<FileStream> iniLockStreams = new List<FileStream>();
		/// <summary>
		/// Write handles on the "&lt;mapping path&gt;.lock" files; a handle stays open until Unlock
		/// closes it and deletes the file. Every access locks this list.
		/// </summary>
		private readonly List<FileStream> lockStreams = new List<FileStream>();

		private string defaultPath;

		/// <summary>
		/// Private, so the only way to get an instance is through Instance.
		/// </summary>
		private DirectoryManager()
		{
			var configuration = IocContainer.Get<IConfiguration>();

			ConsolidateFolders();

			_temporaryCache = new List<CyleVelFile>();
		}

		/// <summary>
		/// Mappings of all accounts, paused or not.
		/// </summary>
		public List<FolderMapping> Folders { get; private set; }
		/// <summary>
		/// Mappings of accounts that are not paused; CheckRootFolder checks only these.
		/// </summary>
		public List<FolderMapping> ActiveFolders { get; private set; }
		/// <summary>
		/// The main folder of each profile: the accounts, which hold the main folder path.
		/// </summary>
		public List<Account> MainFolders => Accounts;
		public List<Account> Accounts { get; private set; }
		public Account StandardAccount { get; private set; }

		/// <summary>
		/// Creates the instance on first use inside lock(locker), so concurrent first calls still
		/// build only one.
		/// </summary>
		public static DirectoryManager Instance
		{
			get
			{
				lock (locker)
				{
					if (instance == null)
						instance = new DirectoryManager();
					return instance;
				}
			}
		}


		/// <summary>
		/// Rebuilds every list from the configuration and must be called again after accounts
		/// change, as LockAll does after pausing one. Returns true if at least one mapping exists.
		/// If several accounts have StandardAccount set, the last one in the list wins; with none,
		/// it stays null.
		/// </summary>
		public bool ConsolidateFolders()
		{
			var _config = IocContainer.Get<IConfiguration>();
			Accounts = _config.GetAllAccounts(true);

			Folders = new List<FolderMapping>();
			ActiveFolders = new List<FolderMapping>();
			StandardAccount = null;
			Accounts.ForEach(x =>
			{
				Folders.AddRange(x.FolderMappings);

				if (!x.IsPaused)
					ActiveFolders.AddRange(x.FolderMappings);
				if (x.StandardAccount) StandardAccount = x;
			});
			return Folders.Count > 0;
		}

		/// <summary>
		/// Mappings that already hold a lock stream are skipped. For each of the others, the
		/// folder's state is checked and handled, then a hidden lock file is opened. Any exception
		/// is logged and rethrown, so later mappings stay unlocked and the desktop.ini locking at
		/// the end does not run.
		/// </summary>
		public void LockAll()
		{
			lock (lockStreams)
			{
				foreach (var folderMapping in Folders)
				{
					// Plain concatenation: "C:\Sync\Docs" gives "C:\Sync\Docs.lock" beside the
					// folder, while "C:\Sync\Docs\" gives "C:\Sync\Docs\.lock" inside it.
					var fullLockFileName = folderMapping.LocalFolderPath + ".lock";
					if (lockStreams.Find(fs => fs.Name == fullLockFileName) == null)
						try
						{
							Logger.Verbose("Checking if local folder path of {0} exists...", folderMapping.ToString());

							// check if root folders exist
							Instance.CheckRootFolder();

							var lockStatus = CheckDirectory(folderMapping.LocalFolderPath);

							// The drive exists but the folder does not: the folder is recreated,
							// then all directory and file records under it are deleted, so its
							// contents are synced again from scratch.
							if (lockStatus == DirectoryResult.DrCreateable)
							{
								Logger.Verbose("Local folder path does not exist, recreating...");

								try
								{
									Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(folderMapping.LocalFolderPath);
								}
								catch (Exception ex)
								{
									Logger.Error("Error creating missing directory (lock all): " + ex.Message);
									Logger.Verbose(ex.StackTrace);
								}

								using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
								{
									// cleanup database
									foreach (var parent in unitOfWork.CyleVelDirectoryRepository.FindForDirectory(folderMapping.LocalFolderPath))
									{
										Logger.Verbose("Deleting files from database to resync folder");
										unitOfWork.CyleVelFileRepository.Delete(parent.Files.ToArray());
										unitOfWork.CyleVelDirectoryRepository.Delete(parent);
									}
									unitOfWork.SaveChanges("LockAll");
								}
							}
							else if (lockStatus == DirectoryResult.DrExists)
							{
								Logger.Verbose("Local folder path exists...");
							}
							else if (lockStatus == DirectoryResult.DrNotCreateable)
							{
								if (!folderMapping.Account.IsPaused)
								{
									//pause this account
									folderMapping.Account.IsPaused = true;
									IocContainer.Get<IConfiguration>().UpdateAccounts(folderMapping.Account);
									// This assigns a new list to Folders. The running foreach
									// keeps enumerating the old list, which is not modified, so
									// the loop goes on.
									Instance.ConsolidateFolders();

									var appName = IocContainer.Get<IConfiguration>().ApplicationNameInApp;
									var msg = new StringBuilder();
									// Passes the application name, the account display name, a
									// newline and the main folder path as format arguments 0 to 3
									// of the translated text.
									msg.AppendLine(string.Format(
										IocContainer.Get<ITranslationManager>()
											.Translate("Error_Account_Path_Single")
											.ToString(), appName, folderMapping.Account.DisplayName, Environment.NewLine,
										folderMapping.Account.MainFolderPath));
									Logger.Error(msg.ToString());
									ShowAccountPausedMessage(msg.ToString(), appName);
								}
							}

							// Every status except DrNotCreateable, including DrNoValidDirectory,
							// goes on to open the lock file.
							if (lockStatus != DirectoryResult.DrNotCreateable)
							{
								// With FileAccess.Write and no share argument, FileStream shares
								// the file for reading only, so other processes cannot write to or
								// delete the lock file while it is held.
								var newFile = new FileStream(fullLockFileName, FileMode.OpenOrCreate, FileAccess.Write);
								// Assigning the attributes replaces all others with Hidden alone.
								new FileInfo(fullLockFileName).Attributes = FileAttributes.Hidden;
								lockStreams.Add(newFile);
							}
						}
						catch (Exception e)
						{
							Logger.Error(string.Format("Failed to lock the root directory {0}", folderMapping.LocalFolderPath));
							Logger.Error(e.Message);
							Logger.Verbose(e.StackTrace);
							throw;
						}
				}
			}
			LockAllDesktopIni();
		}

		/// <summary>
		/// For each mapping that holds a lock stream, closes the stream and deletes the lock file.
		/// Desktop.ini handles under the mapping path are released even when no lock stream exists.
		/// A failure is logged and rethrown before its stream is queued for removal, so that stream
		/// stays in lockStreams.
		/// </summary>
		public void Unlock(params FolderMapping[] folderMappings)
		{
			lock (lockStreams)
			{
				var removeList = new List<FileStream>();
				foreach (var folderMapping in folderMappings)
				{
					var fullLockFileName = folderMapping.LocalFolderPath + ".lock";
					var fs = lockStreams.Find(f => f.Name == fullLockFileName);
					if (fs != null)
						try
						{
							fs.Close();

							if (File.Exists(fullLockFileName))
								File.Delete(fullLockFileName);

							removeList.Add(fs);
						}
						catch (Exception e)
						{
							Logger.Error(string.Format("Failed to un-lock the root directory {0}", fs.Name));
							Logger.Error(e.Message);
							Logger.Verbose(e.StackTrace);
							throw;
						}
					UnlockDesktopIni(folderMapping);
				}
				// Streams are removed only after the loop, so the list is not changed while Find
				// searches it.
				lockStreams.RemoveAll(removeList.Contains);
			}
		}

		/// <summary>
		/// Releasing desktop.ini handles per account afterwards also covers files under a main
		/// folder that lie outside every mapping path.
		/// </summary>
		public void UnlockAll()
		{
			Unlock(Folders.ToArray());
			UnlockAllDesktopIni();
		}

		/// <summary>
		/// For each account whose main folder is not on a missing drive, opens read-shared handles
		/// on every desktop.ini below that folder. Others can still read these files while they are
		/// held. Files already held are skipped.
		/// </summary>
		public void LockDesktopIni(params Account[] accounts)
		{
			lock (iniLockStreams)
			{
				foreach (var a in accounts)
				{
					var status = CheckDirectory(a.MainFolderPath);

					if (status != DirectoryResult.DrNotCreateable)
					{
						var files = Alphaleonis.Win32.Filesystem.Directory.GetFiles(a.MainFolderPath,
							"desktop.ini", global::System.IO.SearchOption.AllDirectories);

						foreach (var file in files)
						{
							// Files whose parent folder has no directory record are not locked.
							if(BaseFolderEmpty(file))
								continue;

							if(iniLockStreams.Find(fs => fs.Name == file) == null)
							{
								var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
								iniLockStreams.Add(fs);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true when the database has no directory record for the folder that holds
		/// iniFile. The trailing backslash matches how directory names are stored, e.g.
		/// "C:\Sync\Docs\desktop.ini" is looked up as "C:\Sync\Docs\". If there is no parent, the
		/// lookup uses "\".
		/// </summary>
		private bool BaseFolderEmpty(string iniFile)
		{
			using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
			{
				var dir = Alphaleonis.Win32.Filesystem.Directory.GetParent(iniFile);
				var parentPath = dir?.FullName;

				if (!((parentPath ?? "").EndsWith("\\")))
					parentPath += "\\";

				var dirsToSyncIni = unitOfWork.CyleVelDirectoryRepository
					.FindForDirectory(parentPath)
					.ToList();

				if (dirsToSyncIni.Count == 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// The database check runs before the lock is taken; a file that is already held is left as
		/// it is.
		/// </summary>
		public void LockDesktopIni(string file)
		{
			if(BaseFolderEmpty(file))
				return;

			lock (iniLockStreams)
			{
				if (iniLockStreams.Find(fs => fs.Name == file) == null)
				{
					var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
					iniLockStreams.Add(fs);
				}
			}
		}

		public void LockAllDesktopIni()
		{
			LockDesktopIni(Accounts.ToArray());
		}

		/// <summary>
		/// Only handles whose file is still found by GetFiles under an existing main folder are
		/// closed; UnlockDesktopIni(string) releases a single path directly.
		/// </summary>
		public void UnlockDesktopIni(params Account[] accounts)
		{
			lock (iniLockStreams)
			{
				var removeList = new List<FileStream>();
				foreach (var a in accounts)
				{
					if (Alphaleonis.Win32.Filesystem.Directory.Exists(a.MainFolderPath))
					{
						var files = Alphaleonis.Win32.Filesystem.Directory.GetFiles(a.MainFolderPath,
							"desktop.ini", global::System.IO.SearchOption.AllDirectories);

						foreach (var file in files)
						{
							var fs = iniLockStreams.Find(f => f.Name == file);
							if (fs != null)
							{
								fs.Close();
								removeList.Add(fs);
							}
						}
					}

					// removeList keeps growing across accounts, so entries already removed are
					// removed again, which changes nothing.
					iniLockStreams.RemoveAll(removeList.Contains);
				}
			}
		}

		/// <summary>
		/// Same as the per-account version, limited to desktop.ini files under one mapping's local
		/// folder.
		/// </summary>
		public void UnlockDesktopIni(FolderMapping mapping)
		{
			lock (iniLockStreams)
			{
				if (Alphaleonis.Win32.Filesystem.Directory.Exists(mapping.LocalFolderPath))
				{
					var removeList = new List<FileStream>();
					var files = Alphaleonis.Win32.Filesystem.Directory
						.GetFiles(mapping.LocalFolderPath, "desktop.ini", global::System.IO.SearchOption.AllDirectories);

					foreach (var file in files)
					{
						var fs = iniLockStreams.Find(f => f.Name == file);
						if (fs != null)
						{
							fs.Close();
							removeList.Add(fs);
						}
					}

					iniLockStreams.RemoveAll(removeList.Contains);
				}
			}
		}

		/// <summary>
		/// Releases the handle for one exact path, and does nothing when no handle is held.
		/// </summary>
		public void UnlockDesktopIni(string file)
		{
			lock (iniLockStreams)
			{
				var fs = iniLockStreams.Find(f => f.Name == file);
				if (fs != null)
				{
					fs.Close();
					iniLockStreams.Remove(fs);
				}
			}
		}

		public void UnlockAllDesktopIni()
		{
			UnlockDesktopIni(Accounts.ToArray());
		}

		/// <summary>
		/// Recursive scan. A path matched by an ignore pattern is added to ignoredDirectoriesOut
		/// and yields an empty list. Otherwise the directory record is found or built, its checksum
		/// is updated against disk or as virtual, the record is added, and child folders are
		/// scanned. Null out-lists are replaced by local lists, so their results go nowhere.
		/// </summary>
		private IList<CyleVelDirectory> GetDirectoriesToSync(IUnitOfWork unitOfWork,
			FolderMapping rootFolder, string path,
			IList<DirectoryPattern> ignoredDirectoriesOut,
			IList<FilePattern> ignoredFilesOut,
			bool recursive = true, bool virtualDirectories = true)
		{
			if (ignoredDirectoriesOut == null)
				ignoredDirectoriesOut = new List<DirectoryPattern>();

			if (ignoredFilesOut == null)
				ignoredFilesOut = new List<FilePattern>();

			var dirsToSync = new List<CyleVelDirectory>();

			var ignoreDirectoryPattern = IocContainer.Get<IIgnoreDefinitionSet>().GetIgnoreDirectoryPattern(rootFolder, path);

			if (ignoreDirectoryPattern == null)
			{
				var currentDirectoryInfo = new DirectoryInfo(path);

				// Record names always end with a separator, e.g. "C:\Sync\Docs" becomes
				// "C:\Sync\Docs\".
				string directoryName = currentDirectoryInfo.FullName + Path.DirectorySeparatorChar;
				var cyleVelDirectory = unitOfWork.CyleVelDirectoryRepository.FindByName(directoryName);
				var newDirectory = false;

				if (cyleVelDirectory == null)
				{
					cyleVelDirectory = new CyleVelDirectory()
					{
						DirectoryName = directoryName,
						RemoteDirectoryName = LocalPathToRemotePath(rootFolder, directoryName)
					};
					newDirectory = true;
				}

				var checksumCreator = IocContainer.Get<IChecksumCreator>();

				bool directoryUpdated;
				if (currentDirectoryInfo.Exists)
				{
					DirectoryPattern ignoreDirectory;
					directoryUpdated = checksumCreator.UpdateIfNecessary(rootFolder, cyleVelDirectory, ignoredFilesOut,
						out ignoreDirectory, unitOfWork);

					// A directory reported as ignored by the checksum step is not returned, and
					// its children are not scanned.
					if (ignoreDirectory != null)
					{
						ignoredDirectoriesOut.Add(ignoreDirectory);
						return dirsToSync;
					}
				}
				else
					directoryUpdated = checksumCreator.UpdateVirtual(rootFolder, cyleVelDirectory, ignoredFilesOut, unitOfWork);

				// An existing record that changed is updated and saved later by the caller. A new
				// record is created and saved here only when it was updated; otherwise it is
				// returned without being stored.
				if (directoryUpdated && !newDirectory)
					unitOfWork.CyleVelDirectoryRepository.Update(cyleVelDirectory);
				else if (directoryUpdated)
				{
					unitOfWork.CyleVelDirectoryRepository.Create(cyleVelDirectory, "GetDirectoriesToSync");
					unitOfWork.SaveChanges("GetDirectoriesToSync");
				}

				dirsToSync.Add(cyleVelDirectory);

				if (recursive)
				{
					// recursion through all child directories
					var childDirectories = new DirectoryInfo[] {};
					// If listing the children fails, the error is logged and the directory is
					// still returned, without children.
					try
					{
						childDirectories = new DirectoryInfo(path).GetDirectories("*.*", SearchOption.TopDirectoryOnly);

					}
					catch (Exception e)
					{
						Logger.Error(e.Message);
						Logger.Verbose(e.StackTrace);
					}

					foreach (var childDirectory in childDirectories)
					{
						// Children pass virtualDirectories false, so the virtual pass runs only
						// once per top-level call.
						var result = GetDirectoriesToSync(unitOfWork, rootFolder, childDirectory.FullName + Path.DirectorySeparatorChar,
							ignoredDirectoriesOut, ignoredFilesOut, true, false);
						dirsToSync.AddRange(result);
					}
				}

				// Virtual pass: adds the virtual directory records of the root. It then looks for
				// virtual files whose directory is a real one (not marked virtual) that has
				// disappeared from disk. The first protected file found stops the loop: its folder
				// is recreated, or marked virtual if recreating fails, and one error is reported.
				if (virtualDirectories)
				{
					var removedDirectories = new List<string>();
					AbstractSynchronizationError directoryError = null;
					bool saveChanges = false;

					// check virtual subdirectories
					var virtualSubdirectories = unitOfWork.CyleVelDirectoryRepository.FindVirtual(rootFolder.LocalFolderPath);
					dirsToSync.AddRange(virtualSubdirectories);

					//find virtual directories which are not sync
					var virtualFiles = unitOfWork.CyleVelFileRepository.GetAllVirtuals(rootFolder.LocalFolderPath);
					foreach (var virtualFile in virtualFiles)
					{
						// Skips files with no directory, with a directory still on disk, with a
						// directory already marked virtual, or with a directory already collected.
						if (virtualFile.Directory == null ||
							Directory.Exists(virtualFile.Directory.DirectoryName) ||
							virtualFile.Directory.Virtual ||
							removedDirectories.Contains(virtualFile.Directory.DirectoryName))
							continue;

						if (IocContainer.Get<IVirtualFileProtection>().IsVirtualFileProtected(virtualFile))
						{
							// The deleted folder and each of its parents that is missing on disk
							// are collected, and each is scanned without recursion further down.
							removedDirectories.Add(virtualFile.Directory.DirectoryName);

							//Add all parent directories
							foreach (var parentDirectory in GetParentPathsUpToRoot(rootFolder, virtualFile.Directory.DirectoryName))
							{
								if (!Directory.Exists(parentDirectory))
									removedDirectories.Add(parentDirectory);
							}

							var _translationManager = IocContainer.Get<ITranslationManager>();
							try
							{
								var errorString = (string)_translationManager.Translate("Error_LocallyDeleteFolderWithVirtualFiles",
										virtualFile.Directory.DirectoryName);
								Logger.Info(errorString);
								ReCreatingDirectories(virtualFile.Directory.DirectoryName);

								directoryError = new LocalExceptionSynchronizationError(rootFolder,
									new CyleVelCannotDeleteDirectoryException(errorString),
									virtualFile.Directory.DirectoryName, null, "client");
								break;
							}
							catch (Exception e)
							{
								Logger.Error(e.Message);
								Logger.Verbose(e.StackTrace);
								var errorString = (string)_translationManager.Translate("Error_LocallyDeleteFolderWithVirtualFiles",
										virtualFile.Directory.DirectoryName) + " " +
									(string)_translationManager.Translate("Error_ExcludeDirectory");
								Logger.Error(errorString);
								// If recreating fails, the folder is marked virtual and handled as
								// virtual from then on; the change is saved after the loop.
								virtualFile.Directory.Virtual = true;
								unitOfWork.CyleVelDirectoryRepository.Update(virtualFile.Directory);
								directoryError = new LocalExceptionSynchronizationError(rootFolder,
									new CyleVelCannotDeleteDirectoryException(errorString),
									virtualFile.Directory.DirectoryName, null, "client");
								saveChanges = true;
								break;
							}
						}
					}

					if (saveChanges)
						unitOfWork.SaveChanges("GetDirectoriesToSync");

					if (directoryError != null)
						IocContainer.Get<IErrorManager>().AddError(directoryError, true, false);

					// recursive and virtualDirectories are both false, so each collected path adds
					// at most its own record.
					foreach (var removedDirectory in removedDirectories)
					{
						var result = GetDirectoriesToSync(unitOfWork, rootFolder, removedDirectory,
							ignoredDirectoriesOut, ignoredFilesOut, false, false);
						dirsToSync.AddRange(result);
					}
				}
			}
			else
				ignoredDirectoriesOut.Add(ignoreDirectoryPattern);

			return dirsToSync;

		}

		/// <summary>
		/// Creates the folder again, with any missing parent folders.
		/// </summary>
		private void ReCreatingDirectories(string directoryName)
		{
			Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(directoryName);
		}

		/// <summary>
		/// Public entry point. One unit of work covers the whole scan, which starts at the
		/// mapping's local folder when path is null. Pending updates are saved once at the end.
		/// </summary>
		public IList<CyleVelDirectory> GetDirectoriesToSync(FolderMapping rootFolder,
			IList<DirectoryPattern> ignoredDirectoriesOut, IList<FilePattern> ignoredFileOut, string path = null)
		{
			IList<CyleVelDirectory> result;

			// scan recursively from RootFolder for every directory, add missing directories to database
			using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
			{
				var directories = GetDirectoriesToSync(unitOfWork, rootFolder, path ?? rootFolder.LocalFolderPath,
					ignoredDirectoriesOut, ignoredFileOut);

				unitOfWork.SaveChanges("GetDirectoriesToSync");
				result = directories;
			}

			return result;
		}

		/// <summary>
		/// Builds records for the files directly in the folder that are not ignored, then appends
		/// the virtual file records of the folder. ignoredFiles stays null when nothing is ignored.
		/// Existing checksums are reused from the temporary cache first and the database second.
		/// </summary>
		public IList<CyleVelFile> GetFilesToSync(FolderMapping rootFolderMapping,
			CyleVelDirectory directory,
			out List<FilePattern> ignoredFiles)
		{
			var result = new List<CyleVelFile>();
			var ignoreDefinitionSet = IocContainer.Get<IIgnoreDefinitionSet>();

			var dir = new DirectoryInfo(directory.DirectoryName);
			ignoredFiles = null;
			using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
			{
				if (dir.Exists)
				{
					foreach (var file in dir.GetFiles("*", SearchOption.TopDirectoryOnly))
					{
						var ignorePattern = ignoreDefinitionSet.GetIgnoreFilePattern(rootFolderMapping, file.FullName);

						if (ignorePattern == null)
						{
							// A new object each time; the cached and database records are only
							// sources and targets of the checksum.
							var newFile = new CyleVelFile() {FileName = file.Name, Directory = directory};

							var innerCachedFile = FindInTemporaryCache(file.FullName);

							// Any database record with this full name, virtual or not.
							var oxVirtualFile = unitOfWork.CyleVelFileRepository.FindByFullName(file.FullName);

							if (innerCachedFile != null)
							{
								newFile.Checksum = innerCachedFile.Checksum;
								newFile.ChecksumCreatedOn = innerCachedFile.ChecksumCreatedOn;
							}
							else if (oxVirtualFile != null)
							{
								newFile.Checksum = oxVirtualFile.Checksum;
								newFile.ChecksumCreatedOn = oxVirtualFile.ChecksumCreatedOn;
							}

							bool updatedCache = false;

							try
							{
								// If the checksum fails, the file is recorded as an exact,
								// case-sensitive ignore pattern on its remote folder path. It is
								// still returned when an earlier checksum exists, and skipped
								// otherwise.
								updatedCache = IocContainer.Get<IChecksumCreator>().UpdateIfNecessary(newFile);
							}
							catch (Exception e)
							{
								Logger.Error(e.Message);
								Logger.Verbose(e.StackTrace);
								//add as a new ignoredFile
								if (ignoredFiles == null)
									ignoredFiles = new List<FilePattern>();

								ignoredFiles.Add(new FilePattern()
								{
									CaseSensitive = true,
									Name = file.Name,
									Path = LocalPathToRemotePath(rootFolderMapping, directory.DirectoryName),
									Type = PatternType.Exact
								});
								
								if (String.IsNullOrEmpty(newFile.Checksum)) continue;
							}

							// if checksum has been found in cache
							if (innerCachedFile != null & updatedCache)
							{
								innerCachedFile.Checksum = newFile.Checksum;
								innerCachedFile.ChecksumCreatedOn = newFile.ChecksumCreatedOn;
							}

							// if checksum has been found in database
							if (oxVirtualFile != null & updatedCache)
							{
								oxVirtualFile.Checksum = newFile.Checksum;
								oxVirtualFile.ChecksumCreatedOn = newFile.ChecksumCreatedOn;
								unitOfWork.CyleVelFileRepository.Update(oxVirtualFile);
							}

							// A file known to neither source enters the cache, so a later scan
							// finds its checksum before the database holds it.
							if (innerCachedFile == null && oxVirtualFile == null)
								AddToTemporaryCache(newFile);

							result.Add(newFile);
						}
						else
						{
							if (ignoredFiles == null)
								ignoredFiles = new List<FilePattern>();

							ignoredFiles.Add(ignorePattern);
						}
					}

					// Saves the database records updated in the loop above.
					unitOfWork.SaveChanges("GetFilesToSync");
				}

				// Runs even when the folder is missing on disk, so a folder that exists only as
				// virtual still lists its files.
				foreach (var virtualFile in unitOfWork.CyleVelFileRepository.FindVirtual(directory.DirectoryName))
				{
					var ignorePattern = ignoreDefinitionSet.GetIgnoreFilePattern(rootFolderMapping, virtualFile.FullName);

					if (ignorePattern == null)
						result.Add(virtualFile);
					else
					{
						if (ignoredFiles == null)
							ignoredFiles = new List<FilePattern>();

						ignoredFiles.Add(ignorePattern);
					}
				}
			}

			return result;
		}

		private void AddToTemporaryCache(CyleVelFile cyleVelFile)
		{
			_temporaryCache.Add(cyleVelFile);
		}

		/// <summary>
		/// Linear search by FullName; the first match wins, and null is returned when nothing
		/// matches.
		/// </summary>
		private CyleVelFile FindInTemporaryCache(string fullName)
		{
			foreach (var cyleVelFile in _temporaryCache)
			{
				if (cyleVelFile.FullName == fullName)
					return cyleVelFile;
			}

			return null;
		}

		/// <summary>
		/// The only place the cache is emptied; otherwise it grows with each new file.
		/// </summary>
		public void ClearInternalCache()
		{
			_temporaryCache.Clear();
		}

		/// <summary>
		/// Maps a remote path into the mapping's folder, e.g. root "C:\Sync\" and "/a/b" give
		/// "C:\Sync\a\b\". A single "\" is treated as the remote root "/" and gives the root
		/// itself. Throws ArgumentException when the result resolves outside the root, e.g.
		/// "/../x".
		/// </summary>
		public string RemotePathToLocalPath(FolderMapping rootFolder, string remoteDirectoryPath)
		{
			if (remoteDirectoryPath == "\\")
				remoteDirectoryPath = "/";

			if (remoteDirectoryPath.StartsWith("/"))
				remoteDirectoryPath = remoteDirectoryPath.Substring(1);

			// Only one leading slash is stripped and no separator is inserted, so the join relies
			// on LocalFolderPath ending with a separator.
			var localPath = rootFolder.LocalFolderPath + remoteDirectoryPath.Replace('/', Path.DirectorySeparatorChar);

			if (!localPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				localPath += Path.DirectorySeparatorChar;

			if (!IsInsideRoot(rootFolder.LocalFolderPath, localPath))
				throw new ArgumentException("Remote path does not map into the local root", nameof(remoteDirectoryPath));

			return localPath;
		}

		/// <summary>
		/// Both paths go through GetFullPath, which resolves ".." segments, and get a trailing
		/// separator. The comparison is a case-insensitive prefix match, so "C:\SyncOther\" does
		/// not fall inside "C:\Sync\". An empty root stands for the current directory.
		/// </summary>
		private static bool IsInsideRoot(string root, string localPath)
		{
			var separator = Path.DirectorySeparatorChar.ToString();
			var fullRoot = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root);
			if (!fullRoot.EndsWith(separator))
				fullRoot += separator;

			var fullPath = Path.GetFullPath(localPath);
			if (!fullPath.EndsWith(separator))
				fullPath += separator;

			return fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Same mapping as the FolderMapping overload, based on the account's main folder, without
		/// the special case for "\".
		/// </summary>
		public string RemotePathToLocalPath(Account account, string remoteDirectoryPath)
		{
			if (remoteDirectoryPath.StartsWith("/"))
				remoteDirectoryPath = remoteDirectoryPath.Substring(1);

			var localPath = account.MainFolderPath + remoteDirectoryPath.Replace('/', Path.DirectorySeparatorChar);

			if (!localPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				localPath += Path.DirectorySeparatorChar;

			if (!IsInsideRoot(account.MainFolderPath, localPath))
				throw new ArgumentException("Remote path does not map into the local root", nameof(remoteDirectoryPath));

			return localPath;
		}

		/// <summary>
		/// Returns null when no loaded account has this id.
		/// </summary>
		public string RemotePathToLocalPath(string accountId, string remoteDirectoryPath)
		{
			var account = GetAccountById(accountId);

			if (account != null)
				return RemotePathToLocalPath(account, remoteDirectoryPath);

			return null;
		}

		/// <summary>
		/// Reverse mapping, e.g. root "C:\Sync\" and "C:\Sync\a\b\" become "/a\b\", then "/a/b/",
		/// then "/a/b". The root itself, with or without its trailing separator, gives "/". When
		/// the root does not occur in the path, the mapping details are logged and
		/// ArgumentException is thrown.
		/// </summary>
		public string LocalPathToRemotePath(FolderMapping rootFolder, string localPath)
		{
			if (localPath + Path.DirectorySeparatorChar == rootFolder.LocalFolderPath)
				return "/";

			if (localPath.Contains(rootFolder.LocalFolderPath))
			{
				var result = localPath.Replace(rootFolder.LocalFolderPath, "/");
				result = result.Replace(Path.DirectorySeparatorChar, '/');

				if (result.Length > 1 && result.EndsWith("/"))
					result = result.Remove(result.LastIndexOf("/"));

				return result;
			}

			Logger.Error("No local root found in localPath");
			Logger.Error("LocalPath: " + localPath);
			Logger.Error("RemoteFolderID : " + rootFolder.RemoteFolderId);
			Logger.Error("LocalFolderPath: " + rootFolder.LocalFolderPath);
			Logger.Error("RemoteFolderName: " + rootFolder.RemoteFolderName);
			Logger.Error("RemoteServer: " + rootFolder.Account.RemoteServer);
			Logger.Error("ShortDesc: " + rootFolder.ShortDescription);
			Logger.Error(Environment.StackTrace);
			throw new ArgumentException("No local root found in localPath", localPath);
		}

		/// <summary>
		/// Root "C:\Sync\" and path "C:\Sync\a\b\" give "C:\Sync\a\" and then "C:\Sync\". The next
		/// path is "C:\Sync", which no longer contains the root string, so the root is the last
		/// entry. The loop also stops at a drive root.
		/// </summary>
		public List<string> GetParentPathsUpToRoot(FolderMapping rootFolder, string path)
		{
			var result = new List<string>();

			while (path.Contains(rootFolder.LocalFolderPath))
			{
				var _dir = new DirectoryInfo(path);

				if (_dir.Parent == null)
					break;

				result.Add(_dir.Parent.FullName.EndsWith(Path.DirectorySeparatorChar.ToString())
					? _dir.Parent.FullName
					: _dir.Parent.FullName + Path.DirectorySeparatorChar);
				path = _dir.Parent.FullName;
			}

			return result;
		}

		/// <summary>
		/// Returns true when a sync error lies under path and path is not quarantined, or when a
		/// file directly in the folder has an error record, or the folder holds virtual files.
		/// Listing a folder that does not exist throws.
		/// </summary>
		public bool CheckForPartiallySync(string path)
		{
			if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
				path += Path.DirectorySeparatorChar;

			var dirInfo = new DirectoryInfo(path);
			var files = dirInfo.GetFiles();
			var dirs = dirInfo.GetDirectories();

			using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
			{
				// Prefix match on the error's directory after the separator is added. A
				// quarantined path returns false at once, without checking its files.
				if (unitOfWork.CyleVelSynchronizationErrorRepository.GetAll().Any(d => d.Directory.StartsWith(path)))
				{
					if (unitOfWork.CyleVelQuarantineItemRepository.FindByFullName(path) == null)
						return true;

					return false;
				}

				foreach (var file in files)
				{
					var isError = unitOfWork.CyleVelSynchronizationErrorRepository.FindByFullName(file.FullName) != null;

					// The virtual lookup depends only on the folder, so any virtual file there
					// counts once the folder holds at least one real file.
					if(!isError)
						isError = unitOfWork.CyleVelFileRepository.FindVirtual(file.DirectoryName).ToList().Count > 0;

					if (isError)
						return true;
				}

				foreach (var d in dirs)
				{
					CheckDirectory(d.FullName + Path.DirectorySeparatorChar);
				}
			}

			return false;
		}

		/// <summary>
		/// Case-insensitive substring match after a trailing separator is added, so the mapping
		/// root itself counts as inside.
		/// </summary>
		public bool IsInSynchronizedFolder(string itemPath)
		{
			if (!itemPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				itemPath = itemPath + Path.DirectorySeparatorChar;

			foreach (var mapping in Folders)
			{
				if (itemPath.ToUpper().Contains(mapping.LocalFolderPath.ToUpper()))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Exact case-insensitive comparison, so the trailing separator must match the stored path.
		/// </summary>
		public bool IsLocalRootFolder(string directory)
		{
			return Folders.Find(f => string.Equals(f.LocalFolderPath, directory, StringComparison.CurrentCultureIgnoreCase)) != null;
		}

		/// <summary>
		/// Returns the first mapping whose path is a case-insensitive prefix of the item, or null.
		/// When mapping paths overlap, the order of Folders decides.
		/// </summary>
		public FolderMapping GetRootFolderForItem(string filesystemItem)
		{
			foreach (var mapping in Folders)
			{
				if (filesystemItem.ToUpper().StartsWith(mapping.LocalFolderPath.ToUpper()))
					return mapping;
			}

			return null;
		}

		public FolderMapping GetRootFolderForItem(CyleVelFile file)
		{
			return GetRootFolderForItem(file.FullName);
		}

		public FolderMapping GetRootFolderForItem(CyleVelDirectory directory)
		{
			return GetRootFolderForItem(directory.DirectoryName);
		}

		/// <summary>
		/// Both sides are reduced to exactly one trailing backslash before the prefix test, so
		/// "C:\Sync" and "C:\Sync\" match each other, but "C:\SyncOther" does not match "C:\Sync".
		/// </summary>
		public Account GetAccountForItem(string filesystemItem)
		{
			foreach (var mapping in Folders)
			{
				if ((filesystemItem.TrimEnd('\\') + "\\").ToUpper().StartsWith(mapping.LocalFolderPath.TrimEnd('\\').ToUpper() + "\\"))
					return mapping.Account;
			}

			return null;
		}

		public Account GetAccountForItem(CyleVelFile file)
		{
			return GetAccountForItem(file.FullName);
		}

		public Account GetAccount(CyleVelDirectory directory)
		{
			return GetAccountForItem(directory.DirectoryName);
		}

		/// <summary>
		/// Public lookup into the temporary cache; returns null when nothing matches.
		/// </summary>
		public CyleVelFile SearchingTemporaryCache(string fullName)
		{
			return _temporaryCache.Find(x => x.FullName == fullName);
		}

		public Account GetAccountById(string id)
		{
			return Accounts.Find(x => x.Id == id);
		}

		/// <summary>
		/// A path GetFullPath rejects gives DrNoValidDirectory, and an existing folder gives
		/// DrExists. Otherwise the path root is compared case-insensitively with the drive names:
		/// "C:\New\" on a present C: drive gives DrCreateable, and "E:\Sync\" with no E: drive
		/// gives DrNotCreateable.
		/// </summary>
		public DirectoryResult CheckDirectory(string directory)
		{
			try
			{
				Logger.Verbose("Checking directory (" + directory + ")");
				Alphaleonis.Win32.Filesystem.Path.GetFullPath(directory);
			}
			catch (Exception)
			{
				return DirectoryResult.DrNoValidDirectory;
			}


			if (Alphaleonis.Win32.Filesystem.Directory.Exists(directory))
			{
				Logger.Verbose("Directory exists");
				return DirectoryResult.DrExists;
			}

			var dir = new DirectoryInfo(directory);

			var drives = Alphaleonis.Win32.Filesystem.DriveInfo.GetDrives().ToList();

			var drive = Alphaleonis.Win32.Filesystem.Path.GetPathRoot(directory);
			if (drives.Any(x => string.Equals(x.Name, drive, StringComparison.CurrentCultureIgnoreCase)))
			{
				Logger.Verbose("Directory createable");
				return DirectoryResult.DrCreateable;
			}

			Logger.Verbose("Directory not createable");
			return DirectoryResult.DrNotCreateable;
		}

		public void ClearAllTemporaryDownloadFolders()
		{
			ClearTemporaryDownloadFolder(Accounts.ToArray());
		}

		/// <summary>
		/// Deletes the files that GetFiles returns in ".driveDownloads" under each account's main
		/// folder. A file that cannot be deleted is logged and skipped, and a failure for one
		/// account is logged before the next account is tried.
		/// </summary>
		public void ClearTemporaryDownloadFolder(params Account[] accounts)
		{
			foreach (var account in accounts)
			{
				try
				{
					Logger.Verbose("Trying to delete all files in temporary download folder (" + account.ShortDescription + ")...");
					var path = Path.Combine(account.MainFolderPath, ".driveDownloads");

					Logger.Verbose("Temporary download folder is \"" + path + "\"");

					var files = new ZlpDirectoryInfo(path).GetFiles();

					if (files.Length > 0)
					{
						foreach (var _file in files)
						{
							try
							{
								_file.Delete();
							}
							catch (Exception e)
							{
								Logger.Error("Error deleting \"" + _file.FullName + "\": " + e.Message);
								Logger.Verbose(e.StackTrace);
							}
						}
					}
					else
						Logger.Verbose("No files found...");
				}
				catch (Exception e)
				{
					Logger.Error("Error deleting all files in temporary download folder: " + e.Message);
					Logger.Verbose(e.StackTrace);
				}
			}
		}

		/// <summary>
		/// BeginInvoke returns at once, so LockAll, which calls this while holding the lockStreams
		/// lock, does not wait for the user to close the box.
		/// </summary>
		private static void ShowAccountPausedMessage(string message, string caption)
		{
			Application.Current.Dispatcher.BeginInvoke(
				new System.Action(() => MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk)));
		}

		/// <summary>
		/// Collects the active mappings whose folder is missing and shows one message naming them,
		/// joined by ", " when there are several. Dispatcher.Invoke blocks the caller until the box
		/// is closed. Each folder is then recreated and its database records are deleted.
		/// </summary>
		public void CheckRootFolder()
		{
			var missingDirectories = new List<KeyValuePair<string, string>>();
			foreach (var folderMapping in Instance.ActiveFolders)
				if (!Directory.Exists(folderMapping.LocalFolderPath))
				{
					// Only the last path segment is shown, e.g. "C:\Sync\Docs" shows "Docs".
					DirectoryInfo dummy = new DirectoryInfo(folderMapping.LocalFolderPath);
					missingDirectories.Add(new KeyValuePair<string, string>(folderMapping.LocalFolderPath, dummy.Name));
				}
			if (missingDirectories.Count > 0)
			{
				if (missingDirectories.Count > 1)
				{
					var rootFolders = new StringBuilder();
					foreach (var dir in missingDirectories)
						if (rootFolders.Length == 0)
							rootFolders.Append(dir.Value);
						else
							rootFolders.Append(", " + dir.Value);
					Application.Current.Dispatcher.Invoke(
						() => MessageBox.Show(
							string.Format(
									IocContainer
										.Get<ITranslationManager>()
										.Translate("Error_Rootfolders_Missing")
										.ToString(),
									rootFolders),
								IocContainer
									.Get<IConfiguration>()
									.ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Asterisk)
					);
				}
				else
				{
					Application.Current.Dispatcher.Invoke(
						() => MessageBox.Show(
							string.Format(
									IocContainer
										.Get<ITranslationManager>()
										.Translate("Error_Rootfolder_Missing")
										.ToString(),
									missingDirectories[0].Value),
								IocContainer
									.Get<IConfiguration>()
									.ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Asterisk)
					);
				}
				// Errors from recreating a folder are swallowed, and the database cleanup runs
				// whether or not the folder came back; cleanup errors are only logged.
				foreach (var dir in missingDirectories)
				{
					Logger.Verbose("Local folder path does not exist, recreating...");
					try
					{
						Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(dir.Key);
					}
					catch (DirectoryNotFoundException)
					{
					}
					catch (Exception)
					{
					}
					try
					{
						using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
						{
							// cleanup database
							foreach (var parent in unitOfWork.CyleVelDirectoryRepository.FindForDirectory(dir.Key))
							{
								unitOfWork.CyleVelFileRepository.Delete(parent.Files.ToArray());
								unitOfWork.CyleVelDirectoryRepository.Delete(parent);
							}

							unitOfWork.SaveChanges("CheckRootFolder");
						}
					}
					catch (Exception e2)
					{
						Logger.Error("Error deleting database entries for " + dir.Key + " while trying to recreate rootfolder: " + e2.Message);
						Logger.Verbose(e2.StackTrace);
					}
				}
			}
		}
	}
}
