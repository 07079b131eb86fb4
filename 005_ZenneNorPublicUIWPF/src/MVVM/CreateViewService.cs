/*
 * Creates WPF views for view model types and tracks the windows it has shown. Mapping must be
 * assigned first; it turns a view model type into a view type. CreateElement instantiates the view
 * and its view model and disposes the view models when the view unloads. Show runs on the UI
 * dispatcher, reuses or creates a window, and ties the view model's RequestClosing to closing it.
 * Close, CloseAllWindows and FindWindow work only on windows still in shownWindows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ZenneNor.PublicUI.WPF.MVVM
{
    public static class CreateViewService
    {
        public static IViewViewModelMapping Mapping { get; set; }
        /// <summary>
        /// Holds windows created by Show that have not yet closed. Singleton lookups and FindWindow
        /// match on the exact DataContext type, and Close matches on the DataContext instance.
        /// </summary>
        private static readonly List<Window> shownWindows = new List<Window>();

        public static Window Show(Type viewModelType, bool singleton = false, bool modal = false, bool invisible = false, Action<Window> beforeShowCallback = null)
        {
            var dispatcher = Application.Current != null ? Application.Current.Dispatcher : System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // Called off the UI thread, the same call is re-run synchronously on the dispatcher
            // and its window is returned, since windows can only be created there.
            if (!dispatcher.CheckAccess())
            {
                return (Window)dispatcher.Invoke((Func<Type, bool, bool, bool, Action<Window>, Window>)Show, viewModelType, singleton, modal, invisible, beforeShowCallback);
            }

            if (Mapping == null) throw new NullReferenceException("IViewViewModelMapping not set");

            Window dialog;
            // Singleton reuse matches the exact view model type, so a subclass's window is not
            // found. A found window is shown again instead of being created.
            if (singleton && shownWindows.Find(x => x.DataContext.GetType() == viewModelType) != null)
            {
                dialog = shownWindows.Find(x => x.DataContext.GetType() == viewModelType);
            }
            else
            {
                dialog = (Window)CreateElement(viewModelType);
                shownWindows.Add(dialog);
                dialog.Closed += DialogClosed;
            }

            var vmodel = dialog.DataContext as ViewModel;
            if (vmodel != null)
            {
                // EventHandler for vm.RequestClosing
                EventHandler handler = null;
                // The handler removes itself after closing the window, so one RequestClosing
                // closes the window once and the view model then drops the delegate.
                vmodel.RequestClosing += handler = (e, p) =>
                {
                    dialog.Close();
                    vmodel.RequestClosing -= handler;
                };
            }

            beforeShowCallback?.Invoke(dialog);

            if (modal)
            {
                // A modal singleton is shown with Show, not ShowDialog, so the call returns at
                // once for it.
                if (singleton)
                {
                    dialog.Show();
                    dialog.Activate();
                    dialog.WindowState = WindowState.Normal;
                    // Setting Topmost on and then off brings the window in front of others without
                    // leaving it pinned on top.
                    dialog.Topmost = true;
                    dialog.Topmost = false;
                    dialog.Focus();
                }
                else
                {
                    dialog.ShowDialog();
                }
            }
            else
            {
                // An invisible window is created and tracked but never shown here.
                if (invisible) dialog.Visibility = Visibility.Hidden;
                else
                {
                    dialog.Show();
                    dialog.Activate();
                    dialog.WindowState = WindowState.Normal;
                    dialog.Topmost = true;
                    dialog.Topmost = false;
                    dialog.Focus();
                }
            }
            return dialog;
        }

        private static void DialogClosed(object sender, EventArgs e)
        {
            var sendingDialog = (Window)sender;
            if (shownWindows.Contains(sendingDialog))
            {
                shownWindows.Remove(sendingDialog);
                sendingDialog.Closed -= DialogClosed;
            }
        }

        public static FrameworkElement CreateElement(Type viewModelType)
        {
            var viewType = Mapping.GetViewTypeFromViewModel(viewModelType);
            var element = (FrameworkElement)Activator.CreateInstance(viewType);
            // The view model is made with its parameterless constructor only when the view has not
            // set its own DataContext.
            if (element.DataContext == null) element.DataContext = Activator.CreateInstance(viewModelType);
            element.Unloaded += ElementUnloaded;
            return element;
        }

        private static void ElementUnloaded(object sender, RoutedEventArgs e)
        {
            var frameworkElement = (FrameworkElement)sender;
            DisposeViewModel(frameworkElement);
            frameworkElement.Unloaded -= ElementUnloaded;
        }

        /// <summary>
        /// Walks the visual tree depth-first and disposes each child's IDisposable DataContext
        /// before the element's own. An inherited DataContext is reached once per element, so the
        /// same object can get Dispose many times; ViewModel.Dispose ignores repeats.
        /// </summary>
        private static void DisposeViewModel(FrameworkElement frameworkElement)
        {
            if (frameworkElement != null)
            {
                int childCount = VisualTreeHelper.GetChildrenCount(frameworkElement);

                for (int i = 0; i < childCount; i++)
                {
                    System.Windows.DependencyObject child = VisualTreeHelper.GetChild(frameworkElement, i);
                    DisposeViewModel(child as FrameworkElement);
                }
                if (frameworkElement.DataContext is IDisposable)
                    ((IDisposable)frameworkElement.DataContext).Dispose();
            }
        }

        public static FrameworkElement CreateElement<T>() where T : ViewModel
        {
            return CreateElement(typeof(T));
        }

        public static Window ShowDialog<T>(bool singleton = false, Action<Window> beforeShowCallback = null) where T : ViewModel
        {
            return Show(typeof(T), singleton, true, false, beforeShowCallback);
        }

        public static Window Show<T>(bool singleton = false, Action<Window> beforeShowCallback = null) where T : ViewModel
        {
            return Show(typeof(T), singleton, false, false, beforeShowCallback);
        }

        public static Window LoadInvisible<T>(bool singleton = false, Action<Window> beforeShowCallback = null) where T : ViewModel
        {
            return Show(typeof(T), singleton, false, true, beforeShowCallback);
        }

        public static void Close(ViewModel model)
        {
            // Matches by reference to the view model instance, not by type.
            var dialog = shownWindows.Find(x => x.DataContext == model);
            if (dialog != null)
            {
                dialog.Close();
                shownWindows.Remove(dialog);
            }
        }

        public static void CloseAllWindows()
        {
            // The list is copied first because each Close raises Closed, which removes the window
            // from shownWindows while the loop would still be walking it.
            var arr = shownWindows.ToArray();
            foreach (var window in arr)
            {
                window.Close();
            }
        }

        public static Window FindWindow(Type viewModelType)
        {
            foreach (var window in shownWindows)
            {
                if (window.DataContext.GetType() == viewModelType)
                    return window;
            }

            return null;
        }

        public static Window FindWindow<T>() where T : ViewModel
        {
            return FindWindow(typeof(T));
        }
    }
}
