/*
 * Contract that runs any number of IRequest objects and returns bool, raising three execution
 * events.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    public interface IRequestExecutor
    {
        event RequestQueueEventHandler RequestExecuting;

        event RequestQueueEventHandler RequestExecuted;

        event RequestQueueEventHandler RequestExecutedAll;

        bool Execute(params IRequest[] requests);
    }
}
