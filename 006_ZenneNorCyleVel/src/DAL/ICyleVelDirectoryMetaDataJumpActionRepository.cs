/*
 * Repository contract for CyleVelDirectoryMetaDataJumpAction records: bulk create and delete,
 * delete all or per CyleVelDirectory, and lookup by name that returns a List.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.DAL
{
    public interface ICyleVelDirectoryMetaDataJumpActionRepository
    {
        void Create(params CyleVelDirectoryMetaDataJumpAction[] jumpActions);

        void Delete(params CyleVelDirectoryMetaDataJumpAction[] jumpActions);

        void DeleteAll();

        List<CyleVelDirectoryMetaDataJumpAction> FindByName(string name);

        void DeleteForDirectory(CyleVelDirectory directory);
    }
}
