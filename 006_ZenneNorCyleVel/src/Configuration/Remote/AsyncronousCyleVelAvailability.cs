/*
 * Wraps ICyleVelAvailability.IsCyleVelAvailable in the delegate Begin/End asynchronous pattern.
 * BeginIsCyleVelAvailable runs the check through BeginInvoke and passes the delegate itself as
 * AsyncState, which EndIsCyleVelAvailable casts back in order to call EndInvoke.
 */
namespace ZenneNor.CyleVel.Configuration.Remote
{
    using System;
    using Core.FileSystem;

    public static class AsyncronousCyleVelAvailability
    {
        private static Func<ICyleVelAvailability, Account, bool> asyncFunc;

        public static IAsyncResult BeginIsCyleVelAvailable(this ICyleVelAvailability availability, AsyncCallback callback, Account account)
        {
            Func<ICyleVelAvailability, Account, bool> func = IsCyleVelAvailable;
            asyncFunc = func;
            return func.BeginInvoke(availability, account, callback, func);
        }

        public static bool EndIsCyleVelAvailable(this ICyleVelAvailability availability, IAsyncResult asyncResult)
        {
            try
            {
                // EndInvoke rethrows any exception raised by the check; it is logged and reported
                // as not available (false).
                return ((Func<ICyleVelAvailability, Account, bool>)asyncResult.AsyncState).EndInvoke(asyncResult);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                return false;
            }
        }

        private static bool IsCyleVelAvailable(ICyleVelAvailability availability, Account account)
        {
            return availability.IsCyleVelAvailable(account);
        }
    }
}
