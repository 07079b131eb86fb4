/*
 * Maps the sync client's local state onto an existing SQLite database through Entity Framework 6.
 * That state covers tracked directories and files with their checksums, directory and file
 * metadata with jump actions, deleted and quarantined items, file filters, synchronization errors
 * and the activity log. The constructor points EF's process-wide connection factory at whatever
 * the IoC container supplies and turns off database initialization, so the schema is never created
 * or migrated here and must already match the mapping. OnModelCreating binds each entity to fixed
 * table and column names and declares natural or composite string keys and the required
 * relationships between files and directories and between metadata rows. It ends with a convention
 * that maps a non-public isActive property on any entity.
 */
using System.Data.Entity;
using System.Linq;
using ZenneNor.CyleVel.Core.ActivityLog;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.IoC;
using CyleVelSynchronizationErrorData = ZenneNor.CyleVel.Core.Error.CyleVelSynchronizationErrorData;

namespace ZenneNor.CyleVel.DAL.EF
{
    /// <summary>
    /// The attribute makes EF take this context's code-based settings, such as provider services,
    /// from SqLiteDbConfiguration.
    /// </summary>
    [DbConfigurationType(typeof(SqLiteDbConfiguration))]
    public class EfContext : DbContext
    {
        /// <summary>
        /// Runs on every instantiation, and both calls change static, process-wide EF settings
        /// rather than anything on this instance, so each new context simply reassigns them.
        /// </summary>
        public EfContext()
        {
            // When no connection string for this context is found in configuration, EF asks this
            // factory to build the connection on first database access. The factory comes from the
            // IoC container, so the container needs an IDbConnectionFactory registered before any
            // context is used.
            Database.DefaultConnectionFactory = IocContainer.Get<System.Data.Entity.Infrastructure.IDbConnectionFactory>();
            // A null initializer stops EF from creating the database, running migrations or
            // checking the model against the stored schema. A mapping that no longer matches the
            // tables therefore shows up only as SQL errors when a query or save runs.
            Database.SetInitializer<EfContext>(null);
        }

        /// <summary>
        /// DbContext fills in these public get/set DbSet properties while the context is
        /// constructed, so each set is ready to query without being assigned.
        /// </summary>
        public DbSet<CyleVelDirectory> Directories { get; set; }

        public DbSet<CyleVelFile> Files { get; set; }

        public DbSet<CyleVelDeletedItem> DeletedItems { get; set; }

        /// <summary>
        /// Named IgnoredFiles, but its rows are CyleVelFileFilter entities stored in the
        /// FILEFILTERS table.
        /// </summary>
        public DbSet<CyleVelFileFilter> IgnoredFiles { get; set; }

        public DbSet<CyleVelQuarantineItem> QuarantineItems { get; set; }

        #region Metadata

        /// <summary>
        /// The metadata sets share directory and file name values with Directories and Files, but
        /// the model declares no relationship between the two groups, so each side is saved and
        /// deleted on its own.
        /// </summary>
        public DbSet<CyleVelFileMetaData> FileMetaData { get; set; }

        public DbSet<CyleVelDirectoryMetaData> DirectoryMetaData { get; set; }

        /// <summary>
        /// Jump actions hang off their metadata rows through required relationships set up in
        /// OnModelCreating.
        /// </summary>
        public DbSet<CyleVelFileMetaDataJumpAction> FileMetaDataJumpActions { get; set; }

        public DbSet<CyleVelDirectoryMetaDataJumpAction> DirectoryMetaDataJumpActions { get; set; } 

        #endregion

        #region Synchronization Error

        /// <summary>
        /// The element type comes through the alias at the top of the file, which fixes it to the
        /// class in the Core.Error namespace.
        /// </summary>
        public DbSet<CyleVelSynchronizationErrorData> SynchronizationErrors { get; set; } 

        #endregion

        #region Activity Log

        public DbSet<CyleVelActivityLogData> ActivityLog { get; set; }
        
        #endregion

