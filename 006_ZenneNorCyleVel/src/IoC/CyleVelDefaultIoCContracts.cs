/*
 * Builds the fixed table that pairs every service interface of the sync client with the class that
 * implements it, and hands that table out through the Contracts property. The constructor fills
 * the list once in a single initializer and keeps it; nothing is added or removed afterwards. Only
 * the availability check varies, because the constructor calls a helper that reads the process
 * command line, so those arguments have to be parsed before this class is created. Otherwise
 * entries differ only in whether they are marked isSingleton and whether fixed constructor
 * arguments are attached.
 */
using System;
using System.Collections.Generic;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Configuration.FolderMappingValidation;
using ZenneNor.CyleVel.Configuration.Remote;
using ZenneNor.CyleVel.Core;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.CyleVel.Core.Cache;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.Error.ErrorHandling;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Checksum;
using ZenneNor.CyleVel.Core.FileSystem.Watching;
using ZenneNor.CyleVel.Core.FileTransfer;
using ZenneNor.CyleVel.Core.FileTransfer.Measurement;
using ZenneNor.CyleVel.Core.FileTransfer.MimeType;
using ZenneNor.CyleVel.Core.IgnoreDefinitions;
using ZenneNor.CyleVel.Core.IPC.Commands;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.Core.RemoteSettings.Quota;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.SimulateDefinitions;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.DAL.EF;
using ZenneNor.CyleVel.DAL.SQLite;
using ZenneNor.CyleVel.DAL.SqLite;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.UI.Theming;
using ZenneNor.CyleVel.UI.ViewModel.Wizard;
using ZenneNor.CyleVel.Update;
using ZenneNor.CyleVel.Update.Check;
using ZenneNor.CyleVel.Update.Check.XML;
using ZenneNor.CyleVel.Update.Download;
using ZenneNor.CyleVel.Update.Download.HTTP;
using ZenneNor.PublicUI.WPF.MVVM.Wizard;

namespace ZenneNor.CyleVel.IoC
{
    /// <summary>
    /// Serves as an IIocContractList. The list is built per instance, so two instances hold
    /// separate but equal lists, and each one reads the command line again.
    /// </summary>
    public class CyleVelDefaultIoCContracts : IIocContractList
    {
        /// <summary>
        /// Holds the list the constructor built; being readonly, the reference cannot change once
        /// construction ends.
        /// </summary>
        private readonly List<IoCContract> contractList;

