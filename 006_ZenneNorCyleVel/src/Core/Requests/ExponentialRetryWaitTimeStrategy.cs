/*
 * Gives the wait before a retry as delayTime times delayIncreaseFactor to the power attempt-1.
 * With 1000 and 2, attempt 1 waits 1000 and attempt 3 waits 4000. With instantFirstAttempt set,
 * attempt 1 waits just 1.
 */
using System;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class ExponentialRetryWaitTimeStrategy : IErrorRetryWaitTimeStrategy
    {
        private readonly double delayIncreaseFactor;
        private readonly double delayTime;
        private readonly bool instantFirstAttempt;

        public ExponentialRetryWaitTimeStrategy(int delayTime, double delayIncreaseFactor, bool instantFirstAttempt)
        {
            this.delayTime = delayTime;
            this.delayIncreaseFactor = delayIncreaseFactor;
            this.instantFirstAttempt = instantFirstAttempt;
        }

        public double GetInterval(int attempt)
        {
            if (attempt == 1 && instantFirstAttempt)
                return 1;
            return delayTime * Math.Pow(delayIncreaseFactor, attempt - 1);
        }
    }
}