        /// <summary>
        /// EF calls this once per context type to build the model and caches the result for the
        /// rest of the process, so the mapping cannot vary per instance. Fluent calls on the same
        /// entity and property accumulate, so a property configured in several statements ends up
        /// with all of their settings.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            #region CyleVelDirectory Configuration

            modelBuilder.Entity<CyleVelDirectory>()
                .ToTable("SYNCDIRECTORIES");

            // Together with the two statements below, DirectoryName becomes the primary key: a
            // required nvarchar(260) column named Directory_Name. EF rejects a change to the key
            // of a tracked entity, so a different directory name must be stored as a new row.
            modelBuilder.Entity<CyleVelDirectory>()
                .Property(d => d.DirectoryName)
                .HasColumnName("Directory_Name")
                .HasColumnType("nvarchar").HasMaxLength(260);

            modelBuilder.Entity<CyleVelDirectory>()
                .Property(d => d.DirectoryName).IsRequired();

            modelBuilder.Entity<CyleVelDirectory>()
                .HasKey(d => d.DirectoryName);

            // Same 260-character limit as the key, but not marked required, so a directory may
            // have no remote name.
            modelBuilder.Entity<CyleVelDirectory>()
                .Property(d => d.RemoteDirectoryName)
                .HasColumnName("Remote_Directory_Name")
                .HasColumnType("nvarchar").HasMaxLength(260);
            
            // Local and acknowledged checksums are both nvarchar(32), and neither is required for
            // directories, unlike the file checksum further down.
            modelBuilder.Entity<CyleVelDirectory>()
                .Property(d => d.Checksum)
                .HasColumnName("CHECKSUM")
                .HasColumnType("nvarchar").HasMaxLength(32);

            // Only the column name is set here, so the column type follows EF's default for the
            // property's CLR type; the same holds for VIRTUAL below.
            modelBuilder.Entity<CyleVelDirectory>()
                .Property(d => d.ChecksumCreatedOn)
                .HasColumnName("CHECKSUM_CREATED_ON");
            
            modelBuilder.Entity<CyleVelDirectory>()
                .Property(d => d.AcknowledgedChecksum)
                .HasColumnName("ACKNOWLEDGED_CHECKSUM")
                .HasColumnType("nvarchar").HasMaxLength(32);

            modelBuilder.Entity<CyleVelDirectory>()
                .Property(d => d.Virtual)
                .HasColumnName("VIRTUAL");

            #endregion

            #region CyleVelFile Configuration

            // FILEINFOS holds one row per tracked file and depends on SYNCDIRECTORIES through its
            // DIRECTORY_NAME column.
            modelBuilder.Entity<CyleVelFile>()
              .ToTable("FILEINFOS");

            modelBuilder.Entity<CyleVelFile>()
                .Property(f => f.FileName)
                .HasColumnName("FILENAME")
                .HasColumnType("nvarchar").HasMaxLength(260);

            modelBuilder.Entity<CyleVelFile>()
                .Property(f => f.FileName).IsRequired();

            modelBuilder.Entity<CyleVelFile>()
                .Property(f => f.Checksum)
                .HasColumnName("CHECKSUM")
                .HasColumnType("nvarchar").HasMaxLength(32);

            modelBuilder.Entity<CyleVelFile>()
                .Property(f => f.ChecksumCreatedOn)
                .HasColumnName("CHECKSUM_CREATED_ON");

            modelBuilder.Entity<CyleVelFile>()
                .Property(f => f.AcknowledgedChecksum)
                .HasColumnName("ACKNOWLEDGED_CHECKSUM")
                .HasColumnType("nvarchar").HasMaxLength(32);

            // This second statement on Checksum adds NOT NULL to the nvarchar(32) CHECKSUM mapping
            // above. Every file row therefore needs a checksum, while a directory row may have
            // none.
            modelBuilder.Entity<CyleVelFile>()
                .Property(f => f.Checksum)
                .IsRequired();

