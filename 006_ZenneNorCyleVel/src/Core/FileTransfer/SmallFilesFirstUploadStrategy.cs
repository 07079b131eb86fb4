using System.Linq;

namespace ZenneNor.CyleVel.Core.FileTransfer
{
    /// <summary>
    /// Picks the upload with the fewest bytes left to transfer, so small files are done first.
    /// </summary>
    public class SmallFilesFirstUploadStrategy : IUploadStrategy
    {
        /// <summary>
        /// Returns the item with the smallest Length - Offset (the first of equal ones), or null when
        /// there is none.
        /// </summary>
        public CyleVelUploadItem GetNextUpload(CyleVelUploadItem[] items)
        {
            if (items == null || items.Length == 0)
            {
                return null;
            }

            return items.OrderBy(i => i.Length - i.Offset).First();
        }
    }
}
