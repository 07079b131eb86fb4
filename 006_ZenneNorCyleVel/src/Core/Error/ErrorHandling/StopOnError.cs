/*
 * Enum with explicit integers 0 to 2, so each member's numeric value stays fixed if members are
 * reordered.
 */
namespace ZenneNor.CyleVel.Core.Error.ErrorHandling
{
    public enum StopOnError
    {
        No = 0,

        Yes = 1,

        DependsOnSource = 2
    }
}
