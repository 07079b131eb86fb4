/*
 * Wraps a failure raised while executing a request. It reuses the inner message, or an empty one
 * when there is no inner exception, and keeps the failing request.
 */
using System;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class ErrorRequestExecutedException : Exception 
    {
        private readonly IRequest request;

        public ErrorRequestExecutedException(IRequest request, Exception innerException) : base(innerException != null ? innerException.Message : String.Empty, innerException) 
        {
            this.request = request;
        }

        public IRequest Request => request;
    }
}
