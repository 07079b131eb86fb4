/*
 * Internal exception for a problem with a virtual file entry, forwarding message and cause to the
 * shared base.
 */
using System;

namespace ZenneNor.CyleVel.Core.Error.Exceptions
{
    class CyleVelVirtualFileItemException : AbstractCyleVelException
    {
        public CyleVelVirtualFileItemException() : base() { }
        public CyleVelVirtualFileItemException(string message) : base(message) { }
        /// <summary>
        /// Supplying the inner exception keeps the lower-level failure attached for logging.
        /// </summary>
        public CyleVelVirtualFileItemException(string message, Exception innException) : base(message, innException) { }

    }
}
