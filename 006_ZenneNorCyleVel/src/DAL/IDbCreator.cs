/*
 * Contract for the database lifecycle: create the database if missing with optional commands,
 * remove it, back it up by id, update it to a DbVersion, and list the update tasks.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.DAL.DBUpdate;

namespace ZenneNor.CyleVel.DAL
{
    public interface IDbCreator
    {
        IReadOnlyCollection<DbUpdateTask> UpdateTasks { get; }

        bool CreateDatabaseIfNotExists(IList<string> commands = null);

        void RemoveDatabase();

        bool BackupDatabase(string id);

        DbVersion UpdateDatabase();
    }
}
