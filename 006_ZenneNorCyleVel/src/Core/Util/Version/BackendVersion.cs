/*
 * Reads the server version through ZenneNor.Public.HttpAPI.GetServerVersion, either directly or on
 * a new thread that hands the result to a callback. On failure in the background path, the
 * callback gets null.
 */
using ZenneNor.CyleVel.Core;
using System;
using System.Threading;

namespace ZenneNor.CyleVel.Core.Util.Version
{
    public class BackendVersion
    {
        /// <summary>
        /// Runs on the worker thread. It stores the version and passes it to the callback. If
        /// anything throws before the callback starts, the callback is called once with null.
        /// callbackInvoked stops a second call with null when the callback itself throws. A null
        /// callback fails the type check and only the error is logged.
        /// </summary>
        private void GetVersionInternal(object callback)
        {
            bool callbackInvoked = false;
            try
            {
                Action<string> action = callback as Action<string>;

                if (!(callback is Action<string>))
                    throw new ArgumentException("Parameter \"callback\" is not of type Action<string>");

                    this.serverVersion = ZenneNor.Public.HttpAPI.GetServerVersion();

                callbackInvoked = true;
                action(this.serverVersion);
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);

                Action<string> failedAction = callback as Action<string>;
                if (failedAction != null && !callbackInvoked)
                    failedAction(null);
            }
        }

        /// <summary>
        /// Returns at once. The callback runs later on the new thread, not on the caller's thread.
        /// </summary>
        public void GetVersionAsync(Action<string> setVersionFunc)
        {
            Thread thread = new Thread(new ParameterizedThreadStart(this.GetVersionInternal));
            thread.Start(setVersionFunc);
        }

        /// <summary>
        /// Blocks the caller and does not update serverVersion.
        /// </summary>
        public string GetVersion()
        {
            return ZenneNor.Public.HttpAPI.GetServerVersion();
        }
        private string serverVersion = null;
    }
}
