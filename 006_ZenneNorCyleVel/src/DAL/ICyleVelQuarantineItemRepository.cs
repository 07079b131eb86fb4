/*
 * Repository contract for CyleVelQuarantineItem: list all, find by full file name or the
 * not-existing set, create, and bulk delete.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.DAL
{
    public interface ICyleVelQuarantineItemRepository
    {
        IEnumerable<CyleVelQuarantineItem> GetAll();

        CyleVelQuarantineItem FindByFullName(string fullFileName);

        IEnumerable<CyleVelQuarantineItem> FindNotExisting();

        void Create(CyleVelQuarantineItem quarantineItem);

        void Delete(params CyleVelQuarantineItem[] quarantineItems);
    }
}
