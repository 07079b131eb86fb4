using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Logging;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class SaveLogFilesWindowViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        private readonly BackgroundWorker worker;
        private ICommand cancelCommand;
        private readonly SysInfo sysInfo;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SaveLogFilesWindowViewModel()
        {
            sysInfo = new SysInfo();

            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Command that cancels the creation of the log file archive.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new RelayCommand(x => CancelCommandInternal());
                }
                return cancelCommand;
            }
        }

        /// <summary>
        /// The product logo.
        /// </summary>
        public ImageSource IconLogo
        {
            get { return IocContainer.Get<IIconTheme>().CyleVelLogo; }
        }

        /// <summary>
        /// The product name.
        /// </summary>
        public string ApplicationName
        {
            get { return IocContainer.Get<IConfiguration>().ApplicationName; }
        }

        /// <summary>
        /// Background worker delegate that creates the log files and the zipped archive.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = GenerateLogFiles();
            }
            catch (CancelSysInfoException)
            {
                // Creation of log file archive was canceled, simply do nothing.
            }
            catch (Exception ex)
            {
                Logger.Error("Error generating log files: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Result delegate of background worker which creates the log files and the zipped archive.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!this.cancelled)
            {
                // Write system information (e.g. OS version, disk space) into txt file
                string tempFilePath = Path.Combine(Path.GetTempPath(), "SysInfo.txt");
                File.WriteAllText(tempFilePath, Convert.ToString(e.Result));

                // Find log files in application folder
                var configuration = IocContainer.Get<IConfiguration>();
                var localApplicationDirectory = new LocalApplicationDirectory(configuration);
                var appDirectory = localApplicationDirectory.ApplicationDirectory;
                var logFilenames = Directory.GetFiles(appDirectory, "*.log");

                // Combine system information and log file names
                var filenames = new List<string> {tempFilePath};
                filenames.AddRange(logFilenames);

                // Show save file dialog
                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "logs";
                saveFileDialog.DefaultExt = ".zip";
                saveFileDialog.Filter = "Zip files (.zip)|*.zip";
                var result = saveFileDialog.ShowDialog();

                // Process save file dialog box results
                if (result == true)
                {
                    var filename = saveFileDialog.FileName;

                    // Start packaging log files together with system information as zip-file
                    LoggingUtils.WriteZipFile(filenames, filename);
                }

                // Delete temporarily created system information text file
                File.Delete(tempFilePath);

                // Close dialog
                OnRequestClosing(null);
            }
        }

        private bool cancelled;

        private void CancelCommandInternal()
        {
            sysInfo.Cancel();
            cancelled = true;
            worker.CancelAsync();
            OnRequestClosing(null);
        }

        private string GenerateLogFiles()
        {
            return sysInfo.GetInfos();
        }
    }
}
