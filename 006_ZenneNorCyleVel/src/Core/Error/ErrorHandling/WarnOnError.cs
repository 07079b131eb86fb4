/*
 * Enum with explicit integers 0 to 3, so each member's numeric value stays fixed if members are
 * reordered.
 */
namespace ZenneNor.CyleVel.Core.Error.ErrorHandling
{
    public enum WarnOnError
    {
        No = 0,

        Yes = 1,

        OnlyIfStopped = 2,

        OnMaxRetryExeeded = 3
    }
}
