using System.Collections.Generic;
using System.Linq;

namespace ZenneNor.CyleVel.Core.Requests.Optimizations
{
    /// <summary>
    /// Summarize all download finisghed requests to one.
    /// </summary>
    /// <seealso cref="ZenneNor.CyleVel.Core.Requests.IRequestGroupOptimization" />
    public class SummarizeDownloadFinishedRequests : IRequestGroupOptimization
    {
        /// <summary>
        /// This is the optimization of one group of requests.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="optimized">if set to <c>true</c> [optimized].</param>
        /// <returns>IList{IRequest}.</returns>
        public IList<IRequest> OptimizeGroup(List<IRequest> group, out bool optimized)
        {
            if (group.Count > 1 && group.First().GetType() == typeof(DownloadFinished))
            {
                var downloads = new List<FileTransfer.CyleVelDownloadItem>();
                foreach (var singleRequest in group)
                {
                    foreach (var d in ((DownloadFinished)singleRequest).Downloads)
                    {
                        downloads.Add(d);
                    }
                }

                optimized = true;
                return new List<IRequest> { new DownloadFinished(downloads.ToArray()) };
            }

            optimized = false;
            return group;
        }
    }
}
