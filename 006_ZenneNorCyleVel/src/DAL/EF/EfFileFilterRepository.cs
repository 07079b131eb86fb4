/*
 * Persists file filters through an Entity Framework context, reading from and changing its
 * IgnoredFiles set. None of these methods saves: Create, Delete and Update only change what the
 * context tracks, so their changes reach the database when the shared context is saved. Every
 * method wraps its work the same way: on failure it logs the message at Error level, then stack
 * traces for up to two levels of inner exceptions at Verbose level, and throws a plain Exception
 * with a fixed message, so the original details survive only in the log.
 */
namespace ZenneNor.CyleVel.DAL.EF {
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    using ZenneNor.CyleVel.Core.FileSystem;

    internal class EfFileFilterRepository : ICyleVelFileFilterRepository {
        /// <summary>
        /// All operations share this one context, so their tracked changes are saved together when
        /// the context is saved.
        /// </summary>
        private readonly EfContext context;

        public EfFileFilterRepository(EfContext context) {
            this.context = context;
        }

        public IList<CyleVelFileFilter> GetAll() {
            try {
                // ToList runs the query right away inside the try, so database errors are caught
                // and logged here rather than later when the caller enumerates the result.
                return this.context.IgnoredFiles.ToList();
            }
            catch (Exception e) {
                Logger.Error("Error getting all file filter: {0}", e.Message);
                Logger.Verbose(e.StackTrace);

                if (e.InnerException != null) {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);

                    if (e.InnerException.InnerException != null) {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (get all file filter)");
            }
        }

        public void Create(CyleVelFileFilter fileFilter) {
            try {
                if (fileFilter == null) {
                    // This is thrown inside the try, so the caller never sees
                    // ArgumentNullException; it is logged and replaced by the generic database
                    // error below.
                    throw new ArgumentNullException("fileFilter");
                }

                // This only marks the entity as Added; no row is inserted until the context is
                // saved.
                this.context.IgnoredFiles.Add(fileFilter);
            }
            catch (Exception e) {
                Logger.Error("Error creating file filter: {0}", e.Message);
                Logger.Verbose(e.StackTrace);

                if (e.InnerException != null) {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);

                    if (e.InnerException.InnerException != null) {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (create file filter)");
            }
        }

        public void Delete(CyleVelFileFilter fileFilter) {
            try {
                if (fileFilter == null) {
                    throw new ArgumentNullException("fileFilter");
                }

                // Attaching first lets Remove work on a detached instance, marking it Deleted
                // without loading it from the database. Attach fails if the context already tracks
                // a different instance with the same key.
                this.context.IgnoredFiles.Attach(fileFilter);
                this.context.IgnoredFiles.Remove(fileFilter);
            }
            catch (Exception e) {
                Logger.Error("Error deleting file filter: {0}", e.Message);
                Logger.Verbose(e.StackTrace);

                if (e.InnerException != null) {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);

                    if (e.InnerException.InnerException != null) {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (delete file filter)");
            }
        }

        public void Update(CyleVelFileFilter fileFilter) {
            try {
                if (fileFilter == null) {
                    throw new ArgumentNullException("fileFilter");
                }

                this.context.IgnoredFiles.Attach(fileFilter);
                // Setting Modified flags every property of the attached entity, so saving writes
                // the whole object, not just the changed fields.
                this.context.Entry(fileFilter).State = EntityState.Modified;
            }
            catch (Exception e) {
                Logger.Error("Error updating file filter: {0}", e.Message);
                Logger.Verbose(e.StackTrace);

                if (e.InnerException != null) {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);

                    if (e.InnerException.InnerException != null) {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (update file filter)");
            }
        }
    }
}
