/*
 * Represents synchronization errors as objects that pair a persisted error record
 * (CyleVelSynchronizationErrorData) with the folder mapping or account it belongs to, and with the
 * remote error, local exception or login exception behind it. Each concrete subclass fills in the
 * record's message, path, creator and owner ids in its constructor, and implements MatchValue so
 * callers can test an error against a code or a piece of text. The static resolver deletes such
 * records through one unit of work. It then removes stale file, directory and quarantine rows and
 * resets directory checksum timestamps. It saves once at the end, and only if at least one
 * deletion succeeded.
 */
using System;
using System.Linq;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax.Common;

namespace ZenneNor.CyleVel.Core.Error
{
    /// <summary>
    /// Used for remote exception details
    /// </summary>
    public class RemoteSynchronizationError : AbstractSynchronizationError
    {
        /// <summary>
        /// Exposed through RemoteError, and its Code is what MatchValue compares against.
        /// </summary>
        private readonly OXError remoteError;

        /// <summary>
        /// rootFolder, its Account and remoteError must all be non-null, because the record reads
        /// rootFolder.Account.Id and remoteError.GetErrorMessage() before the base constructor
        /// runs. CreatedOn is local time, not UTC.
        /// </summary>
        public RemoteSynchronizationError(FolderMapping rootFolder, OXError remoteError, string directory, string filename, string createdBy = "client")
            : base(rootFolder, new CyleVelSynchronizationErrorData
            {
                CreatedBy = createdBy,
                CreatedOn = System.DateTime.Now,
                Message = remoteError.GetErrorMessage(),
                Directory = directory,
                FileName = filename,
                AccountId = rootFolder.Account.Id,
                FolderMappingId = rootFolder.Id
            })
        {
            this.remoteError = remoteError;
        }

        /// <summary>
        /// Wraps a record that already exists instead of building a new one, and can only be
        /// reached from inside this class.
        /// </summary>
        private RemoteSynchronizationError(FolderMapping rootFolder, CyleVelSynchronizationErrorData errorData, OXError remoteError)
            : base(rootFolder, errorData)
        {
            this.remoteError = remoteError;
        }

        public OXError RemoteError
        {
            get
            {
                return remoteError;
            }
        }

        public override bool MatchValue(object matchValue)
        {
            // Requires an exact string match on the error code, and a null matchValue yields
            // false. For example, the integer 42 matches only when Code is "42", and "4" does not
            // match it.
            return matchValue != null && matchValue.ToString() == this.remoteError.Code;
        }
    }

    /// <summary>
    /// Used for local exception details
    /// </summary>
    public class LocalExceptionSynchronizationError : AbstractSynchronizationError
    {
        private readonly Exception localException;

        /// <summary>
        /// Same record layout as the remote variant, but the message comes from the exception's
        /// Message, and inner exception messages are not included.
        /// </summary>
        public LocalExceptionSynchronizationError(FolderMapping rootFolder, Exception localException, string directory, string filename, string createdBy = "client")
            : base(rootFolder, new CyleVelSynchronizationErrorData
            {
                CreatedBy = createdBy,
                CreatedOn = System.DateTime.Now,
                Message = localException.Message,
                Directory = directory,
                FileName = filename,
                AccountId = rootFolder.Account.Id,
                FolderMappingId = rootFolder.Id
            })
        {
            this.localException = localException;
        }

        /// <summary>
        /// Keeps the supplied record as it is, so its message and path are not taken from
        /// localException.
        /// </summary>
        public LocalExceptionSynchronizationError(FolderMapping rootFolder, Exception localException, CyleVelSynchronizationErrorData errorData)
            : base(rootFolder, errorData)
        {
            this.localException = localException;
        }

        public Exception LocalException
        {
            get
            {
                return localException;
            }
        }

