using System.Collections.Generic;
using System.Linq;

namespace ZenneNor.CyleVel.Core.Requests.Optimizations
{
    /// <summary>
    /// This optimization makes multiple remove file requests to one single request.
    /// </summary>
    public class SummarizeRemoveFileRequests : IRequestGroupOptimization
    {
        /// <summary>
        /// Optimizations the of one group of requests.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="optimized">if set to <c>true</c> [optimized].</param>
        /// <returns>IList{IRequest}.</returns>
        public IList<IRequest> OptimizeGroup(List<IRequest> group, out bool optimized)
        {
            if (group.Count > 1)
            {
                var first = group.First();
                if (first.GetType() == typeof(RemoveFileRequest))
                {
                    var deletedData = new List<RemoveFileRequest.RemoveFileRequestData>();
                    foreach (var singleRequest in group)
                    {
                        foreach (var d in ((RemoveFileRequest)singleRequest).RemoveFileData)
                        {
                            deletedData.Add(d);
                        }
                    }

                    optimized = true;
                    return new IRequest[] { new RemoveFileRequest(first.RootFolder, deletedData.ToArray()) };
                }
            }

            optimized = false;
            return group;
        }
    }
}
