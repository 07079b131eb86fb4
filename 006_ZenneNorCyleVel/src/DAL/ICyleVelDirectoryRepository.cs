/*
 * Repository contract for CyleVelDirectory records, found by id, name, remote name, path, root or
 * virtual state, plus subdirectory lookup and create, update and delete.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.DAL
{
    public interface ICyleVelDirectoryRepository
    {
        IList<CyleVelDirectory> GetAll();

        IList<CyleVelDirectory> FindAcknowledgedForRoot(string localRootPath);

        CyleVelDirectory FindById(long id);

        CyleVelDirectory FindByName(string name);

        CyleVelDirectory FindByRemoteName(string localRootPath, string remoteName);

        IList<CyleVelDirectory> FindForDirectory(string path);

        IList<CyleVelDirectory> FindVirtual(string localRootPath);

        /// <summary>
        /// Because of CallerMemberName, the compiler passes the calling member's name unless
        /// callerName is given explicitly.
        /// </summary>
        void Create(CyleVelDirectory directory, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "");

        /// <summary>
        /// Delete returns a CyleVelDirectory rather than void.
        /// </summary>
        CyleVelDirectory Delete(CyleVelDirectory directory);

        void DeleteAll();

        void Update(CyleVelDirectory directory);

        IList<CyleVelDirectory> FindSubDirectories(CyleVelDirectory directory);
    }
}
