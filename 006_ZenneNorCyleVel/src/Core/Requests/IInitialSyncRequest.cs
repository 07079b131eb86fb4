/*
 * Contract for building the request that starts an initial synchronization.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    public interface IInitialSyncRequest
    {
        IRequest CreateInitialSynchronizationRequest();
    }
}
