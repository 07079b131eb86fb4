namespace ZenneNor.CyleVel.Core
{
    using System;

    /// <summary>
    /// Lets any part of the client ask the application to quit (e.g. after the updater has been started).
    /// </summary>
    public static class Shutdown
    {
        /// <summary>
        /// Raised when a shutdown is requested.
        /// </summary>
        public static event EventHandler ShutdownRequested;

        /// <summary>
        /// Asks the application to quit.
        /// </summary>
        public static void RequestShutdown()
        {
            Logger.Info("Shutdown requested");
            var handler = ShutdownRequested;
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }
    }
}
