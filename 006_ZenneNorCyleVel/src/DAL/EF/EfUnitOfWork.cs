/*
 * Groups the local database repositories around one shared Entity Framework context, so changes
 * staged through any of them are written together by a single SaveChanges call. The constructor
 * creates and configures that context. Each repository property builds its repository on first
 * access around the same context and then reuses it. SaveChanges commits everything and, when a
 * write fails, logs which stored records were involved. Callers stage changes through the
 * repositories, call SaveChanges, then dispose; disposing releases the context that every cached
 * repository depends on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Data.Entity.Infrastructure;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.ActivityLog;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.DAL.EF
{
	public class EfUnitOfWork : IUnitOfWork, IDisposable
	{
		/// <summary>
		/// The one context for this unit of work; every repository below receives it, so all their
		/// tracked entities share one change tracker and are committed by one SaveChanges.
		/// </summary>
		private readonly EfContext context;

		/// <summary>
		/// Each repository field stays null until its property is first read; it is then created
		/// once and reused for the life of this instance.
		/// </summary>
		private ICyleVelDeletedItemRepository deletedItemRepository;
		private ICyleVelDirectoryMetaDataJumpActionRepository directoryMetaDataJumpActionRepository;
		private ICyleVelDirectoryRepository directoryRepository;
		private ICyleVelDirectoryMetadataRepository directroyMetadataRepository;
		private bool disposed;
		private ICyleVelFileFilterRepository fileFilterRepository;
		private ICyleVelFileMetaDataJumpActionRepository fileMetaDataJumpActionRepository;
		private ICyleVelFileMetadataRepository fileMetadataRepository;
		private ICyleVelFileRepository fileRepository;
        private ICyleVelQuarantineItemRepository quarantineItemRepository;
		private ICyleVelSynchronizationErrorRepository _synchronizationErrorRepository;
		private ICyleVelActivityLogRepository _activityLogRepository;

		public EfUnitOfWork(IDbConnectionFactory factory)
		{
			try
			{
				context = new EfContext();
                // With automatic detection off, SaveChanges does not scan tracked entities for
                // property edits, so a change is saved only if its entity state is set or
                // DetectChanges is called.
                context.Configuration.AutoDetectChangesEnabled = false;
                // Entity validation is skipped at save time, so bad values are rejected only by
                // the database and surface as update exceptions.
                context.Configuration.ValidateOnSaveEnabled = false;
				var config = IocContainer.Get<IConfiguration>();
				// When SQL logging is configured, every statement and message Entity Framework
				// writes to its log is forwarded to the verbose log.
				if (config.SqlLogging)
					context.Database.Log = s => Logger.Verbose(s);
            }
            catch (Exception ex)
			{
				// A construction failure is logged, then rethrown with its original stack trace.
				Logger.Error(ex.Message);
				Logger.Verbose(ex.StackTrace);
				throw;
			}
		}

		public ICyleVelFileRepository CyleVelFileRepository
		{
			get
			{
				// The first read creates the repository around the shared context; later reads
				// return the same instance, and the other properties below follow this pattern.
				if (fileRepository == null)
				{
					fileRepository = new EfFileRepository(context);
				}
				return fileRepository;
			}
		}

		public ICyleVelDirectoryRepository CyleVelDirectoryRepository
		{
			get
			{
				if (directoryRepository == null)
				{
					directoryRepository = new EfDirectoryRepository(context);
				}
				return directoryRepository;
			}
		}

		public ICyleVelDeletedItemRepository CyleVelDeletedItemRepository
		{
			get
			{
				if (deletedItemRepository == null)
				{
					deletedItemRepository = new EfDeletedItemRepository(context);
				}
				return deletedItemRepository;
			}
		}

		public ICyleVelFileFilterRepository CyleVelFileFilterRepository
		{
			get
			{
				if (fileFilterRepository == null)
				{
					fileFilterRepository = new EfFileFilterRepository(context);
				}
				return fileFilterRepository;
			}
		}

        public ICyleVelQuarantineItemRepository CyleVelQuarantineItemRepository
		{
			get
			{
                if (quarantineItemRepository == null)
				{
                    quarantineItemRepository = new EfQuarantineItemRepository(context);
				}
                return quarantineItemRepository;
			}
		}

		public ICyleVelSynchronizationErrorRepository CyleVelSynchronizationErrorRepository
		{
			get
			{
				if (_synchronizationErrorRepository == null)
				{
					_synchronizationErrorRepository = new EfSynchronizationErrorRepository(context);
				}
				return _synchronizationErrorRepository;
			}
		}

		public ICyleVelFileMetadataRepository CyleVelFileMetadataRepository
		{
			get
			{
				if (fileMetadataRepository == null)
				{
					fileMetadataRepository = new EfFileMetadataRepository(context);
				}
				return fileMetadataRepository;
			}
		}

		public ICyleVelDirectoryMetadataRepository CyleVelDirectoryMetadataRepository
		{
			get
			{
				if (directroyMetadataRepository == null)
				{
					directroyMetadataRepository = new EfDirectoryMetadataRepository(context);
				}
				return directroyMetadataRepository;
			}
		}

		public ICyleVelFileMetaDataJumpActionRepository CyleVelFileMetaDataJumpRepository
		{
			get
			{
				if (fileMetaDataJumpActionRepository == null)
				{
					fileMetaDataJumpActionRepository = new EfFileMetaDataJumpActionRepository(context);
				}
				return fileMetaDataJumpActionRepository;
			}
		}

		public ICyleVelDirectoryMetaDataJumpActionRepository CyleVelDirectoryMetaDataJumpActionRepository
		{
			get
			{
				if (directoryMetaDataJumpActionRepository == null)
				{
					directoryMetaDataJumpActionRepository = new EfDirectoryMetaDataJumpActionRepository(context);
				}
				return directoryMetaDataJumpActionRepository;
			}
		}

		public ICyleVelActivityLogRepository CyleVelActivityLogRepository
		{
			get
			{
				if (_activityLogRepository == null)
				{
					_activityLogRepository = new EfActivityLogRepository(context);
				}
				return _activityLogRepository;
			}
		}

		/// <summary>
		/// The compiler fills callerName with the calling member's name, so the log shows which
		/// operation triggered the save.
		/// </summary>
		public void SaveChanges([CallerMemberName] string callerName = "")
		{
			try
			{
				Logger.Verbose("SaveChanges is called from: {0}", callerName);
				// Writes the pending changes of every repository in one call.
				context.SaveChanges();
			}
            catch (DbUpdateException e)
			{
				// This block logs the failing entries, then throws so the caller learns that nothing
				// was committed.
				try
				{
					Logger.Error("Error updating database: {0}", e.Message);
					Logger.Verbose(e.StackTrace);
                    // Entries holds the tracked entities whose writes the update exception reports
                    // as failing.
                    foreach (var entry in e.Entries)
					{
						var typename = entry.Entity.GetType().Name;
						Logger.Verbose("A \"{0}\" is causing the problem.", typename);
						// Matching is on the exact simple type name, so an entity of a derived
						// type matches no case and only its type name is logged.
						switch (typename)
						{
							case "CyleVelDirectory":
                                var dir = (CyleVelDirectory)entry.Entity;
                                Logger.Verbose("Directory name: {0}", dir.DirectoryName);
								break;
							case "CyleVelFile":
                                var file = (CyleVelFile)entry.Entity;
                                Logger.Verbose("File name: {0}", Alphaleonis.Win32.Filesystem.Path.Combine(file.DirectoryName, file.FileName));
								break;
							case "CyleVelDirectoryMetaData":
                                var dirmetadata = (CyleVelDirectoryMetaData)entry.Entity;
                                Logger.Verbose("DirectoryMetadata: {0}", dirmetadata.DirectoryName);
								break;
							case "CyleVelFileMetaData":
                                var filemetadata = (CyleVelFileMetaData)entry.Entity;
                                Logger.Verbose("FileMetadata: {0}", Alphaleonis.Win32.Filesystem.Path.Combine(filemetadata.DirectoryName, filemetadata.FileName));
								break;
							case "CyleVelDirectoryMetaDataJumpAction":
                                var dirmetadatajump = (CyleVelDirectoryMetaDataJumpAction)entry.Entity;
                                Logger.Verbose("DirectoryMetadataJumpaction: {0}", dirmetadatajump.DirectoryName);
								break;
							case "CyleVelFileMetaDataJumpAction":
                                var filemetadatajump = (CyleVelFileMetaDataJumpAction)entry.Entity;
                                Logger.Verbose("DirectoryMetadataJumpaction: {0}", Alphaleonis.Win32.Filesystem.Path.Combine(filemetadatajump.DirectoryName, filemetadatajump.FileName));
								break;
							case "CyleVelDeletedItem":
                                var deleteditem = (CyleVelDeletedItem)entry.Entity;
                                Logger.Verbose("DeletedItem: {0}", deleteditem.FullName);
								break;
							case "CyleVelQuarantineItem":
                                var quarantineitem = (CyleVelQuarantineItem)entry.Entity;
                                Logger.Verbose("QuarantineItem: {0}", quarantineitem.Description);
                                break;
                            case "CyleVelSynchronizationErrorData":
                                var syncerror = (CyleVelSynchronizationErrorData)entry.Entity;
                                Logger.Verbose("Synchronization error: {0}", syncerror.FullPath);
								break;
							case "CyleVelFileFilter":
                                var filefilter = (CyleVelFileFilter)entry.Entity;
                                Logger.Verbose("Filter: {0}", filefilter.Description);
								break;
							case "CyleVelActivityLogData":
                                var activity = (CyleVelActivityLogData)entry.Entity;
                                Logger.Verbose("ActivityLogData: " + Alphaleonis.Win32.Filesystem.Path.Combine(activity.Directory, activity?.FileName));
								break;
						}
					}
				}
				catch (Exception innerEx)
				{
					Logger.Error("Error trying to solve db updating problem: {0}", innerEx.Message);
					Logger.Verbose(innerEx.StackTrace);
					if (innerEx.InnerException != null)
					{
						Logger.Verbose("Inner exception: {0}", innerEx.InnerException.Message);
						Logger.Verbose("Inner exception stacktrace: {0}", innerEx.InnerException.StackTrace);
						// Up to two levels of inner exceptions are logged, because the database
						// provider's own error is often nested below the Entity Framework wrapper.
						if (innerEx.InnerException.InnerException != null)
						{
							Logger.Verbose("Inner exception of inner exception: {0}", innerEx.InnerException.InnerException.Message);
							Logger.Verbose("inner exception of inner exception statcktracenner exception of inner exception statcktrace: {0}", innerEx.InnerException.InnerException.StackTrace);
						}
					}
					// This exception is thrown from a catch block, so the sibling catch below does
					// not handle it and it goes straight to the caller. It carries only this
					// message; the original details exist only in the log.
					throw new Exception("Database error (save changes)");
				}
				throw new Exception("Database error (save changes)");
			}

			catch (Exception e)
			{
				// Handles every other failure of the save, such as one thrown by SaveChanges that
				// is not an update exception.
				Logger.Error("Error saving changes unit of work: {0}", e.Message);
				Logger.Verbose(e.StackTrace);

				if (e.InnerException != null)
				{
					Logger.Verbose("Inner exception: {0}", e.InnerException.Message);
					Logger.Verbose("Inner exception stacktrace: {0}", e.InnerException.StackTrace);

					if (e.InnerException.InnerException != null)
					{
						Logger.Verbose("Inner exception of inner exception: {0}", e.InnerException.InnerException.Message);
						Logger.Verbose("inner exception of inner exception statcktracenner exception of inner exception statcktrace: {0}", e.InnerException.InnerException.StackTrace);
					}


				}
				// The caller receives a plain exception with a fixed message and no inner
				// exception, so the cause must be read from the log.
				throw new Exception("Database error (save changes)");
			}
		}

		/// <summary>
		/// Disposes the context and marks this instance finished; repositories already handed out
		/// cannot be used afterwards.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The flag makes a repeated Dispose a no-op. When disposing is false, only the flag is
			// set and the context is left alone.
			if (!disposed)
				if (disposing)
					context.Dispose();
			// Set even when disposing is false, so a later call with true will not dispose the
			// context.
			disposed = true;
		}
	}
}
