/*
 * Bundles pending uploads and downloads into one request. Executing it just hands back the
 * individual file requests, uploads first. The constructor totals the bytes left to move, per
 * direction and combined.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.Requests
{
    internal class TransferFilesRequest : IRequest
    {
        public long TotalLength { get; set; }
        public long DownloadLength { get; set; }
        public long UploadLength { get; set; }
        private readonly List<DownloadFileRequest> downloads;
        private readonly List<UploadFileRequest> uploads;

        public TransferFilesRequest(List<UploadFileRequest> uploads, 
            List<DownloadFileRequest> downloads)
        {
            this.uploads = uploads;
            this.downloads = downloads;

            // Each request adds the bytes from Offset to Length: a 10,000-byte file at offset
            // 4,000 adds 6,000. Both lists must be non-null.
            foreach (UploadFileRequest request in uploads)
            {
                TotalLength += (request.Length - request.Offset);
                UploadLength += (request.Length - request.Offset);
            }

            foreach (DownloadFileRequest request in downloads)
            {
                TotalLength += request.Length - request.Offset;
                DownloadLength += request.Length - request.Offset;
            }
        }

        /// <summary>
        /// Returns a new list with uploads before downloads; the bundle itself moves no data.
        /// </summary>
        public IList<IRequest> Execute()
        {
            var result = new List<IRequest>();

            result.AddRange(uploads);
            result.AddRange(downloads);

            return result;
        }

        public bool Optimized { get; set; }

        /// <summary>
        /// The root folder of the first upload, else of the first download.
        /// </summary>
        public FolderMapping RootFolder => uploads.Count > 0 ? uploads[0].RootFolder : downloads.Count > 0 ? downloads[0].RootFolder : null;
    }
}