            modelBuilder.Entity<CyleVelFile>()
                .Property(f => f.DirectoryName)
                .IsRequired();

            // The same file name may appear once per directory: ("a.txt", "Docs") and ("a.txt",
            // "Photos") are two rows, but a second ("a.txt", "Docs") collides on save.
            modelBuilder.Entity<CyleVelFile>()
                .HasKey(f => new { f.FileName, f.DirectoryName });

            // Each file must point to a CyleVelDirectory whose DirectoryName equals the file's
            // DirectoryName, and Directory.Files is the inverse collection. EF's conventions make
            // a required one-to-many relationship cascade on delete, so removing a directory
            // through the context also removes its tracked files. What the database itself does
            // depends on the existing table, since EF does not create it here.
            modelBuilder.Entity<CyleVelFile>()
                .HasRequired(f => f.Directory)
                .WithMany(d => d.Files)
                .HasForeignKey(f => f.DirectoryName);

            modelBuilder.Entity<CyleVelFile>()
                .Property(f => f.Virtual)
                .HasColumnName("VIRTUAL");

            // Gives the foreign key the same nvarchar(260) type as the Directory_Name key it
            // references.
            modelBuilder.Entity<CyleVelFile>()
                .Property(f => f.DirectoryName)
                .HasColumnName("DIRECTORY_NAME")
                .HasColumnType("nvarchar").HasMaxLength(260);

            #endregion

            #region CyleVelDirectoryMetaData Configuration

            // Unlike SYNCDIRECTORIES and FILEINFOS, the metadata tables set no lengths or column
            // types, so EF's defaults for the CLR types apply.
            modelBuilder.Entity<CyleVelDirectoryMetaData>()
              .ToTable("DIRECTORY_METADATA");

            modelBuilder.Entity<CyleVelDirectoryMetaData>()
              .Property(md => md.DirectoryName)
              .HasColumnName("DIRECTORY_NAME");

            // DirectoryId is an ordinary column; the key of this table is DirectoryName, declared
            // below.
            modelBuilder.Entity<CyleVelDirectoryMetaData>()
                .Property(md => md.DirectoryId)
                .HasColumnName("DIRECTORY_ID");

            modelBuilder.Entity<CyleVelDirectoryMetaData>()
              .Property(md => md.RemoteDirectoryName)
              .HasColumnName("REMOTE_DIRECTORY_NAME");

            modelBuilder.Entity<CyleVelDirectoryMetaData>()
                .HasKey(md => md.DirectoryName);

            modelBuilder.Entity<CyleVelDirectoryMetaData>()
                .Property(md => md.CreatedBy)
                .HasColumnName("CREATED_BY");

            modelBuilder.Entity<CyleVelDirectoryMetaData>()
                .Property(md => md.CreatedOn)
                .HasColumnName("CREATED_ON");

            modelBuilder.Entity<CyleVelDirectoryMetaData>()
                .Property(md => md.ModifiedOn)
                .HasColumnName("MODIFIED_ON");

            modelBuilder.Entity<CyleVelDirectoryMetaData>()
                .Property(md => md.Shared)
                .HasColumnName("SHARED");
            
            modelBuilder.Entity<CyleVelDirectoryMetaData>()
                .Property(md => md.DefaultFolder)
                .HasColumnName("DEFAULT_FOLDER");

            // Only the column name is mapped; the model stores whatever string the property holds
            // and does no JSON handling itself.
            modelBuilder.Entity<CyleVelDirectoryMetaData>()
                .Property(md => md.ExtendedPermissionJson)
                .HasColumnName("EXTENDED_PERMISSION_JSON");

            #endregion

            #region CyleVelFileMetaData Configuration

            // FILE_METADATA copies the FILEINFOS composite key, but its parent is the directory
            // metadata row, not the SYNCDIRECTORIES row.
            modelBuilder.Entity<CyleVelFileMetaData>()
              .ToTable("FILE_METADATA");

            modelBuilder.Entity<CyleVelFileMetaData>()
              .Property(m => m.FileName)
              .HasColumnName("FILENAME");

