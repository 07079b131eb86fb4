/*
 * Creates WPF windows and pages from view model types, keeps track of which ones are open, and
 * shows tray balloon notices. Every view is built by CreateElement, which asks Mapping for the
 * view type, instantiates it and supplies a view model when the view has none. Show then registers
 * windows in shownWindows and wires the view model's RequestClosing to close them. Mapping must be
 * assigned before any view is created, and TaskbarIcon before a balloon is shown. Windows leave
 * shownWindows through the Closed handler, while pages stay cached in pages for reuse by later
 * navigations, and unloading a view disposes its view model and those of its visual children.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

using ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification;


namespace ZenneNor.CyleVel.UI.MVVM
{
    internal static class CreateViewService
    {
        /// <summary>
        /// Windows opened through Show that have not yet raised Closed; singleton lookups,
        /// FindWindow, Close and CloseAllWindows all search this list.
        /// </summary>
        private static readonly List<Window> shownWindows = new List<Window>();
        /// <summary>
        /// Pages built by NavigateToPage, at most one per view model type; entries are never
        /// removed, so navigating to the same type again yields the same page instance.
        /// </summary>
        private static readonly List<Page> pages = new List<Page>();
        private static TaskbarIcon taskbarIcon;

        /// <summary>
        /// Swapping the icon moves the balloon click subscription from the old icon to the new one,
        /// so clicks on a replaced icon no longer reach TrayBalloonTipClicked.
        /// </summary>
        public static TaskbarIcon TaskbarIcon
        {
            get { return taskbarIcon; }
            set
            {
                if (taskbarIcon != null)
                {
                    taskbarIcon.TrayBalloonTipClicked -= TrayBalloonTipClicked;
                }

                taskbarIcon = value;

                if (taskbarIcon != null)
                {
                    taskbarIcon.TrayBalloonTipClicked += TrayBalloonTipClicked;
                }
            }
        }

        public static IViewViewModelMapping Mapping { get; set; }

        /// <summary>
        /// The modal flag shows a blocking dialog unless singleton is set, and invisible creates
        /// the window with Visibility Hidden instead of showing it. With singleton, the already
        /// registered window whose DataContext type is exactly viewModelType is returned instead of
        /// building another.
        /// </summary>
        private static Window Show(Type viewModelType, bool singleton = false, bool modal = false, bool invisible = false)
        {
            // Allow access from all threads by using the Application or Main dispatcher
            var dispatcher = Application.Current != null ? Application.Current.Dispatcher : System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // Off the UI thread the method re-enters itself through Dispatcher.Invoke. This blocks
            // the caller until the window is shown, or, for a non-singleton modal call, until the
            // dialog closes.
            if (!dispatcher.CheckAccess())
            {
                // Execute this method on the UI thread
                return (Window)dispatcher.Invoke(new Func<Type, bool, bool, bool, Window>(Show), viewModelType, singleton, modal, invisible);
            }

            if (Mapping == null)
            {
                throw new NullReferenceException("IViewViewModelMapping not set");
            }

            Window dialog;
            if (singleton && shownWindows.Find(x => x.DataContext.GetType() == viewModelType) != null)
            {
                // Window exist, do not create a second one!
                dialog = shownWindows.Find(x => x.DataContext.GetType() == viewModelType);
            }
            else
            {
                // Create new View with viewModel class
                dialog = (Window)CreateElement(viewModelType);
                shownWindows.Add(dialog);
                // Makes sure the window drops out of shownWindows once it closes, whichever way it
                // was closed.
                dialog.Closed += DialogClosed;
            }

            // connect the ViewModels request closing
            var viewModel = dialog.DataContext as ViewModel;
            if (viewModel != null)
            {
                // The handler is declared before it is assigned so the delegate can refer to
                // itself and unsubscribe after one use; each call adds one, including when a
                // singleton window is returned again.
                EventHandler handler = null;
                handler = delegate
                {
                    dialog.Close();
                    viewModel.RequestClosing -= handler;
                };
                viewModel.RequestClosing += handler;
            }

            if (modal)
            {
                // Only the if the window created can be shown as singleton is it show non modal
                // This is done so no second, modal window is created, but a non-modal is shown when two 
                // Windows with singleton to true classes are used. When this happens the AccessViolationException is thrown.
                if (singleton)
                {
                    dialog.Show();
                    dialog.Focus();
                }
                else
                {
                    dialog.ShowDialog();
                }
            }
            else
            {
                if (invisible)
                {
                    // The window object exists and is registered but is not shown here; Focus
                    // still runs below.
                    dialog.Visibility = Visibility.Hidden;
                }
                else
                {
                    dialog.Show();
                }
                dialog.Focus();
            }

            return dialog;
        }

        /// <summary>
        /// Removes the closed window from shownWindows so that later singleton lookups build a
        /// fresh window; the Contains check makes it a no-op when Close has already removed it.
        /// </summary>
        private static void DialogClosed(object sender, EventArgs e)
        {
            var dialog = (Window)sender;
            if (shownWindows.Contains(dialog))
            {
                shownWindows.Remove(dialog);
                dialog.Closed -= DialogClosed;
            }
        }

        /// <summary>
        /// Windows and pages both come through here: the view type comes from Mapping, and both the
        /// view and the view model are built with their parameterless constructors. A DataContext
        /// the view sets itself is kept, so the view model type is only instantiated when none
        /// exists.
        /// </summary>
        private static FrameworkElement CreateElement(Type viewModelType)
        {
            var viewType = Mapping.GetViewTypeFromViewModel(viewModelType); // Get View from ViewModel 
            var viewElem = (FrameworkElement)Activator.CreateInstance(viewType);

            // Create ViewModel class if there is no DataContext
            if (viewElem.DataContext == null)
            {
                viewElem.DataContext = Activator.CreateInstance(viewModelType);
            }

            //Add an event handler to take care of disposing the view model when the view is unloaded
            viewElem.Unloaded += ElementUnloaded;

            return viewElem;
        }

        /// <summary>
        /// Detaches itself after the first Unloaded, so a view disposes its view models at most
        /// once through this path, even if a cached page is unloaded again later.
        /// </summary>
        private static void ElementUnloaded(object sender, RoutedEventArgs e)
        {
            var frameworkElement = (FrameworkElement)sender;
            DisposeViewModel(frameworkElement);
            frameworkElement.Unloaded -= ElementUnloaded;
        }

        /// <summary>
        /// Dispose the ViewModel if it is disposable and recursively all the ViewModels of the children
        /// </summary>
        /// <param name="frameworkElement">The FrameworkElement with the ViewModel we want to Dispose</param>
        private static void DisposeViewModel(FrameworkElement frameworkElement)
        {
            // Children are visited depth first, before the element itself. Children that inherit
            // the DataContext share the parent's view model, so the same object can reach Dispose
            // more than once. A child that is not a FrameworkElement comes back as null, which
            // ends the recursion for that branch.
            if (frameworkElement != null)
            {
                // Go thought all children
                int children = VisualTreeHelper.GetChildrenCount(frameworkElement);
                for (int i = 0; i < children; i++)
                {
                    var child = VisualTreeHelper.GetChild(frameworkElement, i) as FrameworkElement;
                    DisposeViewModel(child);
                }

                // Try to dispose the ViewModel
                var disposable = frameworkElement.DataContext as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Create a WPF Window, using the mapping between ViewModel and View
        /// </summary>
        /// <typeparam name="T">The type of the ViewModel</typeparam>
        /// <returns>An instance of the FrameworkElement (a user control that has been loaded. Use the DataContext to get the View Model.)</returns>
        public static FrameworkElement CreateElement<T>() where T : ViewModel
        {
            return CreateElement(typeof(T));
        }

        /// <summary>
        /// Show a WPF Window using the ViewModel with can be mapped to a View
        /// </summary>
        /// <typeparam name="T">The type of the ViewModel</typeparam>
        /// <param name="singleton"></param>
        /// <returns>An instance of the Window</returns>
        public static Window ShowDialog<T>(bool singleton = false) where T : ViewModel
        {
            return Show(typeof(T), singleton, true);
        }

        public static Window Show<T>(bool singleton = false) where T : ViewModel
        {
            return Show(typeof(T), singleton);
        }

        public static Window LoadInvisible<T>(bool singleton = false) where T : ViewModel
        {
            return Show(typeof(T), singleton, false, true);
        }

        /// <summary>
        /// Only one balloon callback exists at a time: each call replaces the stored action (a null
        /// callback clears it) and closes any open balloon before showing the new one. Throws when
        /// no TaskbarIcon is set.
        /// </summary>
        public static void ShowSystemBalloon(string title, string message, BalloonIcon symbol, Action clickCallback = null)
        {
            if (TaskbarIcon == null)
            {
                Logger.Error("TaskbarIcon is not set for showing a SystemBalloon");
                throw new NullReferenceException("TaskbarIcon");
            }
            balloonClickedAction = clickCallback;
            TaskbarIcon.CloseBalloon();
            TaskbarIcon.ShowBalloonTip(title, message, symbol);
        }

        private static Action balloonClickedAction;
        private static void TrayBalloonTipClicked(object sender, RoutedEventArgs e)
        {
            // The stored action is not cleared after it runs, so it runs on every click until the
            // next ShowSystemBalloon replaces it.
            if (balloonClickedAction != null)
            {
                balloonClickedAction();
            }
        }

        /// <summary>
        /// Close a dialog where the DataContext is the parameter.
        /// </summary>
        /// <param name="model">The DataContext of the dialog that should be closed.</param>
        public static void Close(ViewModel model)
        {
            // Matches DataContext by reference, so only the window owning this exact view model
            // instance is closed; a model with no window is ignored.
            var window = shownWindows.Find(x => x.DataContext == model);
            if (window != null)
            {
                window.Close();
                shownWindows.Remove(window);
            }
        }

        /// <summary>
        /// Close all registered windows
        /// </summary>
        public static void CloseAllWindows()
        {
            // Iterates over a copy because each Close raises Closed, whose handler removes the
            // window from shownWindows; removing from the list being enumerated would throw.
            foreach (var window in shownWindows.ToArray())
            {
                window.Close();
            }
        }

        /// <summary>
        /// Requires an exact type match, so a window whose view model derives from viewModelType is
        /// not found. Returns the first match in opening order, or null.
        /// </summary>
        public static Window FindWindow(Type viewModelType)
        {
            foreach (var window in shownWindows)
            {
                if (window.DataContext.GetType() == viewModelType)
                {
                    return window;
                }
            }
            return null;
        }

        public static Window FindWindow<T>() where T : ViewModel
        {
            return FindWindow(typeof(T));
        }

        public static Page NavigateToPage<T>(NavigationService navigationService) where T : PageViewModel
        {
            return NavigateToPage(typeof(T), navigationService);
        }

        /// <summary>
        /// Navigates the given service to the cached page for the type, creating and caching it on
        /// first use, so the page keeps its view model and state between navigations.
        /// </summary>
        public static Page NavigateToPage(Type viewModelType, NavigationService navigationService)
        {
            //check if the page already exists
            var page = pages.Find(p => p.DataContext.GetType() == viewModelType);
            //check if this page is already existent
            if (page == null)
            {
                //create view
                page = (Page)CreateElement(viewModelType);
                pages.Add(page);
            }
            navigationService.Navigate(page);
            return page;
        }
    }
}
