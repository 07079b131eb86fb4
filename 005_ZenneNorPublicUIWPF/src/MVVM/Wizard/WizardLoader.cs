/*
 * Runs a multi-page wizard in a NavigationWindow. The strategy supplies the window's view model
 * type and the ordered page view model types. Every page and its view model are created up front,
 * and the loader subscribes to their navigation events. Each move deactivates the current page,
 * activates the target, navigates, and records the page left in history, while actions sent with
 * forward moves accumulate. Finishing runs those actions in order and closes only if all return
 * true. Any close unhooks the pages and raises Finished and Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ZenneNor.PublicUI.WPF.MVVM.Wizard
{
    public class WizardLoader
    {
        private readonly IWizardLoaderStrategy wizardLoaderStrategy;
        private NavigationWindow wizard;
        public event WizardLoaderEventHandler Finished;
        public event WizardLoaderEventHandler Closed;
        /// <summary>
        /// Holds the actions collected from pages, without duplicates by delegate equality, in the
        /// order first added.
        /// </summary>
        private readonly List<Func<bool>> actions = new List<Func<bool>>();
        /// <summary>
        /// Holds the pages left by forward moves and jumps, most recent last. Going back pops from
        /// here, so a jump is undone to the page it started from.
        /// </summary>
        private readonly List<Page> history = new List<Page>();
        private readonly List<Page> pages = new List<Page>();

        public WizardLoader(IWizardLoaderStrategy wizardLoaderStrategy)
        {
            this.wizardLoaderStrategy = wizardLoaderStrategy;

            foreach (var type in wizardLoaderStrategy.PagesViewModelTypes)
            {
                pages.Add(CreatePage(type));
            }
        }

        private void Close()
        {
            foreach (var page in pages)
            {
                ((PageViewModel)page.DataContext).NextPage -= WizardNextPage;
                ((PageViewModel)page.DataContext).PreviousPage -= WizardPreviousPage;
                ((PageViewModel)page.DataContext).Finished -= WizardFinished;
                ((PageViewModel)page.DataContext).GotoPage -= WizardGotoPage;
                ((PageViewModel)page.DataContext).GotoLastPage -= WizardGotoLastPage;
                ((PageViewModel)page.DataContext).ResetPage -= WizardResetPage;
            }

            // Unhooked before closing so the window's Closed event does not call Close again.
            wizard.Closed -= WizardClosed;
            wizard.Close();
            wizardLoaderStrategy.Closed();

            // Both events are raised however the close began, whether from a successful finish or
            // from the window being closed directly.
            OnFinished();
            OnClosed();
        }

        private Page CreatePage(Type t)
        {
            var page = (Page)CreateViewService.CreateElement(t);
            ((PageViewModel)page.DataContext).NextPage += WizardNextPage;
            ((PageViewModel)page.DataContext).PreviousPage += WizardPreviousPage;
            ((PageViewModel)page.DataContext).Finished += WizardFinished;
            ((PageViewModel)page.DataContext).GotoPage += WizardGotoPage;
            ((PageViewModel)page.DataContext).GotoLastPage += WizardGotoLastPage;
            ((PageViewModel)page.DataContext).ResetPage += WizardResetPage;
            return page;
        }

        /// <summary>
        /// Adds the finishing page's actions, then runs all collected ones. If any returns false,
        /// the wizard stays open. An exception is shown in an error message box instead of
        /// propagating.
        /// </summary>
        private void WizardFinished(object sender, PageViewModelEventArgs e)
        {
            try
            {
                AddActions(e.Actions);
                if (ExecuteActions(actions)) Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, null, System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            }
        }

        private void WizardGotoPage(object sender, PageViewModelEventArgs e, Type targetType)
        {
            WizardGotoPage(sender, e, targetType, NavigationDirection.Forward);
        }

        private void WizardGotoPage(object sender, PageViewModelEventArgs e, Type targetType,
            NavigationDirection direction)
        {
            var oldPage = pages.Find(p => p.DataContext == sender);
            // Matches the exact view model type. An unknown type throws before any page is
            // deactivated.
            var nextPage = pages.Find(p => p.DataContext.GetType() == targetType);

            if (nextPage == null)
                throw new System.Management.Instrumentation.InstanceNotFoundException(
                    $"Cannot find page of type {targetType}");

            ((PageViewModel)oldPage.DataContext).DeActivate(e.NavigationParameter);
            ((PageViewModel)nextPage.DataContext).Activate(e.NavigationParameter, direction);
            wizard.NavigationService.Navigate(nextPage, e.NavigationParameter);

            AddActions(e.Actions);
            history.Add(oldPage);
        }

        private void WizardGotoLastPage(object sender, PageViewModelEventArgs e)
        {
            var oldPage = pages.Find(p => p.DataContext == sender);
            var nextPage = pages.Last();
            ((PageViewModel)oldPage.DataContext).DeActivate(e.NavigationParameter);
            ((PageViewModel)nextPage.DataContext).Activate(e.NavigationParameter, NavigationDirection.Forward);
            wizard.NavigationService.Navigate(nextPage, e.NavigationParameter);

            AddActions(e.Actions);
            history.Add(oldPage);
        }

        private void WizardResetPage(object sender, PageViewModelEventArgs e)
        {
            // Drops this page's actions so they will not run on finish.
            RemoveActions(e.Actions);
        }

        private bool ExecuteActions(IEnumerable<Func<bool>> actionsToExecute)
        {
            foreach (var action in actionsToExecute)
            {
                // Stops at the first false. For example, with three actions where the second
                // fails, the third never runs.
                if (!action()) return false;
            }

            return true;
        }

        private void WizardPreviousPage(object sender, PageViewModelEventArgs e)
        {
            var oldPage = pages.Find(p => p.DataContext == sender);
            var idx = pages.IndexOf(oldPage);

            // On the first page (index 0) this does nothing. Otherwise the page's actions are
            // withdrawn and the last history entry is entered, which need not be the page before
            // it in order.
            if (idx > 0)
            {
                RemoveActions(e.Actions);
                var nextPage = history.Last();
                history.RemoveAt(history.Count - 1);

                ((PageViewModel)oldPage.DataContext).DeActivate(e.NavigationParameter);
                ((PageViewModel)nextPage.DataContext).Activate(e.NavigationParameter, NavigationDirection.Backward);
                wizard.NavigationService.Navigate(nextPage, e.NavigationParameter);
            }
        }

        private void WizardNextPage(object sender, PageViewModelEventArgs e)
        {
            var oldPage = pages.Find(p => p.DataContext == sender);
            var idx = pages.IndexOf(oldPage);

            // On the last page this does nothing and no actions are added.
            if (pages.Count > idx + 1)
            {
                var nextPage = pages[idx + 1];

                ((PageViewModel)oldPage.DataContext).DeActivate(e.NavigationParameter);
                ((PageViewModel)nextPage.DataContext).Activate(e.NavigationParameter, NavigationDirection.Forward);
                wizard.NavigationService.Navigate(nextPage, e.NavigationParameter);

                history.Add(oldPage);

                AddActions(e.Actions);
            }
        }

        private void AddActions(IEnumerable<Func<bool>> actionsToAdd)
        {
            if (actionsToAdd != null)
            {
                foreach (var action in actionsToAdd)
                {
                    if (!actions.Contains(action)) actions.Add(action);
                }
            }
        }

        private void RemoveActions(IEnumerable<Func<bool>> actionsToRemove)
        {
            if (actionsToRemove != null)
            {
                // Uses delegate equality, so a page must pass delegates equal to the ones it added
                // for them to be removed.
                actions.RemoveAll(x => new List<Func<bool>>(actionsToRemove).Contains(x));
            }
        }

        protected virtual void OnFinished()
        {
            Finished?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnClosed()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public bool ShowWizardIfNecessary()
        {
            if (wizardLoaderStrategy.IsShowingNecessary())
            {
                ShowWizard();
                return true;
            }
            else return false;
        }

        public void ShowWizard()
        {
            // Shown as a non-modal singleton, so an open window for that view model type is
            // reused.
            wizard = (NavigationWindow)CreateViewService.Show(wizardLoaderStrategy.NavigatinoWindowViewModelType, true,
                false);
            ((PageViewModel)pages[0].DataContext).Activate(new Dictionary<string, NavigationParameter>(),
                NavigationDirection.Forward);
            wizard.NavigationService.Navigate(pages[0]);
            wizard.Closed += WizardClosed;
        }

        private void WizardClosed(object sender, EventArgs e)
        {
            Close();
        }

        public delegate void WizardLoaderEventHandler(WizardLoader sender, EventArgs args);
    }
}
