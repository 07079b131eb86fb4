using System.Collections.Generic;
using System.Linq;

namespace ZenneNor.CyleVel.Core.Requests.Optimizations
{
    /// <summary>
    /// This optimization makes multiple upload requests to one single request.
    /// </summary>
    public class SummarizeUploadFileRequests : IRequestGroupOptimization
    {
        /// <summary>
        /// Optimizations the of one group of requests.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="optimized">if set to <c>true</c> [optimized].</param>
        /// <returns>IList{IRequest}.</returns>
        public IList<IRequest> OptimizeGroup(List<IRequest> group, out bool optimized)
        {
            var first = group.First();

            if (group.Count > 1 && first.GetType() == typeof(UploadFileRequest))
            {
                var uploadDatas = new List<UploadFileRequest.UploadFileData>();

                foreach (var request in group)
                {
                    uploadDatas.Add(((UploadFileRequest)request).UploadData);
                }

                optimized = true;
                return new List<IRequest> { new UploadMultipleFilesRequest(first.RootFolder, uploadDatas.ToArray()) };
            }

            optimized = false;
            return group;
        }
    }
}
