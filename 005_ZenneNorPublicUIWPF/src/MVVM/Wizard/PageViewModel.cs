/*
 * Base class for wizard page view models. A page does not navigate itself; it raises one of its
 * events with a PageViewModelEventArgs. WizardLoader subscribes to all of these events, moves the
 * wizard, and calls DeActivate on the page left and Activate on the page entered. Both methods
 * store the given dictionary and then call the subclass hook.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.PublicUI.WPF.MVVM.Wizard
{
    public abstract class PageViewModel : ViewModel
    {
        /// <summary>
        /// Holds the dictionary from the latest Activate or DeActivate. WizardLoader hands the same
        /// event dictionary to both pages, so this is how one page passes values to the next. It is
        /// null when the raising page sent none.
        /// </summary>
        public Dictionary<string, NavigationParameter> NavigationParameter { get; set; }

        public event PageViewModelEventHandler NextPage;
        public event PageViewModelEventHandler PreviousPage;
        public event PageViewModelEventHandler Finished;
        public event PageViewModelJumpEventHandler GotoPage;
        public event PageViewModelEventHandler GotoLastPage;
        public event PageViewModelEventHandler ResetPage;

        public void Activate(Dictionary<string, NavigationParameter> navigationParameter, NavigationDirection direction)
        {
            NavigationParameter = navigationParameter;
            ActivateInternal(navigationParameter, direction);
        }

        public void DeActivate(Dictionary<string, NavigationParameter> navigationParameter)
        {
            NavigationParameter = navigationParameter;
            DeActivateInternal(navigationParameter);
        }

        protected abstract void ActivateInternal(Dictionary<string, NavigationParameter> navigationParameter, NavigationDirection direction);

        protected abstract void DeActivateInternal(Dictionary<string, NavigationParameter> navigationParameter);

        protected virtual void OnNextPage(PageViewModelEventArgs e)
        {
            var handler = NextPage;
            handler?.Invoke(this, e);
        }

        protected virtual void OnPreviousPage(PageViewModelEventArgs e)
        {
            var handler = PreviousPage;
            handler?.Invoke(this, e);
        }

        protected virtual void OnFinished(PageViewModelEventArgs e)
        {
            var handler = Finished;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Asks WizardLoader to jump to the page whose view model has exactly targetType; that type
        /// must be among the wizard's pages.
        /// </summary>
        protected virtual void OnGotoPage(PageViewModelEventArgs e, Type targetType,
            NavigationDirection direction = NavigationDirection.Forward)
        {
            var handler = GotoPage;
            handler?.Invoke(this, e, targetType, direction);
        }

        protected virtual void OnGotoPage<T>(PageViewModelEventArgs e) where T : PageViewModel
        {
            OnGotoPage(e, typeof(T));
        }

        protected virtual void OnGotoPage<T>(PageViewModelEventArgs e, NavigationDirection direction)
        {
            OnGotoPage(e, typeof(T), direction);
        }

        protected virtual void OnGotoLastPage(PageViewModelEventArgs e)
        {
            var handler = GotoLastPage;
            handler?.Invoke(this, e);
        }

        protected virtual void OnResetPage(PageViewModelEventArgs e)
        {
            var handler = ResetPage;
            handler?.Invoke(this, e);
        }
    }
}
