/*
 * Contract that rewrites a group of requests and reports the outcome through an out bool.
 */
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.Requests.Optimizations
{
    public interface IRequestGroupOptimization
    {
        IList<IRequest> OptimizeGroup(List<IRequest> group, out bool optimized);
    }
}
