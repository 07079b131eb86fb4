/*
 * Merges every AcknowledgeFileCreatedRequest in a group into one request and passes other requests
 * through unchanged. For [ackA, upload, ackB] the result is [upload, ack(A's data, then B's
 * data)]. The merged request goes last and takes its root folder from the group's first request,
 * whatever that request's type.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZenneNor.CyleVel.Core.Requests.Optimizations
{
    /// <summary>
    /// This optimization makes multiple acknowledge file created requests to one single request.
    /// </summary>
    public class SummarizeAcknowledgeFileCreatedRequests : IRequestGroupOptimization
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
                // At least two acknowledge requests are needed; a single acknowledge among other
                // requests leaves the group as it is, with optimized false.
                if (group.FindAll(t => t.GetType() == typeof(AcknowledgeFileCreatedRequest)).Count > 1)
                {
                    var requests = new List<IRequest>();
                    var filesCreated = new List<AcknowledgeFileCreatedRequest.AcknowledgeFileCreatedData>();

                    foreach (var request in group)
                    {
                        // The type comparison is exact, so subclasses of
                        // AcknowledgeFileCreatedRequest are passed through unmerged.
                        if (request.GetType() == typeof(AcknowledgeFileCreatedRequest))
                        {
                            foreach (var fileCreated in ((AcknowledgeFileCreatedRequest)request).AcknowledgeData)
                            {
                                filesCreated.Add(fileCreated);
                            }
                        }
                        else
                        {
                            requests.Add(request);
                        }
                    }

                    optimized = true;
                    // Appended after the passed-through requests, so their relative order is kept
                    // but the acknowledgement moves to the end.
                    requests.Add(new AcknowledgeFileCreatedRequest(group.First().RootFolder, filesCreated.ToArray()));
                    return requests;
                }
            }

            optimized = false;
            return group;
        }
    }
}
