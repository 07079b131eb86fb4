/*
 * Repository contract for CyleVelFileMetaData: list all, find one by full name, create, update,
 * bulk delete, delete all, or delete per CyleVelDirectory.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.DAL
{
    public interface ICyleVelFileMetadataRepository
    {
        IEnumerable<CyleVelFileMetaData> GetAll();

        CyleVelFileMetaData FindByFullName(string fullName);

        void Create(CyleVelFileMetaData metaData);

        void Update(CyleVelFileMetaData metaData);

        void Delete(params CyleVelFileMetaData[] metaData);

        void DeleteAll();

        void DeleteForDirectory(CyleVelDirectory directory);
    }
}
