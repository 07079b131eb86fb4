using System;

namespace ZenneNor.Public.Ajax.Guard.PGP.Core
{
    /// <summary>
    /// The exception that is thrown when miscellaneous erorrs occurrs during encryption, decryption, signing, or verification operations.
    /// </summary>
    public class PGPCoreException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the PGPCoreException class with default properties.
        /// </summary>
        public PGPCoreException() { }
        /// <summary>
        /// Initializes a new instance of the PGPCoreException class with a given error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PGPCoreException(string message) : base(message) { }
        /// <summary>
        /// Initializes a new instance of the PGPCoreException class with a given error message and a reference to an inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public PGPCoreException(string message, Exception innerException) : base(message, innerException) { }
    }
}