        /// <summary>
        /// Besides the plain pairings, two entries attach fixed arguments. TimeSpanUpdateStrategy
        /// receives new TimeSpan(0, 0, 15, 0), which is 0 days, 0 hours, 15 minutes and 0 seconds.
        /// ResXTranslationProvider receives the resource base name
        /// "ZenneNor.CyleVel.i18n.Resources". The wizard loader strategy passes true positionally
        /// instead of the named isSingleton used everywhere else.
        /// </summary>
        public CyleVelDefaultIoCContracts()
        {
            // Entries are grouped by area in the order written. First come configuration and local
            // directories, remote capabilities and settings, and checksums. Then comes the storage
            // chain: SqLiteConnectionString and SqLiteConnectionFactory back Entity Framework's
            // IDbConnectionFactory, followed by EfUnitOfWork, one Ef repository per stored entity,
            // and SqLiteDbCreator. After that come file watching, request execution and
            // synchronization, login and connection, caching and state, downloads and uploads with
            // their small-files-first strategies, error handling, updates, IPC commands, ignore
            // and simulate rules, translation and directory localizing, and the connection check.
            var contracts = new List<IoCContract>
            {
                IoCContract.Create<IConfiguration, RegistryConfiguration>(),

                IoCContract.Create<IApplicationDirectory, LocalApplicationDirectory>(),
                IoCContract.Create<ILocalDefaultDirectory, IncrementalLocalDefaultDirectory>(),

                CreatetCyleVelAvailabilityContract(),

                IoCContract.Create<IFolderMappingValidationSet, DefaultFolderMappingValidationSet>(
                    isSingleton: true),

                IoCContract.Create<IAdditionalCapabilities, AdditionalAdditionalCapabilities>(),
                IoCContract.Create<ISharingCapabilities, SharingCapabilities>(),
                IoCContract.Create<IRemoteSettings, RemoteSettings>(),
                IoCContract.Create<IUnlinker, Unlinker>(
                    isSingleton: true),

                IoCContract.Create<IWizardLoaderStrategy, CyleVelWizardLoaderStrategy>(true),

                IoCContract.Create<IIconTheme, FileSystemIconTheme>(),

                IoCContract.Create<IChecksum, Md5Checksum>(),
                IoCContract.Create<IChecksumCreator, ChecksumCreator>(
                    isSingleton: true),

                IoCContract.Create<IConnectionString, SqLiteConnectionString>(),
                IoCContract.Create<System.Data.Entity.Infrastructure.IDbConnectionFactory, SqLiteConnectionFactory>(
                    isSingleton: true),
                IoCContract.Create<IUnitOfWork, EfUnitOfWork>(),
                IoCContract.Create<ICyleVelDirectoryRepository, EfDirectoryRepository>(),
                IoCContract.Create<ICyleVelFileRepository, EfFileRepository>(),
                IoCContract.Create<ICyleVelDeletedItemRepository, EfDeletedItemRepository>(),
                IoCContract.Create<ICyleVelFileFilterRepository, EfFileFilterRepository>(),
                IoCContract.Create<ICyleVelDirectoryMetadataRepository, EfDirectoryMetadataRepository>(),
                IoCContract.Create<ICyleVelFileMetadataRepository, EfFileMetadataRepository>(),
                IoCContract.Create<ICyleVelQuarantineItemRepository, EfQuarantineItemRepository>(),
                IoCContract.Create<ICyleVelSynchronizationErrorRepository, EfSynchronizationErrorRepository>(),
                IoCContract.Create<IDbCreator, SqLiteDbCreator>(),

                IoCContract.Create<IFileSystemWatcher, IoFileSystemWatcher>(
                    isSingleton: true),

                IoCContract.Create<IRequestExecutorContainer, DefaultRequestExecutorContainer>(),
                IoCContract.Create<IRequestExecutor, RecursiveRequestExecutor>(),

                IoCContract.Create<ISynchronizationManager, SynchronizationManager>(
                    isSingleton: true),
                IoCContract.Create<IRequestFactory, RequestFactory>(
                    isSingleton: true),
                IoCContract.Create<IIgnoreRequestDefinitionSet, DefaultIgnoreRequestDefinitions>(),
                IoCContract.Create<IPushToken, GuidPushToken>(
                    isSingleton: true),

                IoCContract.Create<ILoginManager, LoginManager>(),
                IoCContract.Create<IConnectionManager, ConnectionManager>(
                    isSingleton: true),
                IoCContract.Create<IDeviceInformation, ComputerNameDeviceInformation>(),
                IoCContract.Create<IClientGroupName, DefaultClientGroupName>(),

                IoCContract.Create<IItemCache, ItemCache>(isSingleton: true),

                IoCContract.Create<IStateMonitor, StateMonitor>(
                    isSingleton: true),

                IoCContract.Create<IDownloadManager, SimpleDownloadManager>(
                    isSingleton: true),
                IoCContract.Create<IDownloadStrategy, SmallFilesFirstDownloadStrategy>(),

                IoCContract.Create<IUploadManager, SimpleUploadManager>(
                    isSingleton: true),
                IoCContract.Create<IUploadStrategy, SmallFilesFirstUploadStrategy>(),

                IoCContract.Create<IRemainingTimeMeasurement, RemainingTimeMeasurement>(
                    isSingleton: true),

                IoCContract.Create<IFileTransferCompletedHandlerSet, DefaultFileTransferCompletedHandlerSet>(),

                IoCContract.Create<ICrypt, DPCrypt>(),

                IoCContract.Create<ICheckQuotaStrategy, QuotaCheckDailyStrategy>(isSingleton: true),

                IoCContract.Create<IErrorManager, DefaultErrorManager>(isSingleton: true),
                IoCContract.Create<IErrorHandlingRuleDefinitionSet, DefaultErrorHandlingRuleDefinitionSet>(isSingleton: true),
                IoCContract.Create<IErrorSeverityHandling, ErrorSeverityHandling>(),

                IoCContract.Create<IFileSystemItemInAccessHandler, FileSystemItemInAccessHandler>(isSingleton: true),
                IoCContract.Create<IFilesystemItemStateHandler, FilesystemItemStateHandler>(isSingleton: true),
                IoCContract.Create<ITemporaryFilesystemItemHandler, TemporaryFilesystemItemHandler>(isSingleton: true),

                IoCContract.Create<IAutoUpdateEnabled, AutoUpdateEnabled>(),
                IoCContract.Create<IUpdateStrategy, TimeSpanUpdateStrategy>(arguments: new object[]{new TimeSpan(0, 0, 15, 0)}),
                IoCContract.Create<IUpdateChecker, XmlUpdateChecker>(),
                IoCContract.Create<IUpdateDownloader, HttpUpdateDownloader>(),

                IoCContract.Create<IIPCCommandFactorySet, DefaultIPCCommandFactorySet>(),

                IoCContract.Create<IIgnoreDefinitionSet, DefaultIgnoreDefinitionSet>(isSingleton: true),
                IoCContract.Create<ISimulateDefinitionSet, DefaultSimulateDefinitionSet>(isSingleton: true),

                IoCContract.Create<IVirtualFileProtection, VirtualMetaDataFileProtection>(isSingleton: true),

                IoCContract.Create<IMimeTypeFactory, StaticFileExtensionMimeTypeFactory>(),

                IoCContract.Create<ZenneNor.CyleVel.Configuration.Favorites.IFavorites, ZenneNor.CyleVel.Configuration.Favorites.ComFavorites>(),

                IoCContract.Create<ITranslationProvider, ResXTranslationProvider>(arguments: new object[]{"ZenneNor.CyleVel.i18n.Resources"}),
                IoCContract.Create<ITranslationManager, TranslationManager>(isSingleton: true),
                IoCContract.Create<IDirectoryLocalizer, DirectoryLocalizer>(isSingleton: true),
                IoCContract.Create<IDirectoryLocalizingDefinitionSet, DefaultDirectoryLocalizingDefinitionSet>(),
                IoCContract.Create<IDirectoryLocalizingStrategy, DesktopIniDirectoryLocalizingStrategy>(),

                IoCContract.Create<IConnectionCheck, NetworkInformationConnectionCheck>(isSingleton: true)
            };

            // The field is assigned only after the whole initializer has run, so an exception
            // while building any entry, including reading the command line, leaves no instance at
            // all.
            contractList = contracts;
        }

        /// <summary>
        /// Picks the ICyleVelAvailability implementation from the command line. Matching is exact
        /// and case-sensitive through List.Contains: arguments such as { "/other", "/legacy-check"
        /// } give ManifestAvailability, while "/Legacy-Check", a missing switch or null Arguments
        /// all fall through to CapabilitiesAvailability.
        /// </summary>
        private IoCContract CreatetCyleVelAvailabilityContract()
        {
            // The null check comes first because passing null to the List constructor would throw
            // instead of falling back to the default.
            if (Configuration.CmdLine.Arguments != null && new List<string>(Configuration.CmdLine.Arguments).Contains("/legacy-check"))
            {
                // Logged so the log shows which availability check is active for this run.
                Logger.Info("Parameter /legacy-check is set");
                return IoCContract.Create<ICyleVelAvailability, ManifestAvailability>();
            }

            return IoCContract.Create<ICyleVelAvailability, CapabilitiesAvailability>();
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so a caller that edits it changes what every
        /// later reader of this instance sees.
        /// </summary>
        public List<IoCContract> Contracts
        {
            get { return contractList; }
        }
    }
}
