using System.Collections.Generic;
using System.Linq;

namespace ZenneNor.CyleVel.Core.Requests.Optimizations
{
    /// <summary>
    /// This optimization makes multiple download file requests to one single request.
    /// </summary>
    public class SummarizeDownloadFileRequests : IRequestGroupOptimization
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
                if (first.GetType() == typeof(DownloadFileRequest))
                {
                    var downloadDatas = new List<DownloadFileRequest.DownloadFileData>();

                    foreach (var request in group)
                    {
                        downloadDatas.Add(((DownloadFileRequest)request).DownloadData);
                    }

                    optimized = true;
                    return new List<IRequest> { new DownloadMultipleFilesRequest(first.RootFolder, downloadDatas.ToArray()) };
                }
            }

            optimized = false;
            return group;
        }
    }
}
