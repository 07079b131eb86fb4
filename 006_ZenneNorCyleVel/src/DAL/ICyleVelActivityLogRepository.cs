/*
 * Repository contract for CyleVelActivityLogData: read all records or those within a day count,
 * create, delete, and delete everything.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.ActivityLog;

namespace ZenneNor.CyleVel.DAL
{
    public interface ICyleVelActivityLogRepository
    {
        IList<CyleVelActivityLogData> GetAll();

        IList<CyleVelActivityLogData> GetAll(int days);

        void Create(params CyleVelActivityLogData[] data);

        void Delete(params CyleVelActivityLogData[] data);

        void DeleteAll();
    }
}
