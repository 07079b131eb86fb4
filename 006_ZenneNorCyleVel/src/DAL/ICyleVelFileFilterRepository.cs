/*
 * Repository contract for CyleVelFileFilter records: get all, and create, update or delete one at
 * a time.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.DAL
{
    public interface ICyleVelFileFilterRepository
    {
        IList<CyleVelFileFilter> GetAll();

        void Create(CyleVelFileFilter fileFilter);

        void Delete(CyleVelFileFilter fileFilter);

        void Update(CyleVelFileFilter fileFilter);
    }
}