        public override bool MatchValue(object matchValue)
        {
            // Matches on a substring of the exception's full ToString(), which covers the type
            // name, the message and the stack trace. So a method name or a fragment of a message
            // is enough. matchValue must be non-null here, because ToString is called on it
            // directly.
            if (this.localException.ToString().Contains(matchValue.ToString()))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Gives long-polling failures their own type. Its record is built by the parent constructors,
    /// and it uses the same substring matching.
    /// </summary>
    internal class LongPollingErrorSynchronizationError : LocalExceptionSynchronizationError
    {
        private readonly Exception localException;

        public LongPollingErrorSynchronizationError(FolderMapping rootFolder, Exception localException, string directory, string filename, string createdBy = "client")
            : base(rootFolder, localException, directory, filename, createdBy)
        {
            this.localException = localException;
        }

        public LongPollingErrorSynchronizationError(FolderMapping rootFolder, Exception localException, CyleVelSynchronizationErrorData errorData)
            : base(rootFolder, localException, errorData)
        {
            this.localException = localException;
        }

        public override bool MatchValue(object matchValue)
        {
            if (this.localException.ToString().Contains(matchValue.ToString()))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Records a login failure against either a folder mapping or an account alone. Directory is
    /// the platform separator character, and FileName is left unset.
    /// </summary>
    internal class LoginError : AbstractSynchronizationError
    {
        private readonly Exception loginException;

        public LoginError(FolderMapping rootFolder, Exception loginException)
            : base(rootFolder, new CyleVelSynchronizationErrorData
            {
                CreatedBy = "client",
                CreatedOn = System.DateTime.Now,
                Message = loginException.Message,
                Directory = Path.DirectorySeparatorChar.ToString(),
                AccountId = rootFolder.Account.Id,
                FolderMappingId = rootFolder.Id
            })
        {
            this.loginException = loginException;
        }

        /// <summary>
        /// Builds a record that has no folder mapping, so FolderMappingId is null and the base
        /// RootFolder stays null.
        /// </summary>
        public LoginError(Account account, Exception loginException)
            : base(account, new CyleVelSynchronizationErrorData
            {
                CreatedBy = "client",
                CreatedOn = System.DateTime.Now,
                Message = loginException.Message,
                Directory = Path.DirectorySeparatorChar.ToString(),
                AccountId = account.Id,
                FolderMappingId = null
            })
        {
            this.loginException = loginException;
        }

        public Exception LoginException
        {
            get
            {
                return loginException;
            }
        }

        public override bool MatchValue(object matchValue)
        {
            // Uses the same substring-over-ToString rule as the local exception errors, and needs
            // a non-null matchValue.
            if (this.LoginException.ToString().Contains(matchValue.ToString()))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Holds the error record and its owners, and they are fixed at construction. Account is always
    /// set, while RootFolder is null for account-level errors.
    /// </summary>
    public abstract class AbstractSynchronizationError
    {
        private readonly CyleVelSynchronizationErrorData _errorData;
        private readonly FolderMapping _rootFolder;
        private readonly Account _account;

        /// <summary>
        /// Lets each subclass decide how a caller-supplied value identifies this error: by exact
        /// code for remote errors, and by substring for exceptions.
        /// </summary>
        public abstract bool MatchValue(object matchValue);


        protected AbstractSynchronizationError(FolderMapping rootFolder, CyleVelSynchronizationErrorData errorData)
        {
            this._rootFolder = rootFolder;
            this._errorData = errorData;
            // Takes the account from the mapping, so rootFolder must not be null.
            _account = rootFolder.Account;
        }

        protected AbstractSynchronizationError(Account account, CyleVelSynchronizationErrorData errorData)
        {
            // Callers that read RootFolder have to allow for null on errors built through this
            // path.
            _rootFolder = null;
            this._errorData = errorData;
            _account = account;
        }

        public CyleVelSynchronizationErrorData ErrorData
        {
            get
            {
                return this._errorData;
            }
        }

        public FolderMapping RootFolder
        {
            get
            {
                return this._rootFolder;
            }
        }

        public Account Account
        {
            get
            {
                return _account;
            }
        }

        /// <summary>
        /// A mutable flag that defaults to false and is not part of the persisted record.
        /// </summary>
        public bool ContinueSync { get; set; }
    }

    public static class CyleVelSynchronizationErrorResolver
    {
        /// <summary>
        /// Handles each record on its own, so one failure does not stop the rest. An empty call
        /// deletes nothing and saves nothing.
        /// </summary>
        public static void Resolve(params CyleVelSynchronizationErrorData[] errorsData)
        {
            // Every deletion and update goes through this single unit of work, which is disposed
            // when the method ends.
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                bool errorFound = false;
                foreach (var errorData in errorsData)
                {
                    try
                    {
                        unitOfWork.CyleVelSynchronizationErrorRepository.Delete(errorData);
                        // Set only after a delete has returned without throwing, so that
                        // SaveChanges runs only when there is something committed to persist.
                        errorFound = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error deleting error from database: {0}", ex.Message);
                        Logger.Verbose(ex.StackTrace);
                        // Skips cleanup for a record whose deletion failed, so related rows stay
                        // as they are.
                        continue;
                    }

                    try
                    {
                        // Leaves out the root paths "/" and "/\\", so no file, directory or
                        // quarantine lookups run for them.
                        if (errorData.FullPath != "/" && errorData.FullPath != "/\\")
                        {
                            // First treats the path as a file. If a file row exists, its
                            // directory's checksum timestamp is reset, and the row is dropped when
                            // the file is gone from disk.
                            CyleVelFile errorFile = unitOfWork.CyleVelFileRepository.FindByFullName(errorData.FullPath);
                            if (errorFile != null)
                            {
                                CyleVelDirectory errorDirectory = errorFile.Directory;
                                if (errorDirectory != null)
                                {
                                    errorDirectory.ChecksumCreatedOn = DateTime.MinValue;
                                    unitOfWork.CyleVelDirectoryRepository.Update(errorDirectory);
                                }

                                // This File comes from Alphaleonis.Win32.Filesystem, not
                                // System.IO, because of the using directive.
                                if (!File.Exists(errorFile.FullName))
                                {
                                    unitOfWork.CyleVelFileRepository.Delete(errorFile);
                                }
                            }
                            else
                            {
                                // Falls back to treating the path as a directory, and removes the
                                // row only if the directory no longer exists on disk.
                                CyleVelDirectory errorDirectory = unitOfWork.CyleVelDirectoryRepository.FindByName(errorData.FullPath);
                                if (errorDirectory != null)
                                {
                                    if (!Directory.Exists(errorDirectory.DirectoryName))
                                    {
                                        unitOfWork.CyleVelDirectoryRepository.Delete(errorDirectory);
                                    }
                                }
                            }

                            // Runs whichever branch matched above. A quarantined item at the same
                            // path is removed, and its directory's checksum timestamp is reset.
                            CyleVelQuarantineItem quarantineItem = unitOfWork.CyleVelQuarantineItemRepository.FindByFullName(errorData.FullPath);
                            if (quarantineItem != null)
                            {
                                unitOfWork.CyleVelQuarantineItemRepository.Delete(quarantineItem);
                                CyleVelDirectory errorDirectory = unitOfWork.CyleVelDirectoryRepository.FindByName(quarantineItem.Directory);
                                if (errorDirectory != null)
                                {
                                    errorDirectory.ChecksumCreatedOn = DateTime.MinValue;
                                    unitOfWork.CyleVelDirectoryRepository.Update(errorDirectory);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A cleanup failure is only logged. The record's deletion still counts, so
                        // it is saved together with any updates made before the exception.
                        Logger.Error("Error resolving error in database: {0}", ex.Message);
                        Logger.Verbose(ex.StackTrace);
                    }
                }

                if (errorFound)
                {
                    // Commits all successful deletions and cleanups from this call together.
                    unitOfWork.SaveChanges("Resolve");
                }
            }
        }
    }
}
