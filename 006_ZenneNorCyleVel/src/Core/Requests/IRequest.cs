/*
 * Contract for a unit of work tied to a root FolderMapping, whose Execute returns an IList of
 * IRequest.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.Requests
{
    public interface IRequest
    {
        FolderMapping RootFolder { get; }

        bool Optimized { get; set; }

        IList<IRequest> Execute();
    }
}
