/*
 * Reads and stages changes to the file records kept in an Entity Framework 6 context. It answers
 * queries by local directory, root-folder prefix, name, remote path, checksum, recency and a
 * virtual flag. Every query ends in ToList, so rows are fetched inside the method's own try block
 * and the caller gets a materialized list rather than a deferred query. Create, Update, Delete and
 * DeleteAll only change tracking state in the shared context, and nothing here calls SaveChanges,
 * so those changes reach the database only when SaveChanges is later called on that same context.
 * Each method turns any failure into a plain Exception with a fixed message after logging the
 * message, the stack trace and up to two levels of inner exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.Error.Exceptions;
using ZenneNor.CyleVel.Core.FileSystem;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace ZenneNor.CyleVel.DAL.EF
{
    /// <summary>
    /// Query results are not requested with AsNoTracking, so the entities returned here stay
    /// tracked by the same context that Update, Delete and DeleteAll later work on.
    /// </summary>
    public class EfFileRepository : ICyleVelFileRepository
    {
        /// <summary>
        /// Supplied from outside and shared: this class neither creates nor disposes it, and every
        /// change staged by the write methods stays pending in it until it is saved.
        /// </summary>
        private readonly EfContext context;

        public EfFileRepository(EfContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Returns every file whose DirectoryName starts with localRootFolder, so files in nested
        /// subfolders are included. This is a plain string prefix test, not a path-segment test: a
        /// root of C:\Sync matches both C:\Sync\a\ and C:\Sync2\, while C:\Sync\ with its trailing
        /// backslash matches only the first.
        /// </summary>
        public IEnumerable<CyleVelFile> GetAll(string localRootFolder)
        {
            try
            {
                // ToList forces the query to run here; a deferred IQueryable would instead fail
                // later, when the caller enumerates it, outside this catch.
                return context.Files.Where(x => x.DirectoryName.StartsWith(localRootFolder)).ToList();
            }
            catch (Exception ex)
            {
                // The logging below walks at most two levels of InnerException, so any cause
                // nested deeper than that is not written.
                Logger.Error("Error getting all files: {0}", ex.Message);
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
                // The new exception carries only this fixed text and does not wrap ex, so the
                // original type and details survive only in the log and callers cannot catch a
                // more specific type.
                throw new Exception("Database error (get all files)");
            }
        }

        /// <summary>
        /// Loads the whole Files table with no folder filter, so the result includes every tracked
        /// file across all roots.
        /// </summary>
        public IEnumerable<CyleVelFile> GetAll()
        {
            try
            {
                return context.Files.ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting all files (no folder): {0}", ex.Message);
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
                throw new Exception("Database error (get all files (no folder))");
            }
        }

        /// <summary>
        /// Compares DirectoryName for equality, so only files directly in folder are returned, not
        /// those in subfolders. The argument must match the stored form exactly, including any
        /// trailing backslash, with letter case treated as the database compares it.
        /// </summary>
        public IEnumerable<CyleVelFile> GetAllFilesInFolder(string folder)
        {
            try
            {
                return context.Files.Where(f => f.DirectoryName == folder).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting all files: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (get all files in folder)");
            }
        }

        /// <summary>
        /// Find looks among the context's tracked entries first and queries the database only when
        /// none has this key; it returns null when no row exists.
        /// </summary>
        public CyleVelFile FindById(long id)
        {
            try
            {
                return context.Files.Find(id);
            }
            catch (Exception ex)
            {
                Logger.Error("Error finding file by id: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find file by id)");
            }
        }

        /// <summary>
        /// Splits a full path into file name and directory and looks the pair up with Find. For
        /// C:\Sync\docs\a.txt, nameOfFile is a.txt and directory is C:\Sync\docs\; the backslash is
        /// appended because GetDirectoryName returns the folder without a trailing separator. A
        /// value with no backslash, such as a.txt alone, returns null without touching the
        /// database. A null fullName throws from Contains before the try block, so it is not
        /// logged.
        /// </summary>
        public CyleVelFile FindByFullName(string fullName)
        {
            CyleVelFile file;
            string nameOfFile;
            string directory;

            if (fullName.Contains(@"\"))
            {
                try
                {
                    nameOfFile = Path.GetFileName(fullName);
                    directory = string.Format(@"{0}\", Path.GetDirectoryName(fullName));
                    // Find matches its arguments by position against the entity's configured key,
                    // so the order here, file name then directory, must agree with that
                    // configuration.
                    file = context.Files.Find(nameOfFile, directory);
                }
                catch (PathTooLongException pathTooLong)
                {
                    // For C:\a\b\file.txt, path becomes C:\a\b and actualPathPart becomes
                    // file.txt, the text before and after the last backslash. The Contains check
                    // above guarantees a backslash exists, so LastIndexOf never returns -1 here.
                    string path = fullName.Substring(0, fullName.LastIndexOf(@"\", StringComparison.Ordinal));
                    string actualPathPart = fullName.Substring(fullName.LastIndexOf(@"\", StringComparison.Ordinal) + 1,
                        fullName.Length - fullName.LastIndexOf(@"\", StringComparison.Ordinal) - 1);
                    // This catch sits before the general one, so an over-long path leaves as
                    // OxPathTooLongException rather than the generic database error, and it is not
                    // logged. An exception thrown from a catch block is not caught by the sibling
                    // catch that follows it.
                    throw new OxPathTooLongException(path, actualPathPart, null, pathTooLong);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error finding file by full name: {0}", ex.Message);
                    Logger.Verbose(ex.StackTrace);

                    if (ex.InnerException != null)
                    {
                        Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                        Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                        if (ex.InnerException.InnerException != null)
                        {
                            Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                            Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                                ex.InnerException.InnerException.StackTrace);
                        }
                    }
                    throw new Exception("Database error (find file by full name)");
                }
            }
            else
            {
                return null;
            }
            return file;
        }

        /// <summary>
        /// Returns the files directly in localPath, optionally narrowed to the given names. A null
        /// or empty fileNames array means no name filter, so FindForDirectory(dir) returns the
        /// whole folder, while FindForDirectory(dir, "a.txt", "b.txt") returns at most those two
        /// entries.
        /// </summary>
        public IEnumerable<CyleVelFile> FindForDirectory(string localPath, params string[] fileNames)
        {
            try
            {
                var query = context.Files.Where(x => x.DirectoryName == localPath);
                if (fileNames != null && fileNames.Length > 0)
                {
                    // EF translates Contains on the in-memory array into an SQL IN list over
                    // FileName, so the array's values are sent along with the query.
                    query = query.Where(x => fileNames.Contains(x.FileName));
                }
                return query.ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Error finding files for directory: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find file for directory)");
            }
        }

        /// <summary>
        /// Finds the single file with this name whose directory record has RemoteDirectoryName
        /// equal to path and whose local DirectoryName starts with localRootPath, which ties a
        /// remote location to one local root. It returns null when nothing matches. If two rows
        /// match, SingleOrDefault throws and the caller sees the generic remote-name database
        /// error.
        /// </summary>
        public CyleVelFile FindByRemoteName(string localRootPath, string path, string name)
        {
            try
            {
                // x.Directory is a navigation property, so EF joins to the related directory rows
                // to compare RemoteDirectoryName.
                return context.Files.SingleOrDefault(
                    x =>
                        x.FileName == name &&
                        x.Directory.RemoteDirectoryName == path &&
                        x.DirectoryName.StartsWith(localRootPath));
            }
            catch (Exception ex)
            {
                Logger.Error("Error finding files by remote name: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find file by remote name)");
            }
        }

        /// <summary>
        /// Matches the file name in every directory, so the same name in several folders yields
        /// several entries; the list is empty when none match.
        /// </summary>
        public IEnumerable<CyleVelFile> FindByName(string name)
        {
            try
            {
                return context.Files.Where(x => x.FileName == name).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Error finding files by name: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find file by name)");
            }
        }

        /// <summary>
        /// Returns every entry whose stored Checksum equals the given value, which can be several
        /// files in different places that share a recorded checksum.
        /// </summary>
        public IEnumerable<CyleVelFile> FindByChecksum(string checksum)
        {
            try
            {
                return context.Files.Where(x => x.Checksum == checksum).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Error finding files by checksum: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find file by checksum)");
            }
        }

        /// <summary>
        /// Returns up to maxFileCount entries, newest ChecksumCreatedOn first, leaving out entries
        /// named .drive-meta. With maxFileCount 5 and eight candidate files, the five with the
        /// latest checksum times are returned; a value of 0 gives an empty list.
        /// </summary>
        public IEnumerable<CyleVelFile> FindRecent(int maxFileCount)
        {

            try
            {
                // The name filter is applied before Take, so excluded .drive-meta entries never
                // use up a slot of the requested count.
                return context.Files.Where(x => x.FileName != ".drive-meta").OrderByDescending(x => x.ChecksumCreatedOn).Take(maxFileCount).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Error finding recent files: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find recent file)");
            }
        }

        /// <summary>
        /// Combines the Virtual flag with the same root prefix test as GetAll(string), so virtual
        /// entries in nested folders under the root are included.
        /// </summary>
        public IEnumerable<CyleVelFile> GetAllVirtuals(string localRootPath)
        {
            try
            {
                return context.Files.Where(x => x.Virtual && x.DirectoryName.StartsWith(localRootPath)).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting all virtual files: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (get all virtual files)");
            }
        }

        /// <summary>
        /// Unlike the other folder queries, this compares the related Directory record's
        /// DirectoryName rather than the file's own column. The comparison is exact, so only
        /// virtual files directly in localDirectory are returned.
        /// </summary>
        public IEnumerable<CyleVelFile> FindVirtual(string localDirectory)
        {
            try
            {
                return
                    context.Files.Where(x => x.Directory.DirectoryName == localDirectory && x.Virtual).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Error finding virtual files: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find virtual file)");
            }
        }

        /// <summary>
        /// Stages a new entry with Add, and the row is inserted only when the shared context is
        /// saved. When the argument is omitted, the compiler fills callerName with the calling
        /// member's name; it is used only for the log line.
        /// </summary>
        public void Create(CyleVelFile file, [CallerMemberName] string callerName = "")
        {
            try
            {
                Logger.Verbose("Creating file in database is called from: {0}", callerName);

                // The null check sits inside the try, so a null file is logged and surfaces as the
                // generic create error rather than as ArgumentNullException.
                if (file == null)
                {
                    throw new ArgumentNullException("file");
                }

                context.Files.Add(file);

                // DirectoryName may be null on a new entry, so the log falls back to the bare file
                // name instead of passing null to Path.Combine.
                Logger.Verbose("Added file to database: {0}",
                    file.DirectoryName != null ? Path.Combine(file.DirectoryName, file.FileName) : file.FileName);
            }
            catch (Exception ex)
            {
                Logger.Error("Error creating file: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (create file)");
            }
        }

        /// <summary>
        /// Attaches the given entity and marks it Modified, so on save EF writes every mapped
        /// column from this object, not only the ones that changed. If the context already tracks a
        /// different instance with the same key, Attach throws and the caller gets the generic
        /// update error.
        /// </summary>
        public void Update(CyleVelFile file)
        {
            try
            {
                if (file == null)
                {
                    throw new ArgumentNullException("file");
                }

                context.Files.Attach(file);
                // Setting Modified right after Attach moves the entry out of Unchanged without
                // comparing any property values against the database.
                context.Entry(file).State = EntityState.Modified;
            }
            catch (Exception ex)
            {
                Logger.Error("Error updating file: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (update file)");
            }
        }

        /// <summary>
        /// Stages deletion of each given entity; an empty array changes nothing, and rows are
        /// removed only when the shared context is saved. Attach comes before Remove because Remove
        /// accepts only entities the context is tracking, so instances obtained outside this
        /// context can be passed in.
        /// </summary>
        public void Delete(params CyleVelFile[] files)
        {
            try
            {
                if (files == null)
                {
                    throw new ArgumentNullException("files");
                }

                foreach (var file in files)
                {
                    context.Files.Attach(file);
                    context.Files.Remove(file);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error deleting file: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (delete file)");
            }
        }

        /// <summary>
        /// Enumerating context.Files runs a query that loads every row into memory and tracks each
        /// entity, which is then marked Deleted. Nothing leaves the database until the shared
        /// context is saved.
        /// </summary>
        public void DeleteAll()
        {
            try
            {
                foreach (var file in context.Files)
                {
                    context.Files.Attach(file);
                    context.Files.Remove(file);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error deleting all files: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);

                if (ex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", ex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", ex.InnerException.StackTrace);

                    if (ex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}",
                            ex.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (delete all files)");
            }
        }
    }
}
