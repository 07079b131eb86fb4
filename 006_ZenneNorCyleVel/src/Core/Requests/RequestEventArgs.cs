/*
 * Bundles a request with the requests it produced, any exception it raised, and a settable Abort
 * flag.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.Requests
{
    /// <summary>
    ///     Event args for a request
    /// </summary>
    public class RequestEventArgs : EventArgs
    {
        public IRequest Request { get; set; }
        public IList<IRequest> ResultingRequests { get; set; }
        public Exception Exception { get; set; }
        public bool Abort { get; set; }
    }
}
