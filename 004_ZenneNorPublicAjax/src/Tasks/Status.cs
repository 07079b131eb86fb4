/*
 * Task state codes; None is 0, so it is the default value.
 */
namespace ZenneNor.Public.Ajax.Tasks
{
    public enum Status {
        None = 0,
        NotStarted = 1,
        InProgress = 2,
        Done = 3,
        Waiting = 4,
        Deferred = 5
    }
}
