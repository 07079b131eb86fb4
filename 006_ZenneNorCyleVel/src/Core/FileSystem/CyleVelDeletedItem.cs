/*
 * Records a file that has been moved into the trash folder, pairing its path inside the trash with
 * its original path and its content checksum, along with the time it was removed.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public class CyleVelDeletedItem
    {      
        public long Id { get; set; }

        [NotMapped]
        private DateTime DeletedOnInternal { get; set; }

        /// <summary>
        /// Both the getter and the setter convert to UTC, so a local time assigned here reads back
        /// as the matching UTC instant; the backing property carries NotMapped, so it is excluded
        /// from mapping.
        /// </summary>
        public DateTime DeletedOn
        {
          get { return DeletedOnInternal.ToUniversalTime(); }
          set { DeletedOnInternal = value.ToUniversalTime(); }
        }

        public string FullName { get; set; }
        public string OriginalFullName { get; set; }
        public string Checksum { get; set; }
    }
}
