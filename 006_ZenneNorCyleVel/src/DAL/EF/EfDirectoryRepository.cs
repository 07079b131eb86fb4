/*
 * Gives the rest of the program read and write access to the directory records held in the Entity
 * Framework context's Directories set. Queries run against that context and return either
 * materialized lists or single entities. Create, Delete, DeleteAll and Update only change the
 * context's change tracking, so nothing reaches the database until SaveChanges is called on the
 * same context. Every method wraps its work in the same handler, which logs the failure and then
 * throws a plain Exception with a fixed message. FindSubDirectories builds on GetAll and filters
 * in memory instead of in the query.
 */
namespace ZenneNor.CyleVel.DAL.EF
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using Alphaleonis.Win32.Filesystem;

    using ZenneNor.CyleVel.Core.FileSystem;

    /// <summary>
    /// Implements the core directory repository contract over a single EfContext. The class keeps
    /// no state of its own beyond that context, so tracked changes from every method accumulate in
    /// the same place.
    /// </summary>
    public class EfDirectoryRepository : ICyleVelDirectoryRepository
    {
        #region Public Methods and Operators

        /// <summary>
        /// The context is stored without a null check. A null context shows up only on the first
        /// call, as a NullReferenceException that the handler rewraps as a database error.
        /// </summary>
        public EfDirectoryRepository(EfContext ctx)
        {
            this.ctx = ctx;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the whole Directories table into a new list with one query. On an empty table the
        /// result is an empty list, not null.
        /// </summary>
        public IList<CyleVelDirectory> GetAll()
        {
            try
            {
                return this.ctx.Directories.ToList();
            }
            catch (Exception e)
            {
                // The top-level message is logged as an error and everything else at verbose
                // level. The handler descends at most two inner exceptions, so deeper causes are
                // not written to the log.
                Logger.Error("Error getting directory: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose(
                            "Inner exception of inner exception statcktrace: {0}",
                            e.InnerException.InnerException.StackTrace);
                    }
                }

                // The new exception carries only this fixed text and no inner exception, so
                // callers learn the real cause only from the log. Every method below ends the same
                // way, each with its own text.
                throw new Exception("Database error (get all directories)");
            }
        }

        /// <summary>
        /// Returns the stored directories under a local root that have a non-empty
        /// AcknowledgedChecksum. Rows whose checksum is null or empty are left out.
        /// </summary>
        public IList<CyleVelDirectory> FindAcknowledgedForRoot(string localRootPath)
        {
            try
            {
                // The prefix test is plain text with no separator handling. For example, a root of
                // C:\Data also matches C:\Data2\x, which differs from the separator-aware matching
                // in FindForDirectory.
                return
                    this.ctx.Directories.Where(
                        x => x.DirectoryName.StartsWith(localRootPath) && !string.IsNullOrEmpty(x.AcknowledgedChecksum))
                        .ToList();
            }
            catch (Exception e)
            {
                Logger.Error("Error finding directory acknowledged for root: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose(
                            "Inner exception of inner exception statcktrace: {0}",
                            e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (find directory acknowledged by root)");
            }
        }

        public CyleVelDirectory FindById(long id)
        {
            try
            {
                // Find looks first at entities the context already tracks and queries the store
                // only if none has this key. It returns null when no row has the id.
                return this.ctx.Directories.Find(id);
            }
            catch (Exception e)
            {
                Logger.Error("Error finding directory by id: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose(
                            "Inner exception of inner exception statcktrace: {0}",
                            e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (find directory by id)");
            }
        }

        public CyleVelDirectory FindByName(string name)
        {
            try
            {
                // The name is passed to Find as the key value. The lookup therefore goes through
                // the entity's key, not through a query on DirectoryName.
                return this.ctx.Directories.Find(name);
            }
            catch (Exception e)
            {
                Logger.Error("Error finding directory by name: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose(
                            "Inner exception of inner exception statcktrace: {0}",
                            e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (find directory by name)");
            }
        }

        public CyleVelDirectory FindByRemoteName(string localRootPath, string remoteName)
        {
            try
            {
                // Both conditions must hold in the same row. SingleOrDefault returns null when
                // nothing matches, but throws when two or more rows match, and that error reaches
                // the caller rewrapped as a database error.
                return
                    this.ctx.Directories.SingleOrDefault(
                        x => x.DirectoryName.StartsWith(localRootPath) && x.RemoteDirectoryName == remoteName);
            }
            catch (Exception e)
            {
                Logger.Error("Error finding directory by remote name: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose(
                            "Inner exception of inner exception statcktrace: {0}",
                            e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (find directory by remote name)");
            }
        }

        /// <summary>
        /// Returns the directory at a path together with every stored directory beneath it, at any
        /// depth. The path may be written with either separator style.
        /// </summary>
        public IList<CyleVelDirectory> FindForDirectory(string path)
        {
            try
            {
                // Trailing separators are stripped before building the prefixes. For example,
                // C:\A\ becomes C:\A, giving the prefixes C:\A\ and C:\A/; this matches C:\A,
                // C:\A\ and C:\A\B but not C:\AB.
                var trimmed = path.TrimEnd('\\', '/');
                var prefix = trimmed + "\\";
                var altPrefix = trimmed + "/";
                // A null path fails at TrimEnd and is rewrapped below. An empty path gives the
                // prefixes "\" and "/", so it matches empty names and any name that starts with a
                // separator.
                return this.ctx.Directories.Where(x => x.DirectoryName == path || x.DirectoryName == trimmed || x.DirectoryName.StartsWith(prefix) || x.DirectoryName.StartsWith(altPrefix)).ToList();
            }
            catch (Exception e)
            {
                Logger.Error("Error finding for directory: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose(
                            "Inner exception of inner exception statcktrace: {0}",
                            e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (find for directory)");
            }
        }

        public IList<CyleVelDirectory> FindVirtual(string localRootPath)
        {
            try
            {
                // Uses the same plain-text root prefix as the other root queries and keeps only
                // rows whose Virtual flag is true.
                return this.ctx.Directories.Where(
                    x => x.DirectoryName.StartsWith(localRootPath) && x.Virtual).ToList();
            }
            catch (Exception e)
            {
                Logger.Error("Error finding virtual directory: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose(
                            "Inner exception of inner exception statcktrace: {0}",
                            e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (find virtual directory)");
            }
        }

        /// <summary>
        /// The compiler fills callerName with the name of the calling member when the argument is
        /// omitted. The value is only written to the verbose log.
        /// </summary>
        public void Create(CyleVelDirectory directory, [CallerMemberName]string callerName = "")
        {
            try
            {
                Logger.Verbose("Creating directory in database is called from: {0}", callerName);

                // Because this throw sits inside the try, callers never receive the
                // ArgumentNullException itself, only the generic database error. The same holds in
                // Delete and Update.
                if (directory == null)
                {
                    throw new ArgumentNullException("directory");
                }

                // Add only marks the entity as Added. The row is inserted, and any store-generated
                // key assigned, when the context is saved.
                this.ctx.Directories.Add(directory);
                Logger.Verbose("Added directory to database: {0}", directory.DirectoryName);
            }
            catch (Exception e)
            {
                Logger.Error("Error creating directory: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose(
                            "Inner exception of inner exception statcktrace: {0}",
                            e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (create directory)");
            }
        }

        /// <summary>
        /// Marks a directory for deletion and returns the same entity that Remove returns.
        /// </summary>
        public CyleVelDirectory Delete(CyleVelDirectory directory)
        {
            try
            {
                if (directory == null)
                {
                    throw new ArgumentNullException("directory");
                }

                // Attaching first lets a directory loaded by another context, or built by hand
                // with only its key, be removed. Remove works only on entities the context tracks.
                this.ctx.Directories.Attach(directory);
                return this.ctx.Directories.Remove(directory);
            }
            catch (Exception e)
            {
                Logger.Error("Error deleting directory: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose(
                            "Inner exception of inner exception statcktrace: {0}",
                            e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (delete directory)");
            }
        }

        /// <summary>
        /// Stages every stored directory for deletion. The rows are removed only when the context
        /// is saved.
        /// </summary>
        public void DeleteAll()
        {
            try
            {
                // Enumerating the DbSet runs a query over the whole table. The entities it returns
                // are already tracked by this context when they are attached and removed.
                foreach (var directory in this.ctx.Directories)
                {
                    this.ctx.Directories.Attach(directory);
                    this.ctx.Directories.Remove(directory);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error deleting all directories: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose(
                            "Inner exception of inner exception statcktrace: {0}",
                            e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (delete all directories)");
            }
        }

        /// <summary>
        /// Stages a full update of a directory that may not be tracked by this context.
        /// </summary>
        public void Update(CyleVelDirectory directory)
        {
            try
            {
                if (directory == null)
                {
                    throw new ArgumentNullException("directory");
                }

                this.ctx.Directories.Attach(directory);
                // Setting the state to Modified flags every scalar property as changed. On save,
                // the whole row is written from this object, including fields the caller did not
                // touch.
                this.ctx.Entry(directory).State = EntityState.Modified;
            }
            catch (Exception e)
            {
                Logger.Error("Error updating directory: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose(
                            "Inner exception of inner exception statcktrace: {0}",
                            e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (update directory)");
            }
        }

        /// <summary>
        /// Returns every stored directory that lies strictly below the given one, at any depth, not
        /// only its direct children.
        /// </summary>
        public IList<CyleVelDirectory> FindSubDirectories(CyleVelDirectory directory)
        {
            try
            {
                // All rows are loaded and filtered in memory. A failure in GetAll is therefore
                // logged twice: once there, and again here under this method's own message.
                var dirs = this.GetAll();
                // A null directory fails here and is rewrapped. DirectoryInfo.FullName gives a
                // normalized full path, so stored names written in different forms can be
                // compared.
                var inputDir = new DirectoryInfo(directory.DirectoryName);
                var result = new List<CyleVelDirectory>();

                foreach (var dir in dirs)
                {
                    var childDir = new DirectoryInfo(dir.DirectoryName);

                    // The input itself is excluded by the inequality. Exactly one separator is
                    // appended after trimming, so for C:\A the test prefix is C:\A\: C:\A\B\C
                    // matches, while C:\AB does not. Both comparisons are case-sensitive.
                    if (childDir.FullName != inputDir.FullName
                        && childDir.FullName.StartsWith(
                            inputDir.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                    {
                        result.Add(dir);
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                Logger.Error("Error finding subdirectories: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose(
                            "Inner exception of inner exception statcktrace: {0}",
                            e.InnerException.InnerException.StackTrace);
                    }
                }

                throw new Exception("Database error (find sybdirectories)");
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// This is the single context behind every query and staged change in the repository.
        /// Whoever supplies it also decides when its changes are saved.
        /// </summary>
        private readonly EfContext ctx;

        #endregion
    }
}
