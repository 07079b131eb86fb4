/*
 * The client's start: parses the command line, keeps a second copy from running, sets up logging,
 * the IoC container, proxy, language and database, runs the update tasks of earlier versions,
 * loads the hidden tray window, starts the shell-extension pipe server, then shows the setup
 * wizard when the client is not configured yet, else starts synchronizing and then checks the
 * legal notice and for updates.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.IPC;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Legal;
using ZenneNor.CyleVel.Logging;
using ZenneNor.CyleVel.UI;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.CyleVel.UI.ViewModel;
using ZenneNor.CyleVel.Update;
using ZenneNor.CyleVel.Update.Check;
using ZenneNor.PublicUI.WPF.MVVM;
using ZenneNor.PublicUI.WPF.MVVM.Wizard;

namespace ZenneNor.CyleVel
{
    /// <summary>
    /// The tray application.
    /// </summary>
    public partial class App : Application
    {
        private bool ownsProcess;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // the IoC contracts read the arguments when they are created
            CmdLine.Arguments = e.Args;
            ownsProcess = SingletonProcess.Acquire();
            if (!ownsProcess)
            {
                Shutdown(0);
                return;
            }

            LoggingInitialiser.InitializeLogging(new RegistryConfiguration(new DPCrypt()));
            IocContainer.Register(new CyleVelDefaultIoCContracts());
            var configuration = IocContainer.Get<IConfiguration>();
            ZenneNor.Public.Ajax.Settings.Proxy = WebProxyFactory.GetProxy();
            if (!string.IsNullOrEmpty(configuration.Language))
            {
                IocContainer.Get<ITranslationManager>().CurrentLanguage = new CultureInfo(configuration.Language);
            }

            var dbCreator = IocContainer.Get<IDbCreator>();
            dbCreator.CreateDatabaseIfNotExists();
            dbCreator.UpdateDatabase();
            Globals.IgnoreSyncFiles = new System.Collections.Generic.List<string>();
            using (var unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                Globals.FileFilters = unitOfWork.CyleVelFileFilterRepository.GetAll().ToList();
            }
            // the navigation pane entry of the file browser exists from Windows 8 (6.2) on
            Globals.NavigationPaneEntryPossible = Environment.OSVersion.Version >= new Version(6, 2);
            RunUpdateTasks(configuration);

            CreateViewService.Mapping = new ViewViewModelMapping();
            var trayWindow = (TrayWindow)CreateViewService.LoadInvisible<TrayWindowViewModel>(true);
            // quitting closes the tray window, which ends the application (an update task's
            // window shown before it must not)
            trayWindow.Closed += (sender, args) => Shutdown();
            TrayIconService.TaskbarIcon = trayWindow.TaskbarIcon;
            IocContainer.Get<IDirectoryLocalizer>();
            new NamedPipeServer().Start();
            if (configuration.WhatsNew)
            {
                // the flag asks for the what's-new page once; without a page none is shown
                configuration.WhatsNew = false;
                var whatsNewFile = WhatsNew.WhatsNewHelper.GetWhatsNewFile();
                if (whatsNewFile.Length > 0)
                {
                    new WhatsNewWindow(whatsNewFile).Show();
                }
            }

            if (!new WizardLoader(IocContainer.Get<IWizardLoaderStrategy>()).ShowWizardIfNecessary())
            {
                _ = StartAndCheckAsync();
                UpdateAccess.CleanupTemporaryDownloads();
            }
        }

        /// <summary>
        /// Starts synchronizing and, once the start has finished (the update check answers "no
        /// update" while synchronization is not running), checks the legal notice and, per standard
        /// account, for an update.
        /// </summary>
        private static async Task StartAndCheckAsync()
        {
            try
            {
                await StartStopFacade.StartAsync();
                LegalPageAccess.CheckLegalPage();
                foreach (var account in DirectoryManager.Instance.Accounts.Where(a => a.StandardAccount))
                {
                    await UpdateAccess.UpdateAsync(IocContainer.Get<IUpdateStrategy>(), account.FolderMappings.FirstOrDefault(), account);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Starting synchronization failed: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Runs the configuration and file-system updates of earlier versions, oldest first; each
        /// task skips the accounts and folders it has already been run for.
        /// </summary>
        private static void RunUpdateTasks(IConfiguration configuration)
        {
            new FileSystemUpdate200().UpdateConfiguration(configuration, "2.0.0");
            new RegistryUpdate260().UpdateConfiguration(configuration, "2.6.0");
            new RegistryUpdate280().UpdateConfiguration(configuration, "2.8.0");
            new FileSystemUpdate290().UpdateConfiguration(configuration, "2.9.0");
            new FileSystemUpdate2171().UpdateConfiguration(configuration, "2.17.1");
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (ownsProcess)
            {
                StartStopFacade.Stop();
                TrayIconService.DisposetrayIcon();
                SingletonProcess.Release();
            }
            base.OnExit(e);
        }
    }
}
