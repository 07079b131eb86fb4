/*
 * Stages adds and removals of directory jump-action entities, each matched by its directory name,
 * in the shared EF context without saving them. Create, Delete and DeleteAll wrap their work in
 * the same handler: it logs the error and up to two levels of inner exceptions, then throws a
 * plain Exception with a fixed message. FindByName and DeleteForDirectory have no handler, so
 * their failures reach the caller as they are. DeleteForDirectory reuses FindByName to select the
 * rows it marks for removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.DAL.EF
{
    internal class EfDirectoryMetaDataJumpActionRepository : ICyleVelDirectoryMetaDataJumpActionRepository
    {
        /// <summary>
        /// The context is supplied from outside and is shared with the caller. Every Add, Attach
        /// and Remove here only changes what it tracks, and none of these methods saves it, so the
        /// database changes only when the context's owner saves.
        /// </summary>
        private readonly EfContext context;

        public EfDirectoryMetaDataJumpActionRepository(EfContext context)
        {
            this.context = context;
        }

        public void Create(params CyleVelDirectoryMetaDataJumpAction[] jumpActions)
        {
            try
            {
                // The null check sits inside the try, so a null array is logged and surfaces as
                // the generic database error rather than as ArgumentNullException. An empty array
                // adds nothing.
                if (jumpActions == null)
                {
                    throw new ArgumentNullException("jumpActions");
                }

                foreach (CyleVelDirectoryMetaDataJumpAction jumpAction in jumpActions)
                {
                    context.DirectoryMetaDataJumpActions.Add(jumpAction);
                }
            }
            catch (Exception ex)
            {
                // Writes the message at error level, and the stack traces of the exception and up
                // to two nested inner exceptions at verbose level. Anything nested deeper is not
                // logged.
                Logger.Error("Error creating directory metadata jumpaction: {0}", ex.Message);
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

                // The thrown exception carries only fixed text and no inner exception, so callers
                // can tell the failing operation only from this message.
                throw new Exception("Database error (create directory metadata jumpaction)");
            }
        }

        public void Delete(params CyleVelDirectoryMetaDataJumpAction[] jumpActions)
        {
            try
            {
                if (jumpActions == null)
                {
                    throw new ArgumentNullException("jumpActions");
                }

                foreach (CyleVelDirectoryMetaDataJumpAction jumpAction in jumpActions)
                {
                    // Attach gives an instance the context does not track the unchanged state,
                    // which Remove needs before it can mark it deleted. If the context already
                    // tracks a different instance with the same key, Attach throws.
                    context.DirectoryMetaDataJumpActions.Attach(jumpAction);
                    context.DirectoryMetaDataJumpActions.Remove(jumpAction);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error deleting directory metadata jumpaction: {0}", ex.Message);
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

                throw new Exception("Database error (delete directory metadata jumpaction)");
            }
        }

        public void DeleteAll()
        {
            try
            {
                // Enumerating the set runs a query over every stored directory jump action, and
                // each loaded entity is marked for deletion.
                foreach (CyleVelDirectoryMetaDataJumpAction jumpAction in context.DirectoryMetaDataJumpActions)
                {
                    context.DirectoryMetaDataJumpActions.Attach(jumpAction);
                    context.DirectoryMetaDataJumpActions.Remove(jumpAction);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error deleting all directory metadata jumpactions: {0}", ex.Message);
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

                throw new Exception("Database error (delete all directory metadata jumpactions)");
            }
        }

        public List<CyleVelDirectoryMetaDataJumpAction> FindByName(string name)
        {
            // Matches DirectoryName exactly. ToList returns an empty list, not null, when no row
            // matches.
            return context.DirectoryMetaDataJumpActions.Where(x => x.DirectoryName == name).ToList();
        }

        public void DeleteForDirectory(CyleVelDirectory directory)
        {
            // Removes only the rows whose DirectoryName equals the directory's name, unlike the
            // prefix match the file repository uses. A null directory throws
            // NullReferenceException.
            foreach (var jumpAction in FindByName(directory.DirectoryName))
            {
                context.DirectoryMetaDataJumpActions.Attach(jumpAction);
                context.DirectoryMetaDataJumpActions.Remove(jumpAction);
            }
        }
    }
}
