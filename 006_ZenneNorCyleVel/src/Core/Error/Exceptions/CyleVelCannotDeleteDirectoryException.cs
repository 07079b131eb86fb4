/*
 * Signals a directory that cannot be deleted; its three constructors pass their arguments
 * unchanged to the shared base.
 */
using System;

namespace ZenneNor.CyleVel.Core.Error.Exceptions
{
    /// <summary>
    /// Having no access modifier, this class is internal, so only code in this assembly can name
    /// it.
    /// </summary>
    class CyleVelCannotDeleteDirectoryException : AbstractCyleVelException
    {
        public CyleVelCannotDeleteDirectoryException() : base() { }
        public CyleVelCannotDeleteDirectoryException(string message) : base(message) { }
        public CyleVelCannotDeleteDirectoryException(string message, Exception innerException) : base(message, innerException) { }
    }
}
