using System;

namespace ZenneNor.CyleVel.Core.FileTransfer
{
    /// <summary>
    /// Event args of the upload manager's events.
    /// </summary>
    public class UploadManagerEventArgs : EventArgs
    {
        /// <summary>
        /// The upload the event is about.
        /// </summary>
        public CyleVelUploadItem Upload { get; set; }

        /// <summary>
        /// The error of a failed upload, else null.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
