/*
 * Models one file of a synchronized directory, holding its checksums and times like the directory
 * entity. It builds its full path from the linked directory and offers the same property-based
 * shallow copy.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.FileSystem {
    public class CyleVelFile {


        // the file name
        public string FileName { get; set; }

        // the full path of this file
        public string FullName {
            // Joins the two names with no separator, so DirectoryName needs a trailing backslash.
            // "C:\Data\" plus "a.txt" gives "C:\Data\a.txt", while "C:\Data" would give
            // "C:\Dataa.txt". When no directory is linked, the result is null.
            get {
                if (Directory != null)
                    return Directory.DirectoryName + FileName;
                return null;
            }
        }

        // the calculated checksum of this file
        public string Checksum { get; set; }

        [NotMapped]
        private DateTime ChecksumCreatedOnInternal { get; set; }


        public DateTime ChecksumCreatedOn {
            get { return ChecksumCreatedOnInternal.ToUniversalTime(); }
            set { ChecksumCreatedOnInternal = value.ToUniversalTime(); }
        }

        public string AcknowledgedChecksum { get; set; }

        /// <summary>
        /// This is a stored string, independent of the Directory navigation property. FullName does
        /// not read it.
        /// </summary>
        public string DirectoryName { get; set; }

        // the folder this file belongs to
        public virtual CyleVelDirectory Directory { get; set; }

        public bool Virtual { get; set; }
        
        public override string ToString() {
            return string.Format("{0} - [{1}]", FileName , Checksum);
        }

        /// <summary>
        /// For CyleVelFile, the Directory property (virtual getter) and FullName (no setter) are
        /// left out. The copy therefore keeps DirectoryName but has no linked directory, so its
        /// FullName is null.
        /// </summary>
        public TEntity ShallowCopyEntity<TEntity>(TEntity source) where TEntity : class, new() {
            var piList = typeof(TEntity).GetProperties()
                .Where(p => p.CanRead && p.CanWrite &&
                            p.GetCustomAttributes(typeof(NotMappedAttribute), true).Length == 0)
                .Where(p => !p.GetGetMethod().IsVirtual);

            var retVal = new TEntity();

            foreach (var pi in piList) {
                pi.SetValue(retVal, pi.GetValue(source, null), null);
            }
            return retVal;
        }

    }
}
