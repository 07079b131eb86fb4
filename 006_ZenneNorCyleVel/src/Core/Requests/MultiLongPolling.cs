/*
 * Runs one LongPolling per root folder given at construction and re-raises their push, start and
 * finish events to its own subscribers, with the individual poller as sender. Start always tears
 * down existing pollers first, and a poller that reports Finished is unsubscribed and dropped from
 * the list. So the list holds only pollers that were started and have not yet finished or been
 * stopped. Root folders are copied into an array once, and UpdateLongPolling only changes the
 * folder of a running poller.
 */
using System.Collections.Generic;
using System.Linq;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.Requests 
{
    internal class MultiLongPolling 
    {
        private readonly List<LongPolling> longPollings;
        private readonly FolderMapping[] rootFolders;

        public event LongPollingEventHandler PushNotification;
        public event LongPollingEventHandler Started;
        public event LongPollingEventHandler Finished;

        /// <summary>
        /// Example: no pollers gives false, [polling, idle] gives false at the idle one, and
        /// [polling, polling] gives true.
        /// </summary>
        public bool IsLongPolling 
        {
            get 
            {
                var isLongPolling = false;
                foreach (var longPolling in longPollings) 
                {
                    if (!longPolling.IsPolling)
                        return false;

                    isLongPolling = true;
                }

                return isLongPolling;
            }
        }

        public MultiLongPolling(IEnumerable<FolderMapping> rootFolders) 
        {
            this.rootFolders = rootFolders.ToArray();
            longPollings = new List<LongPolling>();
        }

        protected virtual void OnPushNotification(LongPolling sender, LongPollingEventArgs args) 
        {
            var handler = PushNotification;
            handler?.Invoke(sender, args);
        }

        protected virtual void OnStarted(LongPolling sender, LongPollingEventArgs args) 
        {
            var handler = Started;
            handler?.Invoke(sender, args);
        }

        protected virtual void OnFinished(LongPolling sender, LongPollingEventArgs args) 
        {
            var handler = Finished;
            handler?.Invoke(sender, args);
        }

        public void Start() 
        {
            // Stopping first keeps a repeated Start from leaving duplicate pollers and duplicate
            // event forwarding.
            Stop();

            foreach (var rootFolder in rootFolders) 
            {
                var longPolling = new LongPolling(rootFolder);
                longPolling.PushNotification += PushNotificationHandler;
                longPolling.Finished += HandleFinished;
                longPolling.Started += HandleStarted;
                longPollings.Add(longPolling);

                longPolling.Start();
            }
        }

        public void Stop()
        { 
            // Iterates over a copy because CleanUpLongPolling removes each poller from
            // longPollings during the loop.
            foreach (var longPolling in longPollings.ToArray()) 
            {
                longPolling.Stop();
                CleanUpLongPolling(longPolling);
            }
            longPollings.Clear();
        }

        private void HandleStarted(LongPolling sender, LongPollingEventArgs args) 
        {
            OnStarted(sender, args);
        }

        private void HandleFinished(LongPolling sender, LongPollingEventArgs args) 
        {
            // Cleanup runs before the event is raised, so Finished subscribers already see the
            // poller removed from the list.
            CleanUpLongPolling(sender);
            OnFinished(sender, args);
        }

        private void CleanUpLongPolling(LongPolling longPolling) 
        {
            longPollings.Remove(longPolling);
            longPolling.PushNotification -= PushNotificationHandler;
            longPolling.Started -= HandleStarted;
            longPolling.Finished -= HandleFinished;
        }

        private void PushNotificationHandler(LongPolling sender, LongPollingEventArgs args) 
        {
            OnPushNotification(sender, args);
        }

        public void UpdateLongPolling(FolderMapping rootFolder) 
        {
            // Matches by folder Id and does nothing when no running poller has that Id, for
            // example after it finished.
            var longPolling = longPollings.Find(x => x.rootFolder.Id == rootFolder.Id);
            longPolling?.UpdateRootFolder(rootFolder);
        }
    }
}
