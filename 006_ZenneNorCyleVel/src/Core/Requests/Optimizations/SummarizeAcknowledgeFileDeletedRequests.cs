using System.Collections.Generic;
using System.Linq;

namespace ZenneNor.CyleVel.Core.Requests.Optimizations
{
    /// <summary>
    /// This optimization makes multiple acknowledge file deleted requests to one single request.
    /// </summary>
    internal class SummarizeAcknowledgeFileDeletedRequests : IRequestGroupOptimization
    {
        /// <summary>
        /// This is the optimization of one group of requests.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="optimized">if set to <c>true</c> [optimized].</param>
        /// <returns>IList{IRequest}.</returns>
        public IList<IRequest> OptimizeGroup(List<IRequest> group, out bool optimized)
        {
            if (group.Count > 1)
            {
                var first = group.First();

                if (first.GetType() == typeof(AcknowledgeFileDeletedRequest))
                {
                    var acknowlegeDatas = new List<AcknowledgeFileDeletedRequest.AcknowledgeFileDeltedData>();
                    foreach (var singleRequest in group)
                    {
                        foreach (var d in ((AcknowledgeFileDeletedRequest)singleRequest).AcknowlegeData)
                        {
                            acknowlegeDatas.Add(d);
                        }
                    }

                    optimized = true;
                    return new[] { (IRequest)new AcknowledgeFileDeletedRequest(first.RootFolder, acknowlegeDatas.ToArray()) };
                }
            }

            optimized = false;
            return group;
        }
    }
}