            modelBuilder.Entity<CyleVelFileMetaData>()
                .Property(m => m.CreatedOn)
                .HasColumnName("CREATED_ON");

            modelBuilder.Entity<CyleVelFileMetaData>()
                .Property(m => m.CreatedBy)
                .HasColumnName("CREATED_BY");
            
            modelBuilder.Entity<CyleVelFileMetaData>()
                .Property(m => m.CreatedByEmail)
                .HasColumnName("CREATED_BY_EMAIL");

            modelBuilder.Entity<CyleVelFileMetaData>()
                .Property(m => m.ModifiedOn)
                .HasColumnName("MODIFIED_ON");

            modelBuilder.Entity<CyleVelFileMetaData>()
                .Property(m => m.ModifiedBy)
                .HasColumnName("MODIFIED_BY");

            modelBuilder.Entity<CyleVelFileMetaData>()
                .Property(m => m.PreviewUrl)
                .HasColumnName("PREVIEW_URL");

            modelBuilder.Entity<CyleVelFileMetaData>()
                .Property(m => m.ThumbnailUrl)
                .HasColumnName("THUMBNAIL_URL");
            
            modelBuilder.Entity<CyleVelFileMetaData>()
                .Property(m => m.Shared)
                .HasColumnName("SHARED");
            
            modelBuilder.Entity<CyleVelFileMetaData>()
                .Property(m => m.Locked)
                .HasColumnName("LOCKED");

            modelBuilder.Entity<CyleVelFileMetaData>()
                .Property(m => m.DirectoryName)
                .HasColumnName("DIRECTORY_NAME");

            // Key order is FileName then DirectoryName; the jump-action foreign key below must
            // list its properties in this same order.
            modelBuilder.Entity<CyleVelFileMetaData>()
                .HasKey(m => new { m.FileName, m.DirectoryName });

            modelBuilder.Entity<CyleVelFileMetaData>()
                .Property(m => m.ExtendedObjectPermissionJson)
                .HasColumnName("EXTENDED_OBJECT_PERMISSION_JSON");
            
            // A file metadata row can be saved only if a directory metadata row with the same
            // DirectoryName exists or is added in the same save.
            modelBuilder.Entity<CyleVelFileMetaData>()
                .HasRequired(m => m.DirectoryMetaData)
                .WithMany(md => md.FileMetaData)
                .HasForeignKey(m => m.DirectoryName);

            #endregion

            #region CyleVelFileMetaDataJumpAction Configuration

            modelBuilder.Entity<CyleVelFileMetaDataJumpAction>()
                .ToTable("FILE_METADATA_JUMPACTIONS");
            modelBuilder.Entity<CyleVelFileMetaDataJumpAction>()
                .Property(j => j.Name)
                .HasColumnName("NAME");
            modelBuilder.Entity<CyleVelFileMetaDataJumpAction>()
                .Property(j => j.DirectoryName)
                .HasColumnName("DIRECTORY_NAME");
            modelBuilder.Entity<CyleVelFileMetaDataJumpAction>()
                .Property(j => j.FileName)
                .HasColumnName("FILENAME");
            // Name leads the key so one file's metadata can hold several jump actions, one per
            // distinct name.
            modelBuilder.Entity<CyleVelFileMetaDataJumpAction>()
                .HasKey(j => new { j.Name, j.DirectoryName, j.FileName });
            // EF pairs composite foreign key properties with the principal key by position. {
            // FileName, DirectoryName } here lines up with the FILE_METADATA key { FileName,
            // DirectoryName }; swapping the two would match file names against directory names.
            modelBuilder.Entity<CyleVelFileMetaDataJumpAction>()
                .HasRequired(j => j.MetaData)
                .WithMany(m => m.JumpActions)
                .HasForeignKey(j => new { j.FileName, j.DirectoryName });

            #endregion

            #region CyleVelDirectoryMetaDataJumpAction Configuration

