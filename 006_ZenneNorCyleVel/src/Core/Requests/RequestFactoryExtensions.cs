using System.Collections.Generic;
using System.Linq;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Requests.Optimizations;

namespace ZenneNor.CyleVel.Core.Requests
{
    /// <summary>
    ///     Provides extensions methods to generate response messages with the help of an request factory.
    /// </summary>
    public static class RequestFactoryExtensions
    {
        private static readonly List<IRequestGroupOptimization> optimizations = new List<IRequestGroupOptimization>
                {
                    new SummarizeAcknowledgeDirectoryCreatedRequests(),
                    new SummarizeAcknowledgeFileCreatedRequests(),
                    new SummarizeAcknowledgeFileDeletedRequests(),
                    new SummarizeRemoveFileRequests(),
                    new SummarizeUploadFileRequests(),
                    new SummarizeDownloadFileRequests(),
                    new SummarizeDownloadFinishedRequests()
                };

        /// <summary>
        ///     Creates requests for an array of file drive actions.
        /// </summary>
        /// <param name="requestFactory"></param>
        /// <param name="rootFolder">The root folder.</param>
        /// <param name="actions">The actions.</param>
        /// <param name="newFolderName">New name of the folder.</param>
        /// <returns></returns>
        public static IEnumerable<IRequest> CreateRequests(this IRequestFactory requestFactory, FolderMapping rootFolder,
                                                           DriveAction<FileVersion>[] actions, string newFolderName = "")
        {
            var resultingRequests = new List<IRequest>();

            foreach (var action in actions)
            {
                resultingRequests.AddRange(requestFactory.CreateRequests(rootFolder, action, newFolderName));
            }

            if (!resultingRequests.Any())
            {
                return resultingRequests;
            }

            return Optimize(resultingRequests);
        }

        /// <summary>
        ///     Creates requests for an array of directory drive actions.
        /// </summary>
        /// <param name="requestFactory"></param>
        /// <param name="rootFolder">The root folder.</param>
        /// <param name="actions">The actions.</param>
        /// <param name="newFolderName">New name of the folder.</param>
        /// <returns></returns>
        public static IEnumerable<IRequest> CreateRequests(this IRequestFactory requestFactory, FolderMapping rootFolder,
                                                           DriveAction<DirectoryVersion>[] actions, string newFolderName = "")
        {
            var resultingRequests = new List<IRequest>();

            foreach (var action in actions)
            {
                resultingRequests.AddRange(requestFactory.CreateRequests(rootFolder, action, newFolderName));
            }

            if (!resultingRequests.Any())
            {
                return resultingRequests;
            }

            return Optimize(resultingRequests);
        }

        /// <summary>
        ///     Optimizes the requests: each run of requests of one type is summarized as one group.
        /// </summary>
        /// <param name="resultingRequests">The requests.</param>
        /// <returns></returns>
        public static IEnumerable<IRequest> Optimize(this IEnumerable<IRequest> resultingRequests)
        {
            var allRequests = new List<IRequest>(resultingRequests);
            var optimizedRequests = new List<IRequest>();

            List<IRequest> nextRequestGroup;
            while ((nextRequestGroup = GetNextRequestGroup(allRequests)) != null)
            {
                optimizedRequests.AddRange(OptimizeGroup(nextRequestGroup));
                allRequests.RemoveAll(r => nextRequestGroup.Contains(r));
            }

            return optimizedRequests;
        }

        /// <summary>
        ///     Optimizes the specified group.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns></returns>
        public static IList<IRequest> OptimizeGroup(List<IRequest> group)
        {
            foreach (var optimization in optimizations)
            {
                bool wasOptimized;
                var result = optimization.OptimizeGroup(group, out wasOptimized);

                if (wasOptimized)
                {
                    return result;
                }
            }

            return group;
        }

        private static List<IRequest> GetNextRequestGroup(IEnumerable<IRequest> allRequests)
        {
            List<IRequest> requestGroup = null;
            System.Type groupType = null;
            foreach (var request in allRequests)
            {
                if (requestGroup == null)
                {
                    requestGroup = new List<IRequest>();
                }

                if (groupType == null)
                {
                    groupType = request.GetType();
                }

                if (groupType != request.GetType())
                {
                    break;
                }
                requestGroup.Add(request);
            }

            return requestGroup;
        }
    }
}
