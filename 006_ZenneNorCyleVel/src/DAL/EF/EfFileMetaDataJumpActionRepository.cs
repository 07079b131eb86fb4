/*
 * Looks up, stages and removes file jump-action entities in the shared EF context, keyed by a file
 * name plus a directory path that ends in a backslash. FindByFullName splits a full path into
 * those two parts and tries Alphaleonis path parsing first. It falls back to plain string
 * splitting when the path is too long. Add, Delete and DeleteAll only change tracked state and
 * never save, and like FindByFullName they log failures and rethrow them as a plain Exception with
 * a fixed message. DeleteForDirectory removes every row whose directory starts with the given
 * name.
 */
using ZenneNor.CyleVel.Core.FileSystem;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenneNor.CyleVel.DAL.EF
{
    internal class EfFileMetaDataJumpActionRepository : ICyleVelFileMetaDataJumpActionRepository
    {
        /// <summary>
        /// Shared with the caller. Pending adds and removals become visible to the database only
        /// when the owner saves this context.
        /// </summary>
        private readonly EfContext context;

        public EfFileMetaDataJumpActionRepository(EfContext context)
        {
            this.context = context;
        }

        public List<CyleVelFileMetaDataJumpAction> FindByFullName(string fullName)
        {
            // This check is outside the try, so a null fullName throws NullReferenceException
            // unwrapped. A name without any backslash returns null rather than an empty list, so
            // callers must handle both null and empty results.
            if (fullName.Contains("\\"))
            {
                try
                {
                    string name;
                    string path;
                    
                    //cut the filename part out of the fullname and compare it with the jumpAction-Database (filename->directory)
                    try
                    {
                        // Example: C:\data\report.txt gives name report.txt and path C:\data\. The
                        // path keeps its trailing backslash because the substring length is the
                        // index of the last separator plus one.
                        Alphaleonis.Win32.Filesystem.DirectoryInfo di = new Alphaleonis.Win32.Filesystem.DirectoryInfo(fullName);
                        name = di.Name;
                        path = di.FullName.Substring(0, di.FullName.LastIndexOf(@"\", StringComparison.Ordinal) + 1);
                    }
                    catch (System.IO.PathTooLongException)
                    {
                        // The fallback applies the same split to the raw string without going
                        // through DirectoryInfo. For C:\data\report.txt it also yields C:\data\
                        // and report.txt, and an input ending in a backslash yields an empty name.
                        path = fullName.Substring(0, fullName.LastIndexOf(@"\", StringComparison.Ordinal) + 1);
                        name = fullName.Substring(fullName.LastIndexOf(@"\", StringComparison.Ordinal) + 1, fullName.Length - fullName.LastIndexOf(@"\", StringComparison.Ordinal) - 1);
                    }
                   
                    
                    // Both columns must match exactly, so a stored DirectoryName must include its
                    // trailing backslash to be found.
                    return context.FileMetaDataJumpActions.Where(x => x.FileName == name && x.DirectoryName == path).ToList();
                }
                catch (Exception ex)
                {
                    Logger.Error("Error finding file metadata jumpactions by full name: {0}", ex.Message);
                    Logger.Verbose(ex.StackTrace); if (ex.InnerException != null)
                    {
                        Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                        Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                        if (ex.InnerException.InnerException != null)
                        {
                            Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                            Logger.Verbose("Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace);
                        }
                    }

                    // The message is fixed and the original exception is not attached, so the
                    // details survive only in the log.
                    throw new Exception("Database error (find file metadata jumpactions by full name)");
                }
            }
            else
            {
                return null;
            }
        }

        public void Add(params CyleVelFileMetaDataJumpAction[] jumpActions)
        {
            try
            {
                // A null array is caught by the handler below and reported as the generic database
                // error. Add only marks each entity as added.
                if (jumpActions == null)
                {
                    throw new ArgumentNullException("jumpActions");
                }

                foreach (CyleVelFileMetaDataJumpAction jumpAction in jumpActions)
                {
                    context.FileMetaDataJumpActions.Add(jumpAction);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error adding file metadata jumpaction: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace); if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (add file metadata jumpaction)");
            }
        }

        public void Delete(params CyleVelFileMetaDataJumpAction[] jumpActions)
        {
            try
            {
                if (jumpActions == null)
                {
                    throw new ArgumentNullException("jumpActions");
                }

                foreach (CyleVelFileMetaDataJumpAction jumpAction in jumpActions)
                {
                    // Attach puts a detached instance into the unchanged state so Remove can mark
                    // it deleted. It throws if the context already tracks another instance with
                    // the same key.
                    context.FileMetaDataJumpActions.Attach(jumpAction);
                    context.FileMetaDataJumpActions.Remove(jumpAction);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error deleting file metadata jumpaction: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace); if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (delete file metadata jumpaction)");
            }
        }

        public void DeleteAll()
        {
            try
            {
                // Enumerating the set queries every stored file jump action. Each loaded entity is
                // already tracked and is marked for deletion.
                foreach (CyleVelFileMetaDataJumpAction jumpAction in context.FileMetaDataJumpActions)
                {
                    context.FileMetaDataJumpActions.Attach(jumpAction);
                    context.FileMetaDataJumpActions.Remove(jumpAction);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error deleting all file metadata jumpactions: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace); if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (delete all file metadata jumpactions)");
            }
        }

        public void DeleteForDirectory(CyleVelDirectory directory)
        {
            // The prefix match also removes entries in subdirectories. With C:\data\ it removes
            // rows under C:\data\ and C:\data\sub\, and without the trailing backslash C:\data
            // would also match C:\database\. ToList loads all matches before any is removed. There
            // is no try block, so errors propagate unwrapped.
            foreach (var jumpAction in context.FileMetaDataJumpActions.Where(x => x.DirectoryName.StartsWith(directory.DirectoryName)).ToList())
            {
                context.FileMetaDataJumpActions.Attach(jumpAction);
                context.FileMetaDataJumpActions.Remove(jumpAction);

            }
        }
    }
}