            modelBuilder.Entity<CyleVelDirectoryMetaDataJumpAction>()
                .ToTable("DIRECTORY_METADATA_JUMPACTIONS");
            modelBuilder.Entity<CyleVelDirectoryMetaDataJumpAction>()
                .Property(j => j.Name)
                .HasColumnName("NAME");
            modelBuilder.Entity<CyleVelDirectoryMetaDataJumpAction>()
                .Property(j => j.DirectoryName)
                .HasColumnName("DIRECTORY_NAME");
            // At most one jump action per name for each directory.
            modelBuilder.Entity<CyleVelDirectoryMetaDataJumpAction>()
                .HasKey(j => new { j.Name, j.DirectoryName });
            // A single-column foreign key onto the DirectoryName key of DIRECTORY_METADATA;
            // DirectoryMetaData.JumpActions is the inverse collection.
            modelBuilder.Entity<CyleVelDirectoryMetaDataJumpAction>()
                .HasRequired(j => j.MetaData)
                .WithMany(m => m.JumpActions)
                .HasForeignKey(j => j.DirectoryName);

            #endregion

            #region CyleVelDeletedItem Configuration

            // No HasKey is given for deleted items, so EF's convention takes the property named Id
            // as the key. The IsRequired calls below make every column of this table non-nullable.
            modelBuilder.Entity<CyleVelDeletedItem>()
              .ToTable("DELETEDITEMS");

            modelBuilder.Entity<CyleVelDeletedItem>()
              .Property(i => i.Id)
              .HasColumnName("ID");

            modelBuilder.Entity<CyleVelDeletedItem>()
              .Property(i => i.FullName)
              .HasColumnName("FULLNAME");

            modelBuilder.Entity<CyleVelDeletedItem>()
              .Property(i => i.OriginalFullName)
              .HasColumnName("ORIGINAL_FULLNAME");

            modelBuilder.Entity<CyleVelDeletedItem>()
              .Property(i => i.Checksum)
              .HasColumnName("CHECKSUM");

            modelBuilder.Entity<CyleVelDeletedItem>()
              .Property(i => i.DeletedOn)
              .HasColumnName("DELETED_ON");

            modelBuilder.Entity<CyleVelDeletedItem>()
                .Property(i => i.Id)
                .IsRequired();

            modelBuilder.Entity<CyleVelDeletedItem>()
                .Property(i => i.FullName)
                .IsRequired();

            modelBuilder.Entity<CyleVelDeletedItem>()
                .Property(i => i.OriginalFullName)
                .IsRequired();
            
            modelBuilder.Entity<CyleVelDeletedItem>()
                .Property(i => i.Checksum)
                .IsRequired();

            modelBuilder.Entity<CyleVelDeletedItem>()
                .Property(i => i.DeletedOn)
                .IsRequired();

            #endregion

            #region CyleVelFileFilter Configuration

            // Unlike deleted items, the filter key is declared explicitly as Id.
            modelBuilder.Entity<CyleVelFileFilter>()
                .ToTable("FILEFILTERS");

            modelBuilder.Entity<CyleVelFileFilter>()
                .Property(i => i.Id)
                .HasColumnName("ID");

            modelBuilder.Entity<CyleVelFileFilter>()
                .Property(i => i.Pattern)
                .HasColumnName("PATTERN");

            // The creation time is persisted through the string property CreatedOnString, while
            // the other tables map a property named CreatedOn to their CREATED_ON column.
            modelBuilder.Entity<CyleVelFileFilter>()
                .Property(i => i.CreatedOnString)
                .HasColumnName("CREATED_ON");

            modelBuilder.Entity<CyleVelFileFilter>()
                .Property(i => i.CreatedBy)
                .HasColumnName("CREATED_BY");

            modelBuilder.Entity<CyleVelFileFilter>()
                .Property(i => i.Description)
                .HasColumnName("DESCRIPTION");

            // GlobPattern is the only filter column not marked required; Id, Pattern,
            // CreatedOnString, CreatedBy and Description all are.
            modelBuilder.Entity<CyleVelFileFilter>()
                .Property(i => i.GlobPattern)
                .HasColumnName("GLOBPATTERN");

