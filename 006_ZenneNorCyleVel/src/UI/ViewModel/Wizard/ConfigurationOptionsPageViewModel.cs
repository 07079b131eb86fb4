/*
 * A wizard page view model that lets the user pick the typical setup or the advanced options. On
 * activation it takes a default folder mapping and a list of additional mappings from the
 * navigation parameters, and it passes the same two objects on whichever way it navigates. With
 * default options selected, Next jumps to the last page and attaches SetDefaultOptions as an
 * action; otherwise it goes to the next page with no action. SetDefaultOptions fills in the
 * mapping, validates it, registers it and creates its folder, and returns false after showing and
 * logging an error if any step throws.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Configuration.Favorites;
using ZenneNor.CyleVel.Configuration.FolderMappingValidation;
using ZenneNor.CyleVel.Core;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteFolders;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;

using ZenneNor.PublicUI.WPF.MVVM.Wizard;
using ZenneNor.PublicUI.WPF.MVVM;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    internal class ConfigurationOptionsPageViewModel : PageViewModel
    {
        private readonly IConfiguration configuration;
        /// <summary>
        /// Bound once in the constructor, so every event args object built here carries the same
        /// delegate instance.
        /// </summary>
        private readonly Func<bool> setDefaultOptionsAction;
        private readonly ITranslationManager translationManager;

        private bool advancedOptionsSelected;
        private string applicationName;
        private bool defaultOptionsSelected;

        /// <summary>
        /// Assigned only in ActivateInternal; SetDefaultOptions dereferences it, so the page must
        /// be activated before that action runs.
        /// </summary>
        private FolderMapping folderMapping;
        private List<FolderMapping> additionalFolderMappings;

        private ICommand nextCommand;
        private ICommand previousPageCommand;
        public ICommand PreviousPageCommand
        {
            get
            {
                if (this.previousPageCommand == null)
                {
                    // Created on first read and cached; it has no can-execute check, so Previous
                    // is always enabled.
                    this.previousPageCommand = new RelayCommand(x => this.PreviousPageInternal());

                }

                return this.previousPageCommand;
            }
        }

        public ICommand NextCommand
        {
            get
            {
                if (this.nextCommand == null)
                {
                    // The can-execute predicate delegates to CanNextInternal, which currently
                    // always returns true.
                    this.nextCommand = new RelayCommand(x =>
                    {
                        this.NextInternal();
                    },
                        x => this.CanNextInternal());
                }

                return this.nextCommand;
            }
        }

        public bool DefaultOptionsSelected
        {
            get
            {
                return this.defaultOptionsSelected;
            }
            set
            {
                // The two option flags are independent: setting one does not clear the other, and
                // NextInternal reads only defaultOptionsSelected.
                this.defaultOptionsSelected = value;
                this.OnPropertyChanged("DefaultOptionsSelected");
            }
        }

        public bool AdvancedOptionsSelected
        {
            get
            {
                return this.advancedOptionsSelected;
            }
            set
            {
                this.advancedOptionsSelected = value;
                this.OnPropertyChanged("AdvancedOptionsSelected");
            }
        }

        public string DefaultOptionsText
        {
            get
            {
                // The default directory is resolved again on every read, then passed with the
                // application name as arguments to the translated description.
                string path = IocContainer.Get<ILocalDefaultDirectory>().GetLocalDefaultDirectory();
                return this.translationManager.Translate("Wizard_OptionPage_TypicalDesc", path, this.ApplicationName).ToString();
            }
        }

        public string ApplicationName
        {
            get { return this.configuration.ApplicationName; }
        }

        public ConfigurationOptionsPageViewModel()
        {
            this.translationManager = IocContainer.Get<ITranslationManager>();
            this.configuration = IocContainer.Get<IConfiguration>();

            // Typical setup is preselected when the page is created.
            this.defaultOptionsSelected = true;
            this.advancedOptionsSelected = false;
            this.setDefaultOptionsAction = this.SetDefaultOptions;
        }

        private void PreviousPageInternal()
        {
            // Going back still attaches the default-options action and returns both mappings, so
            // the earlier page gets back the same objects.
            this.OnPreviousPage(new PageViewModelEventArgs
            {
                Actions = new Func<bool>[] { this.setDefaultOptionsAction },
                NavigationParameter = new Dictionary<string, NavigationParameter>{
                {"DefaultFolderMapping",new NavigationParameter{Value = this.folderMapping}},
                {"AdditionalFolderMappings",new NavigationParameter{Value = this.additionalFolderMappings}
                }}
            });
        }

        private bool CanNextInternal()
        {
            return true;
        }

        private void NextInternal()
        {
            // With default options chosen, the remaining pages are skipped and the mappings go
            // straight to the last page.
            if (this.defaultOptionsSelected)
            {
                this.OnGotoLastPage(new PageViewModelEventArgs
                {
                    Actions = new Func<bool>[] { this.setDefaultOptionsAction },
                    NavigationParameter = new Dictionary<string, NavigationParameter>{
                {"DefaultFolderMapping",new NavigationParameter{Value = this.folderMapping}},
                {"AdditionalFolderMappings",new NavigationParameter{Value = this.additionalFolderMappings}
                }}
                });

                return;
            }

            // The advanced path attaches no action, so the default mapping is not filled in from
            // here.
            this.OnNextPage(new PageViewModelEventArgs
            {

                NavigationParameter = new Dictionary<string, NavigationParameter>{
                {"DefaultFolderMapping",new NavigationParameter{Value = this.folderMapping}},
                {"AdditionalFolderMappings",new NavigationParameter{Value = this.additionalFolderMappings}
                }}
            });

        }

        private bool SetDefaultOptions()
        {
            try
            {
                string path = IocContainer.Get<ILocalDefaultDirectory>().GetLocalDefaultDirectory();
                // The remote root id and title are both derived from the mapping itself.
                this.folderMapping.RemoteFolderId = InfostoreDefaultFolder.GetDefaultRootFolderId(this.folderMapping);
                this.folderMapping.RemoteFolderName = InfostoreDefaultFolder.GetDefaultRootFolderTitle(this.folderMapping);
                this.folderMapping.LocalFolderPath = path;
                // Appends the MyFiles segment so the result always ends in a backslash: "D:\Data"
                // becomes "D:\Data\" + MyFiles + "\", while "D:\" becomes "D:\" + MyFiles + "\".
                this.folderMapping.LocalFolderPath += folderMapping.LocalFolderPath.EndsWith("\\")
                        ? string.Format("{0}{1}", Globals.MyFilesString, "\\")
                        : string.Format("{0}{1}{0}", "\\", Globals.MyFilesString);

                string errorText;
                bool isValid = IocContainer.Get<IFolderMappingValidationSet>().ValidateFolderMappings(this.folderMapping, out errorText);
                if (!isValid)
                {
                    // A failed validation is raised as an exception so it goes through the same
                    // message box and logging path as other failures.
                    throw new Exception(errorText);
                }

                // Any equivalent existing mapping is removed first, so adding it below does not
                // register it twice.
                if (this.configuration.FolderMappingExists(this.folderMapping))
                {
                    this.configuration.RemoveFolderMappings(this.folderMapping);
                }

                if (!System.IO.Directory.Exists(folderMapping.LocalFolderPath))
                {
                    System.IO.Directory.CreateDirectory(folderMapping.LocalFolderPath);
                }

                this.configuration.AddFolderMappings(this.folderMapping);
                // Runs only after the new mapping has been added to the configuration.
                DirectoryManager.Instance.ConsolidateFolders();

                IFavorites favoriteSvc = IocContainer.Get<IFavorites>();
                // The favorite is named after the final segment of MainFolderPath, which is not
                // the LocalFolderPath set above.
                System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(this.folderMapping.MainFolderPath); 
                favoriteSvc.AddToWindowsExplorerFavorites(info.Name, info.FullName, this.folderMapping.Account);

                return true;
            }
            catch (Exception exc)
            {
                // Every failure is reported to the user, logged with its stack trace, and turned
                // into a false result instead of being rethrown.
                MessageBox.Show(exc.Message, IocContainer.Get<IConfiguration>().ApplicationName, MessageBoxButton.OK, MessageBoxImage.Hand);
                Logger.Error(exc.Message);
                Logger.Verbose(exc.StackTrace);
                return false;
            }
        }

        protected override void ActivateInternal(Dictionary<string, NavigationParameter> navigationParameter, NavigationDirection direction)
        {
            // Both keys must be present and hold these types; a missing key or wrong type throws
            // here.
            this.folderMapping = (FolderMapping)navigationParameter["DefaultFolderMapping"].Value;
            this.additionalFolderMappings = (List<FolderMapping>)navigationParameter["AdditionalFolderMappings"].Value;

            // Returning to this page from a later one resets it and attaches the default-options
            // action again.
            if (direction == NavigationDirection.Backward)
            {
                this.OnResetPage(new PageViewModelEventArgs
                {
                    Actions = new Func<bool>[] { this.setDefaultOptionsAction }
                });
            }
        }

        /// <summary>
        /// Nothing is stored on deactivation; the mappings travel only through the navigation
        /// events raised above.
        /// </summary>
        protected override void DeActivateInternal(Dictionary<string, NavigationParameter> navigationParameter)
        {
        }
    }
}
