/*
 * Contract that holds request executors: a default, all of them, and a lookup by executor type
 * that returns the interface, not T.
 */
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.Requests
{
    public interface IRequestExecutorContainer
    {
        IRequestExecutor Default { get; }

        IEnumerable<IRequestExecutor> Executors { get; }

        IRequestExecutor GetExecutor<T>() where T : IRequestExecutor;
    }
}
