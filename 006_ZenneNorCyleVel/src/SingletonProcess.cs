/*
 * Keeps a second copy of the program from running with a named system mutex. Acquire tries to take
 * it without waiting, and Release hands it back under a lock.
 */
namespace ZenneNor.CyleVel
{
    using System;
    using System.Threading;

    public static class SingletonProcess
    {
        private static readonly Mutex mutex = new Mutex(false, @"{BC3EE0D8-4C26-451B-9E5A-9732E46093E4}");

        private static readonly object locker = new object();

        public static bool Acquire()
        {
            try
            {
                return mutex.WaitOne(TimeSpan.Zero, true);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex still passes ownership to this waiter, so it counts as
                // acquired.
                return true;
            }
        }

        public static void Release()
        {
            lock (locker)
            {
                mutex.ReleaseMutex();
            }
        }
    }
}
