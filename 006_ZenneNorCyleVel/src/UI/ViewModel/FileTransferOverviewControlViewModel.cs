/*
 * Turns the item cache's synchronization counters into progress text, percentages and visibility
 * for a transfer overview control. Outside design mode it subscribes to the cache's CacheChanged
 * and the synchronization manager's FinishedCycle events. Each cache change recomputes the state,
 * and the end of a cycle resets the texts and hides the control. The control starts hidden and is
 * made visible by UpdateState when it finds folders in progress. Dispose removes both
 * subscriptions.
 */
using System;
using System.Windows;
using ZenneNor.CyleVel.Core.Cache;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.IoC;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    class FileTransferOverviewControlViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        private readonly IItemCache cache;
        private readonly ISynchronizationManager queue;

		public FileTransferOverviewControlViewModel()
        {
            if (this.IsDesignMode())
            {
                return;
            }

            this.cache = IocContainer.Get<IItemCache>();
            this.queue = IocContainer.Get<ISynchronizationManager>();
            this.cache.CacheChanged += this.CacheChanged;
            this.queue.FinishedCycle += queue_FinishedCycle;

            this.Visibility = System.Windows.Visibility.Hidden;
            this.UpdateState();
        }

        private void CacheChanged(object sender, ItemCacheEventArgs e)
        {
            this.UpdateState();
        }

        private string directorySummaryText;
        public string DirectorySummaryText
        {
            get { return directorySummaryText; }
            set
            {
                directorySummaryText = value;
                this.OnPropertyChanged("DirectorySummaryText");
            }
        }

        private string fileSummaryText;
        public string FileSummaryText
        {
            get { return fileSummaryText; }
            set {
                fileSummaryText = value;
                this.OnPropertyChanged("FileSummaryText");
            }
        }

        private double directoryProgress;
        public double DirectoryProgress
        {
            get { return directoryProgress; }
            set
            {
                directoryProgress = value;
                this.OnPropertyChanged("DirectoryProgress");
            }
        }

        private Visibility visibility;
        public Visibility Visibility
        {
            get { return visibility; }
            set {
                visibility = value;
                this.OnPropertyChanged("Visibility");
            }
        }
        private double fileProgress;
        public double FileProgress
        {
            get { return fileProgress; }
            set
            {
                fileProgress = value;
                this.OnPropertyChanged("FileProgress");
            }
        }

        private void UpdateState()
        {
            // The folder currently being synchronized counts as processed: with
            // InitialCycleFolderCount 5 and 3 folders still synchronizing, directoryProcessed is 5
            // - 3 + 1 = 3; with none left it is 0, which selects the Completed branch.
            var directoryProcessed = this.cache.SynchronizingFolders.Count > 0
                                         ? this.cache.InitialCycleFolderCount - this.cache.SynchronizingFolders.Count + 1
                                         : this.cache.SynchronizingFolders.Count;
            if (this.cache.InitialCycleFolderCount > 0 && directoryProcessed > 0)
            {
                this.Visibility = Visibility.Visible;
                this.DirectorySummaryText = string.Format("Synchronizing {0}/{1} directories",
                                                          directoryProcessed,
                                                          this.cache.InitialCycleFolderCount);
                // Continuing the example, 3 / 5 gives 0.6, shown as 60; the double casts keep
                // integer division from truncating it to 0.
                var directoryProgress = ((double) directoryProcessed / (double) this.cache.InitialCycleFolderCount);
                this.DirectoryProgress = directoryProgress * 100;
            }
            else
            {
                // This branch leaves Visibility unchanged, and the file block below can still set
                // the file text again when InitialFolderFileCount is above zero.
                this.DirectorySummaryText = "Completed";
                this.DirectoryProgress = 100;
                this.FileSummaryText = String.Empty;
                this.FileProgress = 0;
            }

            // The number of entries still in SynchronizingFiles is what the summary reports as
            // remaining.
            var fileCurrentCycleTransferred = this.cache.SynchronizingFiles.Count;
            if (this.cache.InitialFolderFileCount > 0)
            {
                this.FileSummaryText = string.Format("{0} files remaining.", fileCurrentCycleTransferred);
                // The share of the folder's initial length already transferred, multiplied by 100,
                // becomes FileProgress.
                var fileProgress = this.cache.BytesTransferedForFolder / this.cache.InitialFolderLength;
                this.FileProgress = fileProgress * 100;
            }
        }

        void queue_FinishedCycle(object sender, FinishedCycleEventArgs e)
        {
            // At the end of a cycle the directory text and progress are cleared and the control is
            // hidden until the next cache change finds work.
            this.DirectoryProgress = 0;
            this.DirectorySummaryText = String.Empty;
            this.FileSummaryText = String.Empty;
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Unsubscribing means the cache and the manager no longer hold references to this view
        /// model through its handlers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.cache.CacheChanged -= this.CacheChanged;
            this.queue.FinishedCycle -= queue_FinishedCycle;
        }
    }
}