            modelBuilder.Entity<CyleVelFileFilter>()
                .Property(i => i.Id)
                .IsRequired();

            modelBuilder.Entity<CyleVelFileFilter>()
                .HasKey(i => i.Id);

            modelBuilder.Entity<CyleVelFileFilter>()
                .Property(i => i.Pattern)
                .IsRequired();

            modelBuilder.Entity<CyleVelFileFilter>()
                .Property(i => i.CreatedOnString)
                .IsRequired();

            modelBuilder.Entity<CyleVelFileFilter>()
                .Property(i => i.CreatedBy)
                .IsRequired();

            modelBuilder.Entity<CyleVelFileFilter>()
                .Property(i => i.Description)
                .IsRequired();

            #endregion

            #region CyleVelQuarantineItem Configuration

            // QUARANTINEITEMS is keyed by Directory plus FileName (declared at the end of this
            // region), so at most one quarantine row exists per file. The directory property here
            // is Directory, not DirectoryName as in the other tables.
            modelBuilder.Entity<CyleVelQuarantineItem>()
                .ToTable("QUARANTINEITEMS");

            modelBuilder.Entity<CyleVelQuarantineItem>()
                .Property(q => q.Directory)
                .HasColumnName("DIRECTORY");

            modelBuilder.Entity<CyleVelQuarantineItem>()
                .Property(q => q.FileName)
                .HasColumnName("FILENAME");

            modelBuilder.Entity<CyleVelQuarantineItem>()
                .Property(q => q.CreatedOn)
                .HasColumnName("CREATED_ON");

            modelBuilder.Entity<CyleVelQuarantineItem>()
                .Property(q => q.CreatedBy)
                .HasColumnName("CREATED_BY");

            modelBuilder.Entity<CyleVelQuarantineItem>()
                .Property(q => q.Description)
                .HasColumnName("DESCRIPTION");

            // All five quarantine properties are required, so EF validation rejects a save in
            // which any of them is null.
            modelBuilder.Entity<CyleVelQuarantineItem>()
                .Property(q => q.Directory)
                .IsRequired();

            modelBuilder.Entity<CyleVelQuarantineItem>()
                .Property(q => q.FileName)
                .IsRequired();

            modelBuilder.Entity<CyleVelQuarantineItem>()
                .Property(q => q.CreatedOn)
                .IsRequired();

            modelBuilder.Entity<CyleVelQuarantineItem>()
                .Property(q => q.CreatedBy)
                .IsRequired();

            modelBuilder.Entity<CyleVelQuarantineItem>()
                .Property(q => q.Description)
                .IsRequired();

            modelBuilder.Entity<CyleVelQuarantineItem>()
                .HasKey(q => new{q.Directory, q.FileName});
            
            #endregion

            #region CyleVelSynchronizationError Configuration

            // Like deleted items, sync errors rely on the Id convention for their key. No column
            // here is marked required, so nullable properties may be saved as null.
            modelBuilder.Entity<CyleVelSynchronizationErrorData>()
                .ToTable("SYNCERRORS");

            modelBuilder.Entity<CyleVelSynchronizationErrorData>()
                .Property(e => e.Id)
                .HasColumnName("ID");

            modelBuilder.Entity<CyleVelSynchronizationErrorData>()
                .Property(e => e.CreatedOn)
                .HasColumnName("CREATED_ON");

            modelBuilder.Entity<CyleVelSynchronizationErrorData>()
                .Property(e => e.CreatedBy)
                .HasColumnName("CREATED_BY");

            modelBuilder.Entity<CyleVelSynchronizationErrorData>()
                .Property(e => e.Directory)
                .HasColumnName("DIRECTORY");

            modelBuilder.Entity<CyleVelSynchronizationErrorData>()
                .Property(e => e.FileName)
                .HasColumnName("FILENAME");

