/*
 * Repository contract for CyleVelFileMetaDataJumpAction records; creation is named Add, and it
 * offers bulk delete, delete all and per-directory delete.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.DAL
{
    public interface ICyleVelFileMetaDataJumpActionRepository
    {
        List<CyleVelFileMetaDataJumpAction> FindByFullName(string fullName);

        void Add(params CyleVelFileMetaDataJumpAction[] jumpActions);

        void Delete(params CyleVelFileMetaDataJumpAction[] jumpActions);

        void DeleteAll();

        void DeleteForDirectory(CyleVelDirectory directory);
    }
}
