/*
 * Models one synchronized directory: its local and remote path, its files, and both a computed and
 * a server-acknowledged checksum. Both times are kept in UTC, and a reflection helper builds
 * shallow copies that leave out related entities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.FileSystem {
    public class CyleVelDirectory {

        // the actual directory path
        public string DirectoryName { get; set; }

        // the remote directory path
        public string RemoteDirectoryName { get; set; }

        // list of files in this directory
        public virtual List<CyleVelFile> Files { get; set; }

        // the calculated checksum of this folder
        public string Checksum { get; set; }

        [NotMapped]
        private DateTime ChecksumCreatedOnInternal { get; set; }
        
        
        /// <summary>
        /// The getter and setter both call ToUniversalTime, so an Unspecified or Local value is
        /// shifted as if local time. For example, 10:00 local at UTC+2 is stored and returned as
        /// 08:00 UTC.
        /// </summary>
        public DateTime ChecksumCreatedOn {
            get { return ChecksumCreatedOnInternal.ToUniversalTime(); }
            set { ChecksumCreatedOnInternal = value.ToUniversalTime(); }
        }

        public string AcknowledgedChecksum { get; set; }

        public bool Virtual { get; set; }


        public override string ToString() {
            return string.Format("{0} - [{1}]", DirectoryName, Checksum);
        }

        /// <summary>
        /// Copies only public properties that can be read and written, are not NotMapped, and whose
        /// getter is not virtual. So Files and the private backing field are skipped, while
        /// ChecksumCreatedOn is copied through its UTC getter and setter. Reference values such as
        /// strings are shared, not cloned.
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
