/*
 * Repository over the EF context's SynchronizationErrors set. Each method runs inside a try/catch
 * that logs the message and stack trace, plus up to two levels of inner exceptions, and then
 * throws a plain Exception with a fixed message. Create, Delete and Update change only tracked
 * state in the context and never call SaveChanges, so nothing reaches the database until the owner
 * of the context saves. Queries are materialised with ToList inside the try, so database errors
 * surface here rather than while the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZenneNor.CyleVel.Core.Error;

namespace ZenneNor.CyleVel.DAL.EF
{
    public class EfSynchronizationErrorRepostiory : ICyleVelSynchronizationErrorRepostiory
    {
        /// <summary>
        /// Shared context from the constructor; its lifetime and saving belong to the caller.
        /// </summary>
        private readonly EfContext context;

        public EfSynchronizationErrorRepostiory(EfContext context)
        {
            this.context = context;
        }

        public IEnumerable<CyleVelSynchronizationErrorData> GetAll()
        {
            try
            {
                return context.SynchronizationErrors.ToList<CyleVelSynchronizationErrorData>();
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting all sync errors: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if(ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace);
                    }
                }

                // The new exception does not wrap ex, so the original details exist only in the
                // log.
                throw new Exception("Database error (get all sync errors)");
            }
        }

        public void Create(CyleVelSynchronizationErrorData errorData)
        {
            try
            {
                // This ArgumentNullException is thrown inside the try, so it is caught, logged and
                // replaced by the generic "Database error" exception like any other failure.
                if (errorData == null)
                {
                    throw new ArgumentNullException("errorData");
                }

                // Add marks the entity as Added; the row is inserted only when the context is
                // saved.
                context.SynchronizationErrors.Add(errorData);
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
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace);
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

                // Attach lets a detached instance be removed, but it throws if another instance
                // with the same key is already tracked, which ends in the generic exception.
                context.SynchronizationErrors.Attach(errorData);
                context.SynchronizationErrors.Remove(errorData);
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
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace);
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

                context.SynchronizationErrors.Attach(errorData);
                // Marking the whole entry Modified makes EF write every mapped property on save,
                // not only changed ones.
                context.Entry<CyleVelSynchronizationErrorData>(errorData).State = System.Data.Entity.EntityState.Modified;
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
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (update sync error)");
            }
        }

        public CyleVelSynchronizationErrorData FindByFullName(string fullName)
        {
            try
            {
                // An empty string is rejected as well and, like null, ends in the generic
                // exception.
                if (string.IsNullOrEmpty(fullName))
                {
                    throw new ArgumentNullException("fullName");
                }

                // The match concatenates Directory and FileName with no separator, so Directory
                // "C:\a\" and FileName "b.txt" match "C:\a\b.txt" only when Directory already ends
                // with a backslash. With several matches, the first row in database order is
                // returned.
                List<CyleVelSynchronizationErrorData> result = context.SynchronizationErrors.Where(e => e.Directory + e.FileName == fullName).ToList();
                return result.Count > 0 ? result[0] : null;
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
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find sync error by full name)");
            }
        }

        public IEnumerable<CyleVelSynchronizationErrorData> FindByDirectory(string directory)
        {
            try
            {
                // Exact string comparison on Directory; an empty list comes back when nothing
                // matches.
                return context.SynchronizationErrors.Where(e => e.Directory == directory).ToList();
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
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find sync error by directory)");
            }
        }
    }
}
