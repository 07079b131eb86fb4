/*
 * Holds the data for one directory: its local and remote names, creation and modification times,
 * sharing and default flags, and permission JSON, plus the file metadata and jump actions attached
 * to it. CyleVelFileMetaData and CyleVelDirectoryMetaDataJumpAction point back here through their
 * own navigation properties.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public class CyleVelDirectoryMetaData
    {
        public string DirectoryName { get; set; }
        public string RemoteDirectoryName { get; set; }
        public virtual List<CyleVelFileMetaData> FileMetaData { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public bool Shared { get; set; }
        public bool DefaultFolder { get; set; }
        public virtual ICollection<CyleVelDirectoryMetaDataJumpAction> JumpActions { get; set; }
        /// <summary>
        /// Nullable, so a directory can be stored without a creator; CyleVelFileMetaData.CreatedBy
        /// is a plain int.
        /// </summary>
        public int? CreatedBy { get; set; }
        public string DirectoryId { get; set; }
        public string ExtendedPermissionJson { get; set; }
    }
}