            modelBuilder.Entity<CyleVelSynchronizationErrorData>()
                .Property(e => e.Message)
                .HasColumnName("MESSAGE");

            modelBuilder.Entity<CyleVelSynchronizationErrorData>()
                .Property(e => e.AccountId)
                .HasColumnName("ACCOUNT_ID");

            modelBuilder.Entity<CyleVelSynchronizationErrorData>()
                .Property(e => e.FolderMappingId)
                .HasColumnName("FOLDERMAPPING_ID");

            modelBuilder.Entity<CyleVelSynchronizationErrorData>()
                .Property(e => e.IsRead)
                .HasColumnName("IS_READ");

            modelBuilder.Entity<CyleVelSynchronizationErrorData>()
                .Property(e => e.AffectSyncState)
                .HasColumnName("AFFECT_SYNC_STATE");

            modelBuilder.Entity<CyleVelSynchronizationErrorData>()
                .Property(e => e.ErrorClass)
                .HasColumnName("ERROR_CLASS");

            modelBuilder.Entity<CyleVelSynchronizationErrorData>()
                .Property(e => e.ErrorValue)
                .HasColumnName("ERROR_VALUE");

            #endregion

            #region CyleVelActivityLogData Configuration

            // ACTIVITYLOG has an explicit key on Id, declared at the end of this region.
            modelBuilder.Entity<CyleVelActivityLogData>()
                .ToTable("ACTIVITYLOG");

            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.Id)
                .HasColumnName("ID");

            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.CreatedOn)
                .HasColumnName("CREATED_ON");

            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.Directory)
                .HasColumnName("DIRECTORY");

            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.DirectoryId)
                .HasColumnName("DIRECTORY_ID");

            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.FileName)
                .HasColumnName("FILENAME");

            // The OldName property maps to a column named OLD_FILENAME, so the column and property
            // names differ here.
            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.OldName)
                .HasColumnName("OLD_FILENAME");

            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.ActivityType)
                .HasColumnName("ACTIVITY_TYPE");

            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.OriginDestination)
                .HasColumnName("ORIGIN_DESTINATION");

            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.CreatedBy)
                .HasColumnName("CREATED_BY");
            
            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.ModifiedBy)
                .HasColumnName("MODIFIED_BY");
            
            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.DisplayName)
                .HasColumnName("DISPLAYNAME");

            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.IsDirectory)
                .HasColumnName("IS_DIRECTORY");

            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.StackCount)
                .HasColumnName("STACK_COUNT");

            // Participant lists are stored as raw JSON strings; this mapping treats them as
            // ordinary column values.
            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.AddedParticipantsJson)
                .HasColumnName("ADDED_PARTICIPANTS_JSON");

            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.RemovedParticipantsJson)
                .HasColumnName("REMOVED_PARTICIPANTS_JSON");
            
            modelBuilder.Entity<CyleVelActivityLogData>()
                .Property(a => a.HasLink)
                .HasColumnName("HAS_LINK");

            // An anonymous type with one member gives the same single-column key as HasKey(a =>
            // a.Id).
            modelBuilder.Entity<CyleVelActivityLogData>()
                .HasKey(a => new { a.Id });

            #endregion
            
            // Types().Configure registers a lightweight convention that runs for every entity type
            // in the model, including all those configured above.
            modelBuilder.Types().Configure(c =>
            {
                // Only non-public instance properties are returned, so a public isActive is left
                // to the normal conventions. The name match below is exact and case-sensitive, so
                // IsActive or ISACTIVE would not be picked up.
                var propertyInfos = c.ClrType.GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // EF's conventions skip non-public properties; calling Property on one brings it
                // into the model and stores it in a column named IsActive.
                foreach (var propertyInfo in propertyInfos.Where(p => p.Name == "isActive"))
                    c.Property(propertyInfo).HasColumnName("IsActive");
            });

            // Called after all explicit configuration, so the base class runs last on the finished
            // builder.
            base.OnModelCreating(modelBuilder);
        }
    }
}
