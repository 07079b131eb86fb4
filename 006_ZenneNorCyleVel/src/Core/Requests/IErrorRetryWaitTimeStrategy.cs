/*
 * Maps a retry attempt number to the interval to wait before retrying.
 */

namespace ZenneNor.CyleVel.Core.Requests
{
    internal interface IErrorRetryWaitTimeStrategy
    {
        double GetInterval(int attempt);
    }
}
