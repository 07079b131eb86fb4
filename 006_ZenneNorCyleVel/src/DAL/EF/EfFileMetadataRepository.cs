/*
 * Looks up, adds, updates and removes file metadata rows through a caller-supplied Entity
 * Framework context. A full path is split into a file name and its directory path, and that pair
 * is the key used to find a row; the write methods only stage Added, Modified or Deleted states
 * and never save. Most methods wrap their work in the same catch-log-rethrow pattern, replacing
 * the failure with a plain Exception carrying a fixed message. DeleteForDirectory has no such
 * handler, and FindByFullName inspects its argument before its handler starts, so errors there
 * reach the caller as thrown.
 */
using ZenneNor.CyleVel.Core.FileSystem;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenneNor.CyleVel.DAL.EF
{
    internal class EfFileMetadataRepository:ICyleVelFileMetadataRepository
    {
        /// <summary>
        /// Every method reads from and stages changes on this context; saving it is left to whoever
        /// passed it in.
        /// </summary>
        private readonly EfContext context;

        public EfFileMetadataRepository( EfContext context )
        {
            this.context = context;
        }

        public IEnumerable<CyleVelFileMetaData> GetAll()
        {
            try
            {
                // Materialized here so query failures are caught and logged by this method rather
                // than during the caller's enumeration.
                return this.context.FileMetaData.ToList();
            }
            catch( Exception ex )
            {
                Logger.Error( "Error getting all file metadata: {0}", ex.Message );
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

                throw new Exception( "Database error (get all file metadata)" );
            }
        }

        public CyleVelFileMetaData FindByFullName( string fullName )
        {
            // Input without a backslash is not treated as a path and yields null without touching
            // the database; a null argument throws here, outside the handler, so it is not logged.
            if( fullName.Contains( @"\" ) )
            {
                try
                {
                    string name;
                    string path;

                    try
                    {
                        // AlphaFS DirectoryInfo is used only to split the path: Name gives the
                        // last segment and FullName is cut just after its last backslash, so the
                        // directory part keeps its trailing separator.
                        var di = new Alphaleonis.Win32.Filesystem.DirectoryInfo( fullName );
                        name = di.Name;
                        path = di.FullName.Substring( 0, di.FullName.LastIndexOf( "\\", StringComparison.Ordinal ) + 1 );
                    }
                    catch( System.IO.PathTooLongException )
                    {
                        // Fallback when the path is too long for DirectoryInfo: split by hand at
                        // the last backslash. For C:\d\f.txt the last backslash is at index 4, so
                        // path is the first 5 characters, C:\d\, and name is the remaining 10 - 4
                        // - 1 = 5 characters, f.txt.
                        path = fullName.Substring( 0, fullName.LastIndexOf( "\\", StringComparison.Ordinal ) + 1 );
                        name = fullName.Substring(
                            fullName.LastIndexOf( "\\", StringComparison.Ordinal ) + 1,
                            fullName.Length - fullName.LastIndexOf( "\\", StringComparison.Ordinal ) - 1 );
                    }

                    // Find takes key values in the order the model declares the composite key,
                    // name then path here; it checks entities already tracked by the context
                    // before querying and returns null when no row matches.
                    return this.context.FileMetaData.Find( name, path );
                }
                catch( Exception ex )
                {
                    Logger.Error( "Error finding file metadata by full name: {0}", ex.Message );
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

                    throw new Exception( "Database error (find file metadata by full name)" );
                }
            }

            return null;
        }

        public void Create( CyleVelFileMetaData metaData )
        {
            try
            {
                // The null check sits inside the try, so a null argument is logged and surfaces as
                // the generic database error, not as ArgumentNullException.
                if( metaData == null )
                {
                    throw new ArgumentNullException( "metaData" );
                }

                // Only marks the entity Added; the insert waits for the context to be saved.
                this.context.FileMetaData.Add( metaData );
            }
            catch( Exception ex )
            {
                Logger.Error( "Error creating file metadata: {0}", ex.Message );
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

                throw new Exception( "Database error (create file metadata)" );
            }
        }

        public void Update( CyleVelFileMetaData metaData )
        {
            try
            {
                if( metaData == null )
                {
                    throw new ArgumentNullException( "metaData" );
                }

                // Attach brings a detached instance into the context as Unchanged so its state can
                // then be changed.
                this.context.FileMetaData.Attach( metaData );

                // Setting Modified flags every property, so the save writes all columns of the row
                // from this instance, not only the ones that changed.
                this.context.Entry( metaData ).State = System.Data.Entity.EntityState.Modified;
            }
            catch( Exception ex )
            {
                Logger.Error( "Error updating file metadata: {0}", ex.Message );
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

                throw new Exception( "Database error (update file metadata)" );
            }
        }

        public void Delete( params CyleVelFileMetaData[] metaData )
        {
            try
            {
                // Guards a null array passed explicitly; an empty array skips the loop and changes
                // nothing.
                if( metaData == null )
                {
                    throw new ArgumentNullException( "metaData" );
                }

                foreach( CyleVelFileMetaData item in metaData )
                {
                    // Remove needs a tracked entity, so Attach comes first; the row is deleted
                    // only when the context is saved.
                    this.context.FileMetaData.Attach( item );
                    this.context.FileMetaData.Remove( item );
                }
            }
            catch( Exception ex )
            {
                Logger.Error( "Error deleting file metadata: {0}", ex.Message );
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

                throw new Exception( "Database error (delete file metadata)" );
            }
        }

        public void DeleteAll()
        {
            try
            {
                // Enumerating the set loads every row; each is marked Deleted and nothing leaves
                // the table until the context is saved.
                foreach( CyleVelFileMetaData item in context.FileMetaData )
                {
                    this.context.FileMetaData.Attach( item );
                    this.context.FileMetaData.Remove( item );
                }
            }
            catch( Exception ex )
            {
                Logger.Error( "Error deleting all file metadata: {0}", ex.Message );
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

                throw new Exception( "Database error (delete all file metadata)" );
            }
        }

        public void DeleteForDirectory( CyleVelDirectory directory )
        {
            // ToList finishes the query before any entity is removed. StartsWith matches by
            // prefix, so a directory named C:\data also picks up rows whose DirectoryName begins
            // with C:\database; a null directory throws, and since there is no handler here every
            // error reaches the caller unwrapped.
            foreach( CyleVelFileMetaData item in this.context.FileMetaData.Where(x=>x.DirectoryName.StartsWith(directory.DirectoryName)).ToList() )
            {
                this.context.FileMetaData.Attach( item );
                this.context.FileMetaData.Remove( item );
            }
        }
    }
}
