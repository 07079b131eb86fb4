/*
 * Contract for a collection of AbstractSynchronizationError items. It offers a read-only view, a
 * notification event, an add method and clear methods keyed by mapping, path or account.
 */
using System;
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.Error
{
    public interface IErrorManager
    {
        IReadOnlyCollection<AbstractSynchronizationError> Errors { get; }

        event ErrorManagerEventHandler NewError;

        /// <summary>
        /// Both flags default to true when the caller omits them.
        /// </summary>
        void AddError(AbstractSynchronizationError error, bool savePersistent = true, bool stopSynchronisation = true);

        /// <summary>
        /// When called with no arguments, C# picks this parameterless overload over the params
        /// overloads below.
        /// </summary>
        void ClearErrors();

        void ClearErrors(params FolderMapping[] folderMapping);

        void ClearErrors(string path);

        void ClearErrors(params Account[] accounts);

        void RemoveErrorsOfLoginForAccount(Account account, Type errorType);
    }
}
