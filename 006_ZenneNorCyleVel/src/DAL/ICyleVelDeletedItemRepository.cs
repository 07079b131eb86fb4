/*
 * Repository contract for CyleVelDeletedItem records, looked up by checksum, full name, original
 * full name or deletion time, plus create and delete.
 */
using System;
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.DAL
{
    public interface ICyleVelDeletedItemRepository
    {
        IEnumerable<CyleVelDeletedItem> GetAll();

        IEnumerable<CyleVelDeletedItem> FindByChecksum(string checksum);

        /// <summary>
        /// FindByFullName returns one item, while FindAllByFullName returns a List for the same
        /// key.
        /// </summary>
        CyleVelDeletedItem FindByFullName(string name);

        List<CyleVelDeletedItem> FindAllByFullName(string name);

        CyleVelDeletedItem FindByOriginalFullName(string name);

        IEnumerable<CyleVelDeletedItem> FindDeletedBefore(DateTime t);

        void Create(CyleVelDeletedItem item);

        void Delete(CyleVelDeletedItem item);
    }
}
