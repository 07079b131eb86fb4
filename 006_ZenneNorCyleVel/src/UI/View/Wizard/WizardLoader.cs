/*
 * Runs the first-run setup wizard. Four pages are built up front, and the navigation events of
 * their view models move between them inside a single Wizard window. Moving forward pushes the
 * page being left onto history and collects the actions it passes; moving back pops history and
 * drops the actions carried by that event. Finishing runs all collected actions in the order they
 * were added, then closes the wizard and shows the tray overview. ShowWizardIfNecessary is the
 * entry point and opens the wizard only when configuration or the local root folder is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.UI.MVVM;
using ZenneNor.CyleVel.UI.ViewModel;
using ZenneNor.CyleVel.UI.ViewModel.Wizard;


namespace ZenneNor.CyleVel.UI.View.Wizard
{
    public class WizardLoader
    {
        private Wizard wizard;
        /// <summary>
        /// Kept free of duplicates and run only when the wizard finishes.
        /// </summary>
        private readonly List<Action> actions = new List<Action>();
        /// <summary>
        /// A stack of pages that were left, so PreviousPage returns to where the user came from,
        /// even after a jump to the last page.
        /// </summary>
        private readonly List<Page> history = new List<Page>();
        private readonly List<Page> pages = new List<Page>();

        public WizardLoader()
        {
            // The order here defines forward navigation, because NextPage always moves to the next
            // index.
            pages.Add(CreatePage<SetCredentialsPageViewModel>());
            pages.Add(CreatePage<ConfigurationOptionsPageViewModel>());
            pages.Add(CreatePage<LinkFoldersPageViewModel>());
            pages.Add(CreatePage<FinishedPageViewModel>());
        }

        private Page CreatePage<T>() where T : PageViewModel
        {
            var page = (Page)CreateViewService.CreateElement<T>();
            ((PageViewModel)page.DataContext).NextPage += WizardNextPage;
            ((PageViewModel)page.DataContext).PreviousPage += WizardPreviousPage;
            ((PageViewModel)page.DataContext).Finished += WizardFinished;
            ((PageViewModel)page.DataContext).GotoLastPage += WizardGotoLastPage;
            return page;
        }

        /// <summary>
        /// Unsubscribes the page events before closing the wizard; the tray window is then looked
        /// up among the registered windows, and its overview command runs with its tray icon.
        /// </summary>
        private void Close()
        {
            foreach (var page in pages)
            {
                ((PageViewModel)page.DataContext).NextPage -= WizardNextPage;
                ((PageViewModel)page.DataContext).PreviousPage -= WizardPreviousPage;
                ((PageViewModel)page.DataContext).Finished -= WizardFinished;
                ((PageViewModel)page.DataContext).GotoLastPage -= WizardGotoLastPage;
            }
            wizard.Close();

            // show the TrayWindow here to take care of it
            var trayWindow = (TrayWindow)CreateViewService.FindWindow<TrayWindowViewModel>();
            var viewModel = (TrayWindowViewModel)trayWindow.DataContext;
            viewModel.ShowTrayIconOverviewCommand.Execute(trayWindow.TaskbarIcon);
        }

        /// <summary>
        /// If any action throws, the error is shown and the wizard stays open. Actions that already
        /// ran are not undone, and finishing again runs the whole list again.
        /// </summary>
        private void WizardFinished(object sender, PageViewModelEventArgs e)
        {
            try
            {
                AddActions(e.Actions);
                ExecuteActions(actions);
                Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
                MessageBox.Show(ex.Message, null, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Skips any pages in between; pushing the current page onto history lets PreviousPage on
        /// the last page come back here.
        /// </summary>
        private void WizardGotoLastPage(object sender, PageViewModelEventArgs e)
        {
            var thisPage = pages.Find(p => p.DataContext == sender);
            var lastPage = pages[pages.Count - 1];

            ((PageViewModel)thisPage.DataContext).DeActivate(e.NavigationState);
            ((PageViewModel)lastPage.DataContext).Activate(e.NavigationState);
            wizard.NavigationService.Navigate(lastPage, e.NavigationState);
            AddActions(e.Actions);
            history.Add(thisPage);
        }

        private void ExecuteActions(List<Action> list)
        {
            foreach (var action in list)
            {
                action();
            }
        }

        /// <summary>
        /// Nothing happens on the first page. Otherwise the target is the top of history, which
        /// after a GotoLastPage is not necessarily the page one index back.
        /// </summary>
        private void WizardPreviousPage(object sender, PageViewModelEventArgs e)
        {
            var thisPage = pages.Find(p => p.DataContext == sender);
            var thisPageIndex = pages.IndexOf(thisPage);

            //check if wizard is at the first page
            if (thisPageIndex > 0)
            {
                // Drops from the collected list whatever actions this event carries.
                RemoveActions(e.Actions);
                var previousPage = history[history.Count - 1];
                history.RemoveAt(history.Count - 1);

                ((PageViewModel)thisPage.DataContext).DeActivate(e.NavigationState);
                ((PageViewModel)previousPage.DataContext).Activate(e.NavigationState);
                wizard.NavigationService.Navigate(previousPage, e.NavigationState);
            }
        }

        private void WizardNextPage(object sender, PageViewModelEventArgs e)
        {
            var thisPage = pages.Find(p => p.DataContext == sender);
            var thisPageIndex = pages.IndexOf(thisPage);

            //check if wizard is at the last page
            if (pages.Count - 1 > thisPageIndex)
            {
                var nextPage = pages[thisPageIndex + 1];

                ((PageViewModel)thisPage.DataContext).DeActivate(e.NavigationState);
                ((PageViewModel)nextPage.DataContext).Activate(e.NavigationState);
                wizard.NavigationService.Navigate(nextPage, e.NavigationState);
                //save the dismissed page in the history
                history.Add(thisPage);
                AddActions(e.Actions);
            }
        }

        private void AddActions(Action[] actions)
        {
            if (actions != null)
            {
                foreach (var action in actions)
                {
                    // Delegate equality compares target and method, so a page that passes the same
                    // delegate again on a second visit does not queue it twice.
                    if (!this.actions.Contains(action))
                    {
                        this.actions.Add(action);
                    }
                }
            }
        }

        private void RemoveActions(Action[] actions)
        {
            if (actions != null)
            {
                this.actions.RemoveAll(x => new List<Action>(actions).Contains(x));
            }
        }

        /// <summary>
        /// Returns true when the wizard was opened, either because basic configuration is missing
        /// or because DirectoryManager's default path no longer exists; returns false when both
        /// checks pass.
        /// </summary>
        public bool ShowWizardIfNecessary()
        {
            Logger.Info("Checking for configuration...");
            if (!ConfigurationCheck.BasicsConfigured())
            {
                Logger.Info("No Configuration found. Starting the wizard...");
                ShowWizard();
                return true;
            }

            Logger.Info("Configuration found.");
            if (!Directory.Exists(DirectoryManager.Instance.DefaultPath))
            {
                Logger.Error("The local root folder {0} does not exist anymore. Starting the wizard...", DirectoryManager.Instance.DefaultPath);
                ShowWizard();
                return true;
            }
            return false;
        }

        private void ShowWizard()
        {
            // Singleton and non-modal, so the call returns at once and a second call reuses the
            // open wizard window; navigation always starts at the first page.
            wizard = (Wizard)CreateViewService.Show<WizardViewModel>(true);
            wizard.NavigationService.Navigate(pages[0]);
        }
    }
}
