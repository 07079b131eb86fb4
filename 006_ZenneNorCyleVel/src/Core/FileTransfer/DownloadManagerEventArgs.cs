using System;

namespace ZenneNor.CyleVel.Core.FileTransfer
{
    /// <summary>
    /// Event args of the download manager's events.
    /// </summary>
    public class DownloadManagerEventArgs : EventArgs
    {
        /// <summary>
        /// The download the event is about.
        /// </summary>
        public CyleVelDownloadItem Download { get; set; }

        /// <summary>
        /// The error of a failed download, else null.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
