/*
 * Repository contract for CyleVelSynchronizationErrorData. It offers create, update, delete, and
 * lookups by full name, directory or account. Accounts are keyed by a string id here, not an
 * Account object. It also has queries for login and HTTP protocol errors and a path check.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.Error;

namespace ZenneNor.CyleVel.DAL
{
    public interface ICyleVelSynchronizationErrorRepository
    {
        IEnumerable<CyleVelSynchronizationErrorData> GetAll();

        void Create(CyleVelSynchronizationErrorData errorData);

        void Delete(CyleVelSynchronizationErrorData errorData);

        void Update(CyleVelSynchronizationErrorData errorData);

        CyleVelSynchronizationErrorData FindByFullName(string fullName);

        IEnumerable<CyleVelSynchronizationErrorData> FindByDirectory(string directory);

        IEnumerable<CyleVelSynchronizationErrorData> FindByAccount(string accountId);

        IEnumerable<CyleVelSynchronizationErrorData> GetAllLoginErrorsForAccount(string accountId);

        /// <summary>
        /// Returns bool, where GetAllLoginErrorsForAccount returns the records for the same
        /// accountId.
        /// </summary>
        bool LoginErrorsForAccount(string accountId);

        void DeleteAllLoginErrorsForAccount(string accountId);

        bool IsRootOrParentOfError(string path);

        IEnumerable<CyleVelSynchronizationErrorData> GetAllHttpProtocolErrorsForAccount(string accountId);
    }
}
