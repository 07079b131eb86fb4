namespace ZenneNor.CyleVel.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using ZenneNor.CyleVel.Core.Authentication;
    using ZenneNor.CyleVel.Core.FileSystem;
    using Legal;
    using Org.BouncyCastle.Bcpg.OpenPgp;



    /// <summary>
    /// Configuration interface for CyleVel
    /// </summary>
    public interface IConfiguration
	{
        #region Connection Settings

        bool WizardCompleted { get; set; }

        /// <summary>
        /// Gets the default connection settings
        /// </summary>
        /// <value>The connection settings</value>
        CyleVelConnectionSettings DefaultConnectionSettings { get; }

		/// <summary>
		/// Gets and sets the maximum number of downloads to do in parallel
		/// </summary>
		/// <value>A number between 1 and ParallelDownloadsMax</value>
		uint SimultaneousDownloads { get; set; }

		/// <summary>
		/// Gets and sets the maximum number of uploads to do in parallel
		/// </summary>
		/// <value>A number between 1 and ParallelUploadsMax</value>
		uint SimultaneousUploads { get; set; }

        #endregion

        #region Personal Settings

        /// <summary>
        /// The boundary for a quota warning in percent (i.e.: whenever x% of the total free space is in use, a notification should be displayed).
        /// </summary>
        int QuotaWarningBoundary { get; set; }

        #endregion

        #region Location Settings

        /// <summary>
        /// Gets the base install dir for CyleVel
        /// </summary>
        string InstallDir { get; }

        string ProgramFilesSubFolder { get; }

        #endregion

        #region Folder Mapping Management

        /// <summary>
        /// DEPRECATED
        /// </summary>
        [Obsolete("Please use Account instead")]
        List<FolderMapping> GetFolderMappings(bool onlyActiveProfiles);

        /// <summary>
        /// DEPRECATED
        /// </summary>
        [Obsolete("Please use Account instead")]
        List<FolderMapping> GetAllFolderMappingsWithID(string id, bool onlyActiveProfiles);

        /// <summary>
        /// DEPRECATED
        /// </summary>
        [Obsolete("Please use RemoveFolderMappingsFromAccount instead")]
        void RemoveFolderMappings(params FolderMapping[] mappings);

        /// <summary>
        /// FolderMapping getter
        /// </summary>
        /// <param name="id">ID of the FolderMapping</param>
        /// <param name="account">Account associated with the FolderMapping</param>
        FolderMapping GetFolderMapping(Account account, string id);

        /// <summary>
        /// Removes given FolderMappings from the associated Account
        /// </summary>
        /// <param name="mappings">FolderMappings to be removed</param>
        void RemoveFolderMappingsFromAccount(params FolderMapping[] mappings);

        /// <summary>
        /// DEPRECATED
        /// </summary>
        [Obsolete("Please use Account instead")]
        void UpdateFolderMappings(params FolderMapping[] mappings);

        /// <summary>
        /// DEPRECATED
        /// </summary>
        [Obsolete("Please use FolderMappingExist instead")]
        bool FolderMappingExists(FolderMapping mapping);

        /// <summary>
        /// Checks if a folder mapping already exists for the associated Account
        /// </summary>
        /// <param name="mapping">The FolderMapping in question</param>
        bool FolderMappingExist(FolderMapping mapping);

        /// <summary>
        /// DEPRECATED
        /// </summary>
        List<FolderMapping> ConsolidateFolderMappingsAfterNewSelection(string accountId, List<FolderMapping> newFolderMappings);

        /// <summary>
        /// Setter method to replace the existing folder mappings with a new selection
        /// </summary>
        /// <param name="account">Account to be associated with the new selection</param>
        /// <param name="newFolderMappings">The new selection to replace the old ones</param>
        List<FolderMapping> ConsolidateFolderMappingsAfterNewSelection(Account account, List<FolderMapping> newFolderMappings);

        /// <summary>
        /// Adds folder mappings to the account their LinkID names (to the flat list if there is no such account)
        /// </summary>
        /// <param name="mappings">FolderMappings to be added</param>
        void AddFolderMappings(params FolderMapping[] mappings);

        /// <summary>
        /// Retrieve the main folder mapping (the first one) of every account
        /// </summary>
        List<FolderMapping> GetMainFolderMappings();

        #endregion

        #region Account Management

        /// <summary>
        /// Add accounts to configuration
        /// </summary>
        /// <param name="accounts">Accounts to add</param>
        void AddAccounts(params Account[] accounts);

        /// <summary>
        /// Update accounts to configuration
        /// </summary>
        /// <param name="accounts">Accounts to update</param>
        void UpdateAccounts(params Account[] accounts);

        /// <summary>
        /// Remove accounts from configuration
        /// </summary>
        /// <param name="accounts">Accounts to remove</param>
        void RemoveAccounts(params Account[] accounts);

        /// <summary>
        /// Check if an account with Id and remote server is already added to Configuration
        /// </summary>
        /// <param name="account">Account to check</param>
        /// <returns>True if an account with Id and remote server exists</returns>
        bool AccountExists(Account account);

        /// <summary>
        /// Retrieve for specific account id cached session
        /// </summary>
        /// <param name="id">Account id</param>
        /// <returns>Session string for requesting account</returns>
        string GetAccountSession(String id);

        /// <summary>
        /// Sets accound id to the list of active accounts
        /// </summary>
        /// <exception cref="ArgumentNullException">Throw if accountId is <code>null</code></exception>
        void SetActiveAccount(String accountId);

        /// <summary>
        /// Removes accound id from the list of active accounts
        /// </summary>
        /// <exception cref="ArgumentNullException">Throw if accountId is <code>null</code></exception>
        void RemoveActiveAccount(String accountId);

        /// <summary>
        /// Retrieve all owned accounts from configuration
        /// </summary>
        /// <returns>List of all owned accounts</returns>
        List<Account> GetAllAccounts(bool withCrypt = true);

        /// <summary>
        /// Retrieve ownst account with specific id from configuration inclusieve FolderMappings
        /// </summary>
        /// <param name="id">Id of account</param>
        /// <returns>Account</returns>
        Account GetAccount(String id);

        /// <summary>
        /// Retrieve standard account
        /// </summary>
        /// <returns>Standard acccount</returns>
        Account GetStandardAccount();

        /// <summary>
        /// Retrieve account which contains mainFolderPath
        /// </summary>
        /// <param name="mainFolderPath">Main folder path</param>
        /// <returns>Account withe searched mainFolderPath</returns>
        Account GetAccountFromMainFolderPath(String mainFolderPath);

        /// <summary>
        /// Retrieve all folder mappings for specific account
        /// </summary>
        /// <param name="accountId">Id of account</param>
        /// <returns>FolderMappings of account</returns>
        List<FolderMapping> GetFolderMappingsOfAccount(String accountId);

        /// <summary>
        /// Retrieve account authentication handler for account with search account id
        /// </summary>
        /// <param name="accountId">Id of account</param>
        /// <param name="withCrypt">With logical flag</param>
        /// <returns>Authentication handler of requested account</returns>
        AbstractAuthenticationHandler GetAuthenticationHandlerOfAccount(string accountId, bool withCrypt = true);

        /// <summary>
        /// Retrieve all FolderMappings from all accounts 
        /// </summary>
        /// <param name="onlyFromActiveAccounts"></param>
        /// <returns>All FolderMappings from specific filter</returns>
        List<FolderMapping> GetAllFolderMappings(bool onlyFromActiveAccounts);

        LegalRegistryData GetLegalData(Account account);

        bool SaveLegalData(Account account, LegalRegistryData data);
        #endregion

        /// <summary>
        /// Gets and sets if the client is auto started 
        /// </summary>
        bool AutoStart { get; set; }

        /// <summary>
		/// Gets and sets if the client is to use server diagnostic features
		/// </summary>
		bool ServerDiagnostic { get; set; }

		/// <summary>
		/// If SQL logging should be activated (developers only)
		/// </summary>
		bool SqlLogging { get; set; }

		/// <summary>
		/// If general logging should be deactivated (developers only)
		/// </summary>
		bool DisableLogging { get; set; }

		/// <summary>
		/// Filename for the database to use
		/// </summary>
		string DatabaseFileName { get; set; }

		/// <summary>
		/// Language
		/// </summary>
		string Language { get; set; }

		/// <summary>
		/// Name of the client
		/// </summary>
		string ApplicationName { get; }

		/// <summary>
		/// Name of the client for internal use
		/// </summary>
		string ApplicationNameInternal { get; }

		/// <summary>
		/// Name of the client used inside the application
		/// </summary>
		string ApplicationNameInApp { get; }

        /// <summary>
        /// Name of an CyleVel on the background where the user can select an CyleVel for backup
        /// Usually it is "Drive Web" that is shown
        /// </summary>
        string RemoteApplicationName { get; }

        /// <summary>
        /// Detemines the polling interval for CyleVel > Server in milliseconds.
        /// (Default = 3000, minimum = 1500, maximum = 300000)
        /// </summary>
        int PollingInterval { get; set; }

		/// <summary>
		/// The path to the currently active theme.
		/// </summary>
		string CurrentThemePath { get; set; }

		/// <summary>	
		/// The color for the foreground.
		/// </summary>
		string ForegroundColor { get; set; }

		/// <summary>
		/// The color for the background.
		/// </summary>
		string BackgroundColor { get; set; }

		/// <summary>
		/// The color for the footer.
		/// </summary>
		string FooterColor { get; set; }

		/// <summary>
		/// The maximum simultaneous connections to a host.
		/// </summary>
		int ConnectionLimit { get; set; }

		/// <summary>
		/// The mode the proxy is in (None, System, Application)
		/// </summary>
		ProxyMode ProxyMode { get; set; }

		/// <summary>
		/// The host of the proxy.
		/// </summary>
		string ProxyHost { get; set; }

		/// <summary>
		/// The port of the proxy.
		/// </summary>
		int ProxyPort { get; set; }

		/// <summary>
		/// Flag if the client needs to authenticate against the proxy.
		/// </summary>
		bool ProxyAuthentication { get; set; }

		/// <summary>
		/// The user name for the authentication against the proxy.
		/// </summary>
		string ProxyUserName { get; set; }

		/// <summary>
		/// The password for the authentication against the proxy.
		/// </summary>
		string ProxyPassword { get; set; }

		/// <summary>
		/// Retrieve Boolean value if the application should warn the user when no context menu shell
		/// extension is installed
		/// </summary>
		bool WarnIfShellExtensionIsNotInstalled { get; set; }

		/// <summary>
		/// Retrieve Boolean value if an explorer menu entry should be hidden
		/// </summary>
		bool IsMenuEntryHidden(String entryName);

		/// <summary>
		/// updates runtime
		/// </summary>
		UpdateMode UpdateMode { get; set; }

		void SetRunUpdate(string version, string id);

		bool HasUpdateRun(String version, String id);

		void DeleteIdFromUpdates(String version, String id);

        #region Security

        /// <summary>
        /// If DP Mode should be activated. Enables Java Runtime to draw borders
        /// </summary>
        bool DPMode { get; set; }

		PgpSecretKeyRing GetSecretKeyRingOfAccount(string accountId);
		
		bool SaveSecretKeyRingOfAccount(PgpSecretKeyRing keyRing, string accountId);

		#endregion

        #region Cp Calls

        /// <summary>
        /// Unlock Secret for LibContextMenu
        /// </summary>
        string GuardSecret { get; set; }

        /// <summary>
        /// Identifies wether user is allowed to chose special folders for customized sync
        /// </summary>
        bool CustomizeFolderSettingsAllowed { get; set; }

        /// <summary>
        /// Identifies wether user is allowed to chose/open local sync folder
        /// </summary>
        bool ChangeLocalSyncFolderAllowed { get; set; }

        /// <summary>
        /// Identifies wether user is allowed to change the folders to sync
        /// </summary>
        bool ChangeFoldersToSyncAllowed { get; set; }

        /// <summary>
        /// Determines the name of the application vendor (= cp call vendorname e.g. UserInfo column 12)
        /// </summary>
        string CopyrightName { get; }

        /// <summary>
        /// Determines if the upselling option is visible (= cp call Upsell e.g. UserInfo column 10)
        /// </summary>
        bool UpsellAvailable { get; set; }

        #endregion

        #region Context Menu

        /// <summary>
        /// If server address is changeable
        /// </summary>
        bool ServerAddressChangeable { get; set; }

        /// <summary>
        /// If HardcodedServerUrl is used
        /// </summary>
        string HardcodedServerUrl { get; set; }

        /// <summary>
        /// If Context menu entries for "get a link" are available
        /// </summary>
        bool GetALinkAvailable { get; set; }

        /// <summary>
        /// If Context menu entries for invite people are available
        /// </summary>
        bool InvitePeopleAvailable { get; set; }

        /// <summary>
        /// If context menu entries are available for Explorer
        /// </summary>
        bool DisableContextMenuExplorer { get; set; }


        /// <summary>
        /// If MyFiles can be selected for Selective Sync
        /// </summary>
        bool SelectiveSyncMyFilesAvailable { get; set; }

        /// <summary>
        /// If Public can be selected for Selective Sync
        /// </summary>
        bool SelectiveSyncPublicAvailable { get; set; }

        /// <summary>
        /// If Shared can be selected for Selective Sync
        /// </summary>
        bool SelectiveSyncSharedAvailable { get; set; }

        /// <summary>
        /// If help page link is available
        /// </summary>
        bool HelpLinkAvailable { get; set; }

        #endregion

        /// <summary>
        /// Determines if only one shortcut to the CyleVel root folder is desired, identified by a GUID, instead of one shortcut per account.
        /// </summary>
        bool ShortcutToRoot { get; set; }

        bool AllowMultipleAccounts { get; set; }

        #region Beta Config

        /// <summary>
        /// Display server address entry field in the settings menu
        /// </summary>
        bool ServerAddressVisible { get; set; }

        #endregion

        #region ReverseSharing Switch

        /// <summary>
        /// Indicates, that this is a Reverse Sharing specific version
        /// </summary>
        bool RSWording { get; set; }

        String Company { get; set; }

        #endregion

        bool ShowPPWizard { get; set; }

        bool ShowPPAbout { get; set; }

        bool PPOnline { get; set; }

        String PPOnlineUrl { get; set; }

        #region Whats new dialog

        bool WhatsNew { get; set; }
        #endregion
    }

    interface IConfigurationUpdateTask
	{
		string Description { get; }

		string Name { get; }

		bool UpdateConfiguration(IConfiguration configuration, string newVersion);
	}
}
