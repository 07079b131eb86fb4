/*
 * The tray icon's overview popup: the running transfers and the latest activities, which are read
 * again whenever the activity log has been updated ("UpdatedActivities" broadcast). Closing asks
 * the tray to close the popup; Preferences opens the preferences window.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ZenneNor.CyleVel.Core.ActivityLog;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class OverviewViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        /// <summary>
        /// How many of the latest activities the popup lists.
        /// </summary>
        private const int ShownActivities = 5;

        private readonly FileTransferOverviewControlViewModel fileTransferOverview;
        private ICommand openPreferencesCommand;

        public OverviewViewModel()
        {
            Activities = new ObservableCollection<CyleVelActivityLogData>();
            if (IsDesignMode())
            {
                return;
            }
            fileTransferOverview = new FileTransferOverviewControlViewModel();
            CommunicationAggregator.OnMessageTransmitted += OnMessageTransmitted;
            LoadActivities();
        }

        /// <summary>
        /// The running transfers.
        /// </summary>
        public object FileTransferOverview => fileTransferOverview;

        /// <summary>
        /// The latest activities, newest first.
        /// </summary>
        public ObservableCollection<CyleVelActivityLogData> Activities { get; private set; }

        /// <summary>
        /// Opens the preferences and closes the popup.
        /// </summary>
        public ICommand OpenPreferencesCommand
        {
            get
            {
                return openPreferencesCommand ?? (openPreferencesCommand = new RelayCommand(x =>
                {
                    CreateViewService.Show<PreferencesWindowViewModel>(true);
                    CloseCommand.Execute(null);
                }));
            }
        }

        private void OnMessageTransmitted(string message)
        {
            if (message == "UpdatedActivities")
            {
                Dispatcher.BeginInvoke(new Action(LoadActivities));
            }
        }

        private void LoadActivities()
        {
            try
            {
                using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
                {
                    var latest = unitOfWork.CyleVelActivityLogRepository.GetAll()
                        .OrderByDescending(a => a.CreatedOn).Take(ShownActivities).ToList();
                    Activities.Clear();
                    foreach (var activity in latest)
                    {
                        Activities.Add(activity);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error loading activities: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        protected override void Dispose(bool disposing)
        {
            CommunicationAggregator.OnMessageTransmitted -= OnMessageTransmitted;
            fileTransferOverview?.Dispose();
            base.Dispose(disposing);
        }
    }
}
