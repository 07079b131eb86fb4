/*
 * Bundles one repository per kind of stored sync data (directories, files, deleted, quarantined,
 * metadata, jump actions, errors, activity log) behind a single object, so callers take
 * repositories from it, make changes, then call SaveChanges.
 */
using System;

namespace ZenneNor.CyleVel.DAL {
    /// <summary>
    /// Extends IDisposable, so each instance should be disposed once its repositories are no longer
    /// needed.
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        ICyleVelDirectoryRepository CyleVelDirectoryRepository { get; }
        
        ICyleVelFileRepository CyleVelFileRepository { get; }

        ICyleVelDeletedItemRepository CyleVelDeletedItemRepository { get; }

        ICyleVelFileFilterRepository CyleVelFileFilterRepository { get; }

        ICyleVelQuarantineItemRepository CyleVelQuarantineItemRepository { get; }

        ICyleVelSynchronizationErrorRepository CyleVelSynchronizationErrorRepository { get; }
        ICyleVelFileMetadataRepository CyleVelFileMetadataRepository { get; }
        ICyleVelDirectoryMetadataRepository CyleVelDirectoryMetadataRepository { get; }
        ICyleVelFileMetaDataJumpActionRepository CyleVelFileMetaDataJumpRepository { get; }
        ICyleVelDirectoryMetaDataJumpActionRepository CyleVelDirectoryMetaDataJumpActionRepository { get; }
        ICyleVelActivityLogRepository CyleVelActivityLogRepository { get; }

        /// <summary>
        /// When the argument is omitted, the compiler fills callerName with the calling member's
        /// name.
        /// </summary>
        void SaveChanges([System.Runtime.CompilerServices.CallerMemberName] String callerName = "");
    }
}
