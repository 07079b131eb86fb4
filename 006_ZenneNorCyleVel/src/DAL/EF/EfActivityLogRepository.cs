/*
 * Reads and changes the activity log table through an Entity Framework context handed in by the
 * caller. The two reads run their query at once and return a list, one of them filtered by
 * creation date. The write methods only add or mark entities on the context and never call
 * SaveChanges, so nothing reaches the database until the holder of the context saves it. Every
 * method catches any exception, logs it with up to two nested inner exceptions, then throws a new
 * plain Exception whose fixed message is all the caller receives.
 */
using Newtonsoft.Json;
using ZenneNor.CyleVel.Core.ActivityLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenneNor.CyleVel.DAL.EF
{
    public class EfActivityLogRepository : ICyleVelActivityLogRepository
    {
        /// <summary>
        /// Every method reads from and stages changes on this context; saving it is left to whoever
        /// passed it in.
        /// </summary>
        private readonly EfContext context;

        public EfActivityLogRepository( EfContext context )
        {
            this.context = context;
        }

        public IList<CyleVelActivityLogData> GetAll()
        {
            try
            {
                // ToList runs the query at once, so database errors surface inside this try block
                // rather than later when the caller enumerates.
                return this.context.ActivityLog.ToList();
            }
            catch( Exception ex )
            {
                Logger.Error( "Error getting activity log data: {0}", ex.Message );
                Logger.Verbose( ex.StackTrace );
                if( ex.InnerException != null )
                {
                    Logger.Verbose( "Inner exception: {0}", ex.InnerException.Message );
                    Logger.Verbose( "Inner exception stacktrace: {0}", ex.InnerException.StackTrace );

                    if( ex.InnerException.InnerException != null )
                    {
                        Logger.Verbose( "Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message );
                        Logger.Verbose( "Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace );
                    }
                }

                // The original exception is not attached as the inner exception, so callers see
                // only this text and the details exist only in the log.
                throw new Exception( "Database error (get all file filter)" );
            }
        }

        public IList<CyleVelActivityLogData> GetAll( int days )
        {
            try
            {
                // Cutoff is local time minus whole days: with days = 7 it is exactly 168 hours
                // before now, and a negative value moves it into the future.
                DateTime cutoffDate = DateTime.Now.Subtract( new TimeSpan( days, 0, 0, 0) );
                // Keeps only entries created strictly before the cutoff, so the result is the
                // records older than the given number of days; an entry stamped exactly at the
                // cutoff is left out.
                return this.context.ActivityLog.Where(a => a.CreatedOn < cutoffDate).ToList();
            }
            catch( Exception ex )
            {
                Logger.Error( "Error getting activity log data (days): {0}", ex.Message );
                Logger.Verbose( ex.StackTrace );
                if( ex.InnerException != null )
                {
                    Logger.Verbose( "Inner exception: {0}", ex.InnerException.Message );
                    Logger.Verbose( "Inner exception stacktrace: {0}", ex.InnerException.StackTrace );

                    if( ex.InnerException.InnerException != null )
                    {
                        Logger.Verbose( "Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message );
                        Logger.Verbose( "Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace );
                    }
                }

                throw new Exception( "Database error (get all activities by days)" );
            }
        }

        public void Create( params CyleVelActivityLogData[] data )
        {
            try
            {
                // An empty call adds nothing; a null array throws inside the try and comes back as
                // the generic database error.
                foreach( CyleVelActivityLogData activity in data )
                {
                    // Add only marks the entity Added on the context; the insert happens when the
                    // context is saved.
                    this.context.ActivityLog.Add( activity );
                }
            }
            catch( Exception ex )
            {
                Logger.Error( "Error creating activity log data: {0}", ex.Message );
                Logger.Verbose( ex.StackTrace );
                if( ex.InnerException != null )
                {
                    Logger.Verbose( "Inner exception: {0}", ex.InnerException.Message );
                    Logger.Verbose( "Inner exception stacktrace: {0}", ex.InnerException.StackTrace );

                    if( ex.InnerException.InnerException != null )
                    {
                        Logger.Verbose( "Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message );
                        Logger.Verbose( "Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace );
                    }
                }

                throw new Exception( "Database error (create activity log data)" );
            }
        }

        public void Delete( params CyleVelActivityLogData[] data )
        {
            try
            {
                foreach( CyleVelActivityLogData activity in data )
                {
                    // Remove throws for an entity the context does not track, so Attach first
                    // brings a detached instance in as Unchanged; Remove then marks it Deleted for
                    // the next save.
                    this.context.ActivityLog.Attach( activity );
                    this.context.ActivityLog.Remove( activity );
                }
            }
            catch( Exception ex )
            {
                Logger.Error( "Error deleting activity log data: {0}", ex.Message );
                Logger.Verbose( ex.StackTrace );
                if( ex.InnerException != null )
                {
                    Logger.Verbose( "Inner exception: {0}", ex.InnerException.Message );
                    Logger.Verbose( "Inner exception stacktrace: {0}", ex.InnerException.StackTrace );

                    if( ex.InnerException.InnerException != null )
                    {
                        Logger.Verbose( "Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message );
                        Logger.Verbose( "Inner exception of inner exception statcktrace: {0}", ex.InnerException.InnerException.StackTrace );
                    }
                }

                throw new Exception( "Database error (delete activity log data)" );
            }
        }

        public void DeleteAll()
        {
            try
            {
                // Enumerating the set sends a query for every row; each one is marked Deleted, and
                // rows go away only when the context is saved, so an empty table leaves nothing to
                // do.
                foreach( CyleVelActivityLogData item in context.ActivityLog )
                {
                    this.context.ActivityLog.Attach( item );
                    this.context.ActivityLog.Remove( item );
                }
            }
            catch( Exception ex )
            {
                Logger.Error( "Error deleting all activities: {0}", ex.Message );
                Logger.Verbose( ex.StackTrace );
                if( ex.InnerException != null )
                {
                    Logger.Verbose( "Inner exception: {0}", ex.InnerException.Message );
                    Logger.Verbose( "Inner exception stacktrace: {0}", ex.InnerException.StackTrace );

                    if( ex.InnerException.InnerException != null )
                    {
                        Logger.Verbose( "Inner exception of inner exception: {0}", ex.InnerException.InnerException.Message );
                        Logger.Verbose( "Inner exception of inner exception stacktrace: {0}", ex.InnerException.InnerException.StackTrace );
                    }
                }

                throw new Exception( "Database error (delete all activities)" );
            }
        }
    }
}
