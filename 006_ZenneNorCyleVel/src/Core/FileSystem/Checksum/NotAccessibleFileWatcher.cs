/*
 * Collapses bursts of not-accessible notifications from a checksum creator into one
 * FilesNotAccessible event. The first notification starts a one-shot 60-second timer, and later
 * notifications are absorbed while it runs. When the timer fires, the running flag is cleared and
 * a single event is raised. The lock keeps the flag and the timer's start and stop consistent
 * between the creator's thread and the timer's thread.
 */
using System;
using System.Timers;

namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
    public class NotAccessibleFileWatcher
    {
        private readonly IChecksumCreator creator;
        private const double ConsolidationTime = 60000.0; //ms
        private readonly Timer timer;
        private readonly object locker = new object();
        private bool timerRunning;

        public event EventHandler FilesNotAccessible;

        public NotAccessibleFileWatcher(IChecksumCreator creator)
        {
            this.creator = creator;
            this.creator.FilesNotAccessible += FilesNotAccessibleHandler;

            timer = new Timer(ConsolidationTime);
            timer.Elapsed += Elapsed;
            // One-shot, so the timer fires once per burst and starts again only on the next
            // notification after it has fired.
            timer.AutoReset = false;
            timerRunning = false;
        }

        void Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (locker)
            {
                timer.Stop();
                timerRunning = false;
            }

            // Raised outside the lock, so subscribers never hold it, and a notification that
            // arrives meanwhile can open the next window.
            OnFilesNotAccessible();
        }

        void FilesNotAccessibleHandler(object sender, ChecksumCreatorEventArgs e)
        {
            lock (locker)
            {
                if (!timerRunning)
                {
                    timer.Start();
                    timerRunning = true;
                }
            }
        }

        protected virtual void OnFilesNotAccessible()
        {
            if (FilesNotAccessible != null)
                FilesNotAccessible(this, EventArgs.Empty);
        }
    }
}
