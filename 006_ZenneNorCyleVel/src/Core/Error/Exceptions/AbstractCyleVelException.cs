/*
 * Common base for the client's exceptions, so one catch clause can handle them all; each
 * constructor forwards to System.Exception.
 */
using System;

namespace ZenneNor.CyleVel.Core.Error.Exceptions
{
    public abstract class AbstractCyleVelException : Exception
    {
        protected AbstractCyleVelException() : base() { }
        protected AbstractCyleVelException(string message) : base(message) { }
        /// <summary>
        /// The inner cause becomes InnerException, so the original error and its stack trace stay
        /// reachable.
        /// </summary>
        protected AbstractCyleVelException(string message, Exception innException) : base(message, innException) { }
    }
}
