/*
 * Reads and stages changes to stored synchronization error records through an Entity Framework
 * context, and looks them up by full name, folder, account, login-error marker, error class and
 * folder ancestry. Create, Update and Delete only change what the context tracks, so nothing is
 * written until the context's SaveChanges runs elsewhere. Most methods share one handler: they log
 * the message at Error, log the stack traces of the exception and of up to two nested inner
 * exceptions at Verbose, and then throw a new Exception with fixed text. FindByAccount, the
 * login-error helpers and IsRootOrParentOfError have no handler of their own.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;


namespace ZenneNor.CyleVel.DAL.EF
{
    public class EfSynchronizationErrorRepository : ICyleVelSynchronizationErrorRepository
    {
        /// <summary>
        /// All queries and staged changes here go through this context, and records returned by its
        /// queries stay tracked by it.
        /// </summary>
        private readonly EfContext _context;

        public EfSynchronizationErrorRepository(EfContext context)
        {
            _context = context;
        }

        public IEnumerable<CyleVelSynchronizationErrorData> GetAll()
        {
            try
            {
                // ToList runs the query immediately, inside the try, so database failures are
                // caught here rather than when the caller enumerates the result.
                return _context.SynchronizationErrors.ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting all sync errors: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);
                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception stacktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                // The replacement exception carries no inner exception, so the original message,
                // stack traces and nested causes are kept only in the log lines above.
                throw new Exception("Database error (get all sync errors)");
            }
        }

        public void Create(CyleVelSynchronizationErrorData errorData)
        {
            try
            {
                // The null check sits inside the try, so a null argument is logged and reaches the
                // caller as the generic database-error Exception, not as ArgumentNullException.
                if (errorData == null)
                {
                    throw new ArgumentNullException("errorData");
                }
                // Add only marks the record for insertion; the row is inserted when the context is
                // saved.
                _context.SynchronizationErrors.Add(errorData);
            }
            catch (Exception ex)
            {
                Logger.Error("Error creating sync error: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);
                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception stacktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (create sync error)");
            }
        }

        public void Delete(CyleVelSynchronizationErrorData errorData)
        {
            try
            {
                if (errorData == null)
                {
                    throw new ArgumentNullException("errorData");
                }
                // Attach makes a record that was built by the caller or loaded elsewhere tracked
                // by this context, because Remove accepts only tracked entities; the deletion then
                // waits for a save.
                _context.SynchronizationErrors.Attach(errorData);
                _context.SynchronizationErrors.Remove(errorData);
            }
            catch (Exception ex)
            {
                Logger.Error("Error deleting sync error: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);
                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception stacktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (delete sync error)");
            }
        }

        public void Update(CyleVelSynchronizationErrorData errorData)
        {
            try
            {
                if (errorData == null)
                {
                    throw new ArgumentNullException("errorData");
                }
                // Attaching the record and then setting its state to Modified makes a save write
                // all of its properties without reading the row first.
                _context.SynchronizationErrors.Attach(errorData);
                _context.Entry(errorData).State = EntityState.Modified;
            }
            catch (Exception ex)
            {
                Logger.Error("Error updating sync error: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);
                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception stacktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (update sync error)");
            }
        }

        public CyleVelSynchronizationErrorData FindByFullName(string fullName)
        {
            try
            {
                // Empty names are rejected as well as null ones, and both reach the caller through
                // the handler as the generic Exception.
                if (string.IsNullOrEmpty(fullName))
                {
                    throw new ArgumentNullException("fullName");
                }

                // The key is Directory and FileName joined with nothing between them, so Directory
                // "C:\Docs\" with FileName "a.txt" matches fullName "C:\Docs\a.txt".
                var errors = _context.SynchronizationErrors
                    .Where(e => e.Directory + e.FileName == fullName).ToList();

                // When several rows match, only the first one the query returns is used; when none
                // match, the result is null.
                if (errors.Count > 0)
                {
                    return errors[0];
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error("Error finding by full name sync error: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);
                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception stacktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find sync error by full name)");
            }
        }

        public IEnumerable<CyleVelSynchronizationErrorData> FindByDirectory(string directory)
        {
            try
            {
                // stored with one trailing separator; a folder path that ends with one already gets no second
                directory = directory.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                // For example, "C:\Docs", "C:\Docs\" and "C:\Docs\\" all become "C:\Docs\". A null
                // directory fails in TrimEnd and ends in the handler. Only records whose Directory
                // equals this string are returned, not records in subfolders.
                var errors = _context.SynchronizationErrors.Where(e =>
                                                e.Directory == directory).ToList();
                return errors;
            }
            catch (Exception ex)
            {
                Logger.Error("Error finding by directory sync error: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);
                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception stacktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find sync error by directory)");
            }
        }

        public IEnumerable<CyleVelSynchronizationErrorData> FindByAccount(string accountId)
        {
            // Without a handler, query and database errors reach the caller unchanged. The filter
            // runs in the database, and ToList materializes the result.
            var errors = _context.SynchronizationErrors.Where(e =>
                                                e.AccountId == accountId).ToList();
            return errors;
        }

        public IEnumerable<CyleVelSynchronizationErrorData> GetAllLoginErrorsForAccount(string accountId)
        {
            var errors = new List<CyleVelSynchronizationErrorData>();
            var accountErrors = FindByAccount(accountId);

            foreach (var error in accountErrors)
            {
                // Login errors are picked out in memory by a marker code in the message text,
                // after all of the account's errors have been loaded.
                if (error.Message.Contains("LGI-0006"))
                {
                    errors.Add(error);
                }
            }
            return errors.ToArray();
        }

        public bool LoginErrorsForAccount(string accountId)
        {
            // Returns true when the account has at least one login error. The matching records are
            // loaded rather than counted in the database.
            return GetAllLoginErrorsForAccount(accountId).ToList().Count > 0;
        }

        public void DeleteAllLoginErrorsForAccount(string accountId)
        {
            // Each Delete only stages a removal, so the records stay in the database until the
            // context is saved. An account without login errors changes nothing.
            var loginErrors = GetAllLoginErrorsForAccount(accountId);
            foreach (var error in loginErrors)
            {
                Delete(error);
            }
        }

        public bool IsRootOrParentOfError(string path)
        {
            // Every stored error is enumerated straight from the context, and the root folder
            // mapping for its FullPath is looked up. Errors under no mapped root are skipped.
            foreach (CyleVelSynchronizationErrorData data in _context.SynchronizationErrors)
            {
                FolderMapping rootfolder = DirectoryManager.Instance.GetRootFolderForItem(data.FullPath);
                if (rootfolder != null)
                {
                    List<string> parents = DirectoryManager.Instance.GetParentPathsUpToRoot(
                        rootfolder, data.FullPath);
                    // This is a substring test on path with a backslash appended, so "C:\Sync\A"
                    // matches the parent "C:\Sync\A\B\" but not "C:\Sync\AB\". The first match
                    // ends the search with true.
                    if (parents != null && parents.Any(x => x.Contains(path + "\\")))
                        return true;
                }
            }
            return false;
        }

        public IEnumerable<CyleVelSynchronizationErrorData> GetAllHttpProtocolErrorsForAccount(string accountId)
        {
            // GetAll loads every record, and the filters on account and on the two error-class
            // names then run in memory.
            return GetAll().Where(e => e.AccountId == accountId && (e.ErrorClass == "HttpProtocolSynchronizationError" || e.ErrorClass == "HttpProtocolSynchronizationWithoutResponseError"));
        }
    }
}
