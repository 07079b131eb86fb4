/*
 * Hosts the tray icon. The window's DataContext is cast to TrayWindowViewModel, and tray mouse and menu
 * events are forwarded to its commands. Empty tooltips are suppressed.
 */
using System;
using System.Windows;
using ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    public partial class TrayWindow
    {
        public TrayWindow()
        {
            InitializeComponent();
            TaskbarIcon.PreviewTrayToolTipOpen += TaskbarIcon_PreviewTrayToolTipOpen;
            // These commands place their menu or popup at the tray icon.
            MenuItemOpenFolder.CommandParameter = TaskbarIcon;
            MenuItemOverview.CommandParameter = TaskbarIcon;
        }


        private void TaskbarIcon_PreviewTrayToolTipOpen(object sender, RoutedEventArgs e)
        {
            try
            {
                var taskBarIcon = sender as TaskbarIcon;
                // Only an empty string suppresses the tooltip; a null ToolTipText lets it open.
                if (taskBarIcon != null && taskBarIcon.ToolTipText == string.Empty)
                {
                    // Don't show a tooltip, when there is no text to display
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failure here does not escape the
                // tooltip event.
                Logger.Error("Error in preview tray tooltip: " + ex.Message);
                Logger.Verbose(ex.StackTrace);
            }
        }

        /// <summary>
        /// Refreshes the recently changed files through the view model's command on right mouse
        /// down.
        /// </summary>
        private void TaskbarIcon_OnTrayRightMouseDown(object sender, RoutedEventArgs e)
        {
            ((TrayWindowViewModel)DataContext).UpdateRecentlyChangedFilesCommand.Execute(null);
        }

        /// <summary>
        /// Runs the view model's command with a null parameter each time the context menu opens.
        /// </summary>
        private void TaskbarIcon_OnTrayContextMenuOpen(object sender, RoutedEventArgs e)
        {
            ((TrayWindowViewModel)DataContext).ContextMenuOpened.Execute(null);
        }
    }
}
