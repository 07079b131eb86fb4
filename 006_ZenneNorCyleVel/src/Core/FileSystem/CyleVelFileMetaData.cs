/*
 * Holds the data for one file inside a directory: creator and modifier ids, creator email,
 * timestamps, preview and thumbnail URLs, sharing and lock flags, permission JSON and a version
 * string. It links to its parent through DirectoryName and the DirectoryMetaData navigation
 * property, and carries a collection of file jump actions.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public class CyleVelFileMetaData
    {
        public string FileName { get; set; }
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        public string CreatedByEmail { get; set; }
        public DateTime ModifiedOn { get; set; }
        public int ModifiedBy { get; set; }
        public string PreviewUrl { get; set; }
        public string ThumbnailUrl { get; set; }
        public bool Shared { get; set; }
        public bool Locked { get; set; }
        public string DirectoryName { get; set; }
        public virtual CyleVelDirectoryMetaData DirectoryMetaData { get; set; }
        public virtual ICollection<CyleVelFileMetaDataJumpAction> JumpActions { get; set; }
        public string ExtendedObjectPermissionJson { get; set; }
        public string Version { get; set; }
    }
}
