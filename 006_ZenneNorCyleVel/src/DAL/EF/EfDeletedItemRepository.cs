/*
 * Reads and stages changes to deleted-item records through an Entity Framework context. Queries on
 * DeletedItems are run in full inside each method with ToList or SingleOrDefault. Create and
 * Delete only mark entities on the context and never save it, so nothing reaches the database
 * until something saves that same context. Every method uses the same handler: it logs the message
 * at Error level, then stack traces for the exception and up to two inner levels at Verbose. It
 * then throws a new plain Exception that carries only a fixed text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.DAL.EF
{
    /// <summary>
    /// Keeps no state beyond the context, so the records it sees and the pending adds and removals
    /// all belong to whatever unit of work shares that context.
    /// </summary>
    public class EfDeletedItemRepository : ICyleVelDeletedItemRepository
    {
        /// <summary>
        /// Supplied from outside and never disposed here; its lifetime and saving are left to the
        /// code that created it.
        /// </summary>
        private readonly EfContext ctx;

        /// <summary>
        /// The argument is not checked, so a null context only surfaces at the first call, as a
        /// NullReferenceException inside that method's try block, where it is logged and rewrapped.
        /// </summary>
        public EfDeletedItemRepository(EfContext ctx)
        {
            this.ctx = ctx;
        }

        /// <summary>
        /// Loads the whole table into memory, so the cost grows with the number of deleted items;
        /// an empty table gives an empty list.
        /// </summary>
        public IEnumerable<CyleVelDeletedItem> GetAll()
        {
            try
            {
                // ToList runs the query here, inside the try block; with deferred execution a
                // database failure would escape later, during enumeration, outside this handler.
                return this.ctx.DeletedItems.ToList();
            }
            catch (Exception e)
            {
                // The message goes to Error while traces and inner exceptions go to Verbose, so
                // the root cause of a database fault is often visible only at Verbose level.
                Logger.Error("Error getting all deleted items: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", e.InnerException.InnerException.StackTrace);
                    }
                }
                // The new exception has no InnerException and a fixed text, so callers cannot tell
                // a failed connection from any other fault; the details exist only in the log.
                throw new Exception("Database error (get all deleted items)");
            }
        }

        /// <summary>
        /// Several deleted items may share one checksum, so this returns every match, or an empty
        /// list when none exist.
        /// </summary>
        public IEnumerable<CyleVelDeletedItem> FindByChecksum(string checksum)
        {
            try
            {
                return this.ctx.DeletedItems.Where(di => di.Checksum == checksum).ToList();
            }
            catch (Exception e)
            {
                Logger.Error("Error finding deleted item by checksum: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", e.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find deleted item by checksum)");
            }
        }

        /// <summary>
        /// SingleOrDefault returns null when no row matches. It throws when two or more rows share
        /// the name, and that throw is caught below and reported as a database error.
        /// FindAllByFullName is the form that tolerates duplicates.
        /// </summary>
        public CyleVelDeletedItem FindByFullName(string name)
        {
            try
            {
                return this.ctx.DeletedItems.SingleOrDefault(di => di.FullName == name);
            }
            catch (Exception e)
            {
                Logger.Error("Error finding deleted item by full name: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", e.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find deleted item by full name)");
            }
        }

        /// <summary>
        /// Returns a List rather than IEnumerable, unlike the other multi-row queries; for a name
        /// held by two records it yields both instead of failing.
        /// </summary>
        public List<CyleVelDeletedItem> FindAllByFullName(string name)
        {
            try
            {
                return this.ctx.DeletedItems.Where(di => di.FullName == name).ToList();
            }
            catch (Exception e)
            {
                Logger.Error("Error finding all deleted items by full name: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", e.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find all deleted items by full name)");
            }
        }

        /// <summary>
        /// Matches on the name the item had before deletion, with the same rule as FindByFullName:
        /// null for no match, and a wrapped error for more than one.
        /// </summary>
        public CyleVelDeletedItem FindByOriginalFullName(string name)
        {
            try
            {
                return this.ctx.DeletedItems.SingleOrDefault(di => di.OriginalFullName == name);
            }
            catch (Exception e)
            {
                Logger.Error("Error finding deleted item by original full name: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", e.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find deleted item by original full name)");
            }
        }

        /// <summary>
        /// The comparison is strict: with t at 12:00, an item with DeletedOn at 11:59 is returned
        /// but one at exactly 12:00 is not.
        /// </summary>
        public IEnumerable<CyleVelDeletedItem> FindDeletedBefore(DateTime t)
        {
            try
            {
                return this.ctx.DeletedItems.Where(di => di.DeletedOn < t).ToList();
            }
            catch (Exception e)
            {
                Logger.Error("Error finding deleted item before: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", e.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (find deleted item before)");
            }
        }

        /// <summary>
        /// Only stages an insert; the row is written when the context is saved.
        /// </summary>
        public void Create(CyleVelDeletedItem item)
        {
            try
            {
                // Throwing inside the try block means a null item is also logged and replaced by
                // the generic "Database error" exception, not seen by callers as
                // InvalidDataException.
                if (item == null) throw new InvalidDataException("item");
                this.ctx.DeletedItems.Add(item);
            }
            catch (Exception e)
            {
                Logger.Error("Error creating deleted item: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", e.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (create deleted item)");
            }
        }

        /// <summary>
        /// Stages removal of the row matching this entity; the database row goes away only when the
        /// context is saved.
        /// </summary>
        public void Delete(CyleVelDeletedItem item)
        {
            try
            {
                if (item == null) throw new InvalidDataException("item");
                // Attach brings an instance that this context does not track into the unchanged
                // state, so the following Remove can mark it deleted instead of failing on a
                // detached entity.
                this.ctx.DeletedItems.Attach(item);
                this.ctx.DeletedItems.Remove(item);
            }
            catch (Exception e)
            {
                Logger.Error("Error deleting deleted item: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                if (e.InnerException != null)
                {
                    Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
                    Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);
                    if (e.InnerException.InnerException != null)
                    {
                        Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
                        Logger.Verbose("Inner exception of inner exception statcktrace: {0}", e.InnerException.InnerException.StackTrace);
                    }
                }
                throw new Exception("Database error (delete deleted item)");
            }
        }
    }
}
