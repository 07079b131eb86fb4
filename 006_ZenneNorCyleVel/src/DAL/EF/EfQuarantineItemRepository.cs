/*
 * Reads and changes quarantine entities through the shared EF context, each keyed by a directory
 * ending in a separator plus a file name that is empty for directories. FindByFullName checks the
 * path's attributes with ZetaLongPaths to tell files from directories and then builds that key. It
 * returns null when the attributes cannot be read, the path is too long, or there is no parent
 * directory. FindNotExisting loads all items through GetAll and keeps those whose path is neither
 * a file nor a directory on disk. Create and Delete only stage changes, and the methods log
 * failures and rethrow them as a plain Exception with a fixed message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace ZenneNor.CyleVel.DAL.EF
{
    internal class EfQuarantineItemRepository : ICyleVelQuarantineItemRepository
    {
        /// <summary>
        /// Supplied by the caller and shared. Create and Delete take effect in the database only
        /// when this context is saved.
        /// </summary>
        private readonly EfContext context;

        public EfQuarantineItemRepository(EfContext context)
        {
            this.context = context;
        }

        public IEnumerable<CyleVelQuarantineItem> GetAll()
        {
            try
            {
                // ToList loads every row at once, so the query has finished before the method
                // returns.
                return context.QuarantineItems.ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting all quarantined items: {0}", ex.Message);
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

                throw new Exception("Database error (get all quarantined items)");
            }
        }

        public CyleVelQuarantineItem FindByFullName(string fullFileName)
        {
            try
            {
                // Example: C:\q\file.bin gives directory C:\q, which becomes C:\q\ below, and file
                // name file.bin. For the directory C:\q\sub the key becomes C:\q\ and an empty
                // file name.
                FileInfo fi = new FileInfo(fullFileName);

                string directory = fi.DirectoryName;
                string fileName = string.Empty;
                ZetaLongPaths.ZlpFileOrDirectoryInfo zlp = new ZetaLongPaths.ZlpFileOrDirectoryInfo(fullFileName);
                ZetaLongPaths.Native.FileAttributes attributes;
                try
                {
                    attributes = zlp.File.Attributes;
                }
                catch (Exception)
                {
                    // Reading the attributes fails, for example when nothing exists at the path.
                    // That case returns null without logging, so only existing files and
                    // directories are ever looked up.
                    return null;
                }
                // For a directory, fileName stays empty, which is how directory entries are keyed.
                if ((attributes & ZetaLongPaths.Native.FileAttributes.Directory) != ZetaLongPaths.Native.FileAttributes.Directory)
                {
                    fileName = fi.Name;
                }

                if (directory != null)
                {
                    // Stored directories end with a separator, so one is appended when
                    // DirectoryName lacks it. Without this step the key would not match.
                    if (!directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        directory = directory + Path.DirectorySeparatorChar;
                    }

                    // Find takes primary-key values in the order the model declares them, here
                    // directory then file name. It returns a tracked instance without a query when
                    // the context already has one, and null when no row exists.
                    return context.QuarantineItems.Find(directory, fileName);
                }
                else
                {
                    // DirectoryName is null for a root path, which has no parent, so no lookup is
                    // made.
                    return null;
                }
            }
            catch (System.IO.PathTooLongException pex)
            {
                Logger.Error("Error finding quarantined items by full name (path too long): {0}", pex.Message);
                Logger.Verbose("filename: " + fullFileName);
                Logger.Verbose(pex.StackTrace);

                if (pex.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", pex.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", pex.InnerException.StackTrace);

                    if (pex.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", pex.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", pex.InnerException.InnerException.StackTrace);
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                Logger.Error("Error finding quarantined items by full name: {0}", ex.Message);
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

                throw new Exception("Database error (find quarantined item by full name)");
            }
        }

        public IEnumerable<CyleVelQuarantineItem> FindNotExisting()
        {
            try
            {
                List<CyleVelQuarantineItem> notExistingItems = new List<CyleVelQuarantineItem>();
                // A failure inside GetAll is already logged and wrapped there. It is caught again
                // here, logged a second time and rethrown with this method's message.
                foreach (CyleVelQuarantineItem quarantineItem in GetAll())
                {
                    // Both checks are needed because an item may be a file or a directory. An item
                    // is reported only when neither exists on disk.
                    if (!File.Exists(quarantineItem.FullFileName) && !Directory.Exists(quarantineItem.FullFileName))
                    {
                        notExistingItems.Add(quarantineItem);
                    }
                }
                return notExistingItems;
            }
            catch (Exception ex)
            {
                Logger.Error("Error finding not existing quarantined items: {0}", ex.Message);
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

                throw new Exception("Database error (find not existing quarantined items)");
            }
        }

        public void Create(CyleVelQuarantineItem quarantineItem)
        {
            try
            {
                // A null item is caught below and reported as the generic database error. Create
                // only marks the entity as added.
                if (quarantineItem == null)
                {
                    throw new ArgumentNullException("quarantineItem");
                }

                context.QuarantineItems.Add(quarantineItem);
            }
            catch (Exception ex)
            {
                Logger.Error("Error creating quarantined item: {0}", ex.Message);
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

                throw new Exception("Database error (create quarantine item)");
            }
        }

        public void Delete(params CyleVelQuarantineItem[] quarantineItems)
        {
            try
            {
                if (quarantineItems == null)
                {
                    throw new ArgumentNullException("quarantineItems");
                }

                foreach (CyleVelQuarantineItem item in quarantineItems)
                {
                    // Attach lets Remove mark an instance the context does not track. If the
                    // context already tracks another instance with the same key, Attach throws and
                    // the failure surfaces as the generic database error.
                    context.QuarantineItems.Attach(item);
                    context.QuarantineItems.Remove(item);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error deleting quarantined item: {0}", ex.Message);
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

                throw new Exception("Database error (delete quarantine item)");
            }
        }
    }
}
