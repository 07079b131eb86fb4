using System;

namespace ZenneNor.CyleVel.Core.Requests
{
    /// <summary>
    /// Event data that carries whether an internet connection is available after a change.
    /// </summary>
    public class InternetAvailabilityChangedEventHandlerArgs : EventArgs 
    {
        public InternetAvailabilityChangedEventHandlerArgs(bool isConntected) 
        {
            IsConnected = isConntected;
        }

        public bool IsConnected { get; set; }
    }
}
