/*
 * Measures elapsed wall-clock time between a Start call and a Stop call using DateTime.Now, with
 * both calls serialized on a private lock. Start on a running watch and Stop on an idle one throw
 * InvalidOperationException. After Stop the same instance can be started again.
 */
using System;

namespace ZenneNor.CyleVel.Core.Util.DateTime
{
    public class StopWatch
    {
        readonly object locker = new object();
        private bool isRunning;
        System.DateTime t0;
        System.DateTime t1;

        public StopWatch()
        {
        }

        public bool IsRunning
        {
            // Reads the flag without taking the lock.
            get { return isRunning; }
        }

        public static StopWatch StartNew()
        {
            return StartNew(true);
        }

        /// <summary>
        /// Passing false returns an idle watch that needs an explicit Start.
        /// </summary>
        public static StopWatch StartNew(bool start)
        {
            StopWatch sw = new StopWatch();

            if (start)
            {
                sw.Start();
            }

            return sw;
        }

        public void Start()
        {
            lock (locker)
            {
                if (!isRunning)
                {
                    //Start time 
                    t0 = System.DateTime.Now;
                    isRunning = true;
                }
                else
                {
                    throw new InvalidOperationException("Stopwatch is already isRunning");
                }
            }
        }

        /// <summary>
        /// Stop the stopwatch
        /// </summary>
        /// <returns>Elapsed time</returns>
        public TimeSpan Stop()
        {
            lock (locker)
            {
                if (isRunning)
                {
                    //Time to stop
                    t1 = System.DateTime.Now;
                    isRunning = false;
                    // The span comes from local clock readings, so a clock adjustment between the
                    // two calls changes it.
                    return t1 - t0;
                }
                else
                {
                    throw new InvalidOperationException("Stopwatch was not started");
                }
            }
        }
    }
}
