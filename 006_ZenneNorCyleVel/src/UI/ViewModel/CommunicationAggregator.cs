/*
 * The client's message bus: a view model or service broadcasts a short message name, and every
 * subscriber of OnMessageTransmitted gets it and reacts to the names it knows.
 */
using System;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public static class CommunicationAggregator
    {
        /// <summary>
        /// Raised for every broadcast message, with the message name.
        /// </summary>
        public static event Action<string> OnMessageTransmitted;

        /// <summary>
        /// Hands the message to all current subscribers.
        /// </summary>
        /// <param name="message">The message name.</param>
        public static void BroadCast(string message)
        {
            OnMessageTransmitted?.Invoke(message);
        }
    }
}
