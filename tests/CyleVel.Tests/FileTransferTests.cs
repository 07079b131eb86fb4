/*
 * Checks that transfers with the fewest bytes left go first and that an upload's MIME type comes
 * from its file extension. The first test resolves the download and upload managers from a freshly
 * configured IoC container and checks how they order requests. The strategy tests build items from
 * length/offset pairs, including an empty list. The MIME test covers an upper-case extension, a
 * file with no extension, a dot only in the folder name, and an unknown extension.
 */
using Xunit;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileTransfer;
using ZenneNor.CyleVel.Core.FileTransfer.MimeType;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// The transfer strategies (smallest remaining transfer first), the managers' order and the MIME
    /// type of an upload.
    /// </summary>
    [Collection(ConfigurationCollection.Name)]
    public class FileTransferTests
    {
        [Fact]
        public void TransferManagersHandOutTheSmallerTransferFirst()
        {
            // Start from a clean configuration so the managers this test resolves are built for it
            // alone.
            ConfigurationCollection.StartClean();
            var root = new FolderMapping("root-1", "remote-1", "Drive", "C:\\Sync", null);
            // The two downloads differ only in their sixth argument (0 against 90). The request
            // named small should come out first.
            var bigDownload = new DownloadFileRequest(root, "/", "big", "c1", 100, 0, null, null);
            var smallDownload = new DownloadFileRequest(root, "/", "small", "c2", 100, 90, null, null);
            // The uploads differ only in their sixth argument (100 against 10). Again the one
            // named small should lead.
            var bigUpload = new UploadFileRequest(root, "/", "big", "c1", 0, 100, null, false);
            var smallUpload = new UploadFileRequest(root, "/", "small", "c2", 0, 10, null, false);

            // Both inputs list the big request first, so a passing check shows the managers really
            // reorder.
            Assert.Equal(new[] { smallDownload, bigDownload }, IocContainer.Get<IDownloadManager>().OrderDownloads(new[] { bigDownload, smallDownload }));
            Assert.Equal(new[] { smallUpload, bigUpload }, IocContainer.Get<IUploadManager>().OrderUploads(new[] { bigUpload, smallUpload }));
            // Clear the container so these registrations do not reach the next test.
            IocContainer.Clear();
        }

        [Theory]
        [InlineData(new long[] { 100, 0, 50, 0, 80, 75 }, 2)]
        [InlineData(new long[0], -1)]
        public void SmallestRemainingDownloadComesFirst(long[] lengthsAndOffsets, int expectedIndex)
        {
            // Each item takes two entries, length then offset. For {100,0,50,0,80,75} the bytes
            // left are 100, 50 and 5, so index 2 wins even though its length of 80 is above 50.
            var items = new CyleVelDownloadItem[lengthsAndOffsets.Length / 2];
            for (var i = 0; i < items.Length; i++)
            {
                items[i] = new CyleVelDownloadItem { Length = lengthsAndOffsets[2 * i], Offset = lengthsAndOffsets[2 * i + 1] };
            }

            var next = new SmallFilesFirstDownloadStrategy().GetNextDownload(items);

            // Assert.Same checks identity, so the strategy must return the item itself. For an
            // empty list it must return null.
            Assert.Same(expectedIndex < 0 ? null : items[expectedIndex], next);
        }

        [Theory]
        [InlineData(new long[] { 100, 0, 50, 0, 80, 75 }, 2)]
        [InlineData(new long[0], -1)]
        public void SmallestRemainingUploadComesFirst(long[] lengthsAndOffsets, int expectedIndex)
        {
            var items = new CyleVelUploadItem[lengthsAndOffsets.Length / 2];
            for (var i = 0; i < items.Length; i++)
            {
                items[i] = new CyleVelUploadItem { Length = lengthsAndOffsets[2 * i], Offset = lengthsAndOffsets[2 * i + 1] };
            }

            // This is the same trace as for downloads: remaining sizes 100, 50 and 5 select index
            // 2.
            var next = new SmallFilesFirstUploadStrategy().GetNextUpload(items);

            Assert.Same(expectedIndex < 0 ? null : items[expectedIndex], next);
        }

        [Theory]
        [InlineData(@"C:\Sync\Report.PDF", "application/pdf")]
        [InlineData(@"C:\Sync\README", "application/octet-stream")]
        [InlineData(@"C:\Sync\v1.2\README", "application/octet-stream")]
        [InlineData(@"C:\Sync\data.unknownext", "application/octet-stream")]
        public void MimeTypeComesFromTheExtension(string fileName, string expected)
        {
            // The v1.2 case needs the extension taken from the file name alone, not from a dot in
            // a folder name.
            Assert.Equal(expected, new StaticFileExtensionMimeTypeFactory().GetMimeTypeForFile(fileName));
        }
    }
}
