/*
 * Public exception for a simulated failure, with the standard constructors forwarding to the
 * shared base.
 */
using System;

namespace ZenneNor.CyleVel.Core.Error.Exceptions
{
    public class CyleVelSimulateException : AbstractCyleVelException
    {
        public CyleVelSimulateException() : base() { }
        public CyleVelSimulateException(string message) : base(message) { }
        /// <summary>
        /// System.Exception names the same type as the plain Exception used elsewhere.
        /// </summary>
        public CyleVelSimulateException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
