using System;
using System.Collections.Generic;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.PublicUI.WPF.MVVM;
using ZenneNor.PublicUI.WPF.MVVM.Wizard;

namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    /// <summary>
    /// Class to handle the actions/checks if the wizard should be shown or not
    /// </summary>
    internal class CyleVelWizardLoaderStrategy : IWizardLoaderStrategy
    {
        #region Fields
        /// <summary>
        /// The page view model types
        /// </summary>
        private readonly List<Type> pageViewModelTypes = new List<Type>
        {
            typeof(WelcomeViewModel), 
            typeof(ServerUrlViewModel), 
            typeof(CompleteLoginDataViewModel), 
            typeof(CredentialCheckViewModel), 
            typeof(FinishedViewModel), 
            typeof(ErrorViewModel), 
        };
        #endregion

        /// <summary>
        /// Gets the list of page view models
        /// </summary>
        public IReadOnlyCollection<Type> PagesViewModelTypes
        {
            get
            {
                return this.pageViewModelTypes.AsReadOnly();
            }
        }
        

        /// <summary>
        /// Check if the configuration is available or not.
        /// </summary>
        /// <returns>
        /// True when configuration is not available at all
        /// </returns>
        public bool IsShowingNecessary()
        {
            Logger.Info("Checking for configuration...");

            if (!ConfigurationCheck.BasicsConfigured())
            {
                Logger.Info("No Configuration found. Starting the wizard...");
                return true;
            }

            Logger.Info("Configuration found.");

            // here the job must now check if there are registered local root folders
            if (!DirectoryManager.Instance.ConsolidateFolders())
            {
                Logger.Error("None of the local root folders does not exist anymore. Starting the wizard...");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Closing of the wizard, and probably start some things with a completely loaded app.
        /// </summary>
        public void Closed()
        {
            var trayWindow = (TrayWindow)CreateViewService.FindWindow<TrayWindowViewModel>();
            var trayViewModel = (TrayWindowViewModel)trayWindow.DataContext;
            trayViewModel.ShowTrayIconOverviewCommand.Execute(trayWindow.TaskbarIcon);
        }

        /// <summary>
        /// Gets the wizard view model.
        /// </summary>
        public Type NavigatinoWindowViewModelType
        {
            get
            {
                return typeof(WizardViewModel);
            }
        }
    }
}
