/*
 * Repository contract for CyleVelDirectoryMetaData: list all or default records, create, update,
 * bulk delete, and delete all or per CyleVelDirectory.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.DAL
{
    public interface ICyleVelDirectoryMetadataRepository
    {
        IEnumerable<CyleVelDirectoryMetaData> GetAll();

        /// <summary>
        /// FindByName yields one record, while FindForDirectory yields a list for a path.
        /// </summary>
        CyleVelDirectoryMetaData FindByName(string name);

        IList<CyleVelDirectoryMetaData> FindForDirectory(string path);

        IEnumerable<CyleVelDirectoryMetaData> FindDefault();

        void Create(CyleVelDirectoryMetaData metaData);

        void Update(CyleVelDirectoryMetaData metaData);

        void Delete(params CyleVelDirectoryMetaData[] metaData);

        void DeleteAll();

        void DeleteForDirectory(CyleVelDirectory directory);
    }
}
