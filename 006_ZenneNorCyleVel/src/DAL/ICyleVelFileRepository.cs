/*
 * Repository contract for CyleVelFile records. They can be listed globally, per root or per
 * folder, and found by id, name, remote name, checksum, recency or virtual state. The contract
 * also covers create, update, bulk delete and delete all.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.DAL
{
    public interface ICyleVelFileRepository
    {
        IEnumerable<CyleVelFile> GetAll(string localRootFolder);

        IEnumerable<CyleVelFile> GetAll();

        IEnumerable<CyleVelFile> GetAllFilesInFolder(string folder);

        CyleVelFile FindById(long id);

        CyleVelFile FindByFullName(string fullName);

        /// <summary>
        /// Because fileNames is params, passing only localPath calls the method with an empty
        /// array.
        /// </summary>
        IEnumerable<CyleVelFile> FindForDirectory(string localPath, params string[] fileNames);

        CyleVelFile FindByRemoteName(string localRootPath, string path, string name);

        IEnumerable<CyleVelFile> FindByName(string name);

        IEnumerable<CyleVelFile> FindByChecksum(string checksum);

        IEnumerable<CyleVelFile> FindRecent(int maxFileCount);

        IEnumerable<CyleVelFile> GetAllVirtuals(string localRootPath);

        IEnumerable<CyleVelFile> FindVirtual(string localDirectory);

        /// <summary>
        /// Because of CallerMemberName, the compiler fills callerName with the calling member's
        /// name unless it is given explicitly.
        /// </summary>
        void Create(CyleVelFile file, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "");

        void Update(CyleVelFile file);

        void Delete(params CyleVelFile[] files);

        void DeleteAll();
    }
}
