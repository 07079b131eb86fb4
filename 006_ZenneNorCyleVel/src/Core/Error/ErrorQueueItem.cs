/*
 * Bundles one error with two flags fixed at construction; the get-only properties cannot change
 * afterwards, and a null error is accepted.
 */
namespace ZenneNor.CyleVel.Core.Error
{
    public class ErrorQueueItem
    {
        public ErrorQueueItem(AbstractSynchronizationError error, bool savePersistent, bool stopSynchronization)
        {
            Error = error;
            SavePersistent = savePersistent;
            StopSynchronization = stopSynchronization;
        }

        public AbstractSynchronizationError Error { get; }

        public bool SavePersistent { get; }

        public bool StopSynchronization { get; }
    }
}
