/*
 * Keeps one shared tray icon and shows balloon notifications on it, dropping a message that
 * repeats the one just shown. The last message is remembered until a one-shot, one-second timer
 * clears it. When a balloon is clicked, the callback given with the latest shown balloon is the
 * one that runs.
 */
using System;
using System.Windows;
using System.Timers;
using ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification;

namespace ZenneNor.CyleVel.UI
{
    static class TrayIconService
    {
        public static TaskbarIcon TaskbarIcon
        {
            get { return taskbarIcon; }
            // Moves the click subscription from the old icon to the new one, so a replaced icon no
            // longer calls the handler and the handler is never attached twice.
            set
            {
                if (taskbarIcon != null)
                    taskbarIcon.TrayBalloonTipClicked -= TrayBalloonTipClicked;

                taskbarIcon = value;

                if (TaskbarIcon != null)
                    taskbarIcon.TrayBalloonTipClicked += TrayBalloonTipClicked;
            }
        }

        static void TrayBalloonTipClicked(object sender, RoutedEventArgs e)
        {
            if (balloonClickedAction != null)
                balloonClickedAction();
        }

        public static void ShowSystemBalloon(string title, string message, BalloonIcon symbol, Action clickCallback = null)
        {
            if (TaskbarIcon == null)
            {
                Logger.Error("TaskbarIcon is not set for showing a SystemBalloon");
                throw new NullReferenceException("TaskbarIcon");
            }

            // The timer is created lazily on the first balloon. With AutoReset false, each Start
            // raises Elapsed only once.
            if (_consolidationTimer == null)
            {
                    // setup consolidation timer
                _consolidationTimer = new Timer(1000);
                _consolidationTimer.Elapsed += ConsolidationTimerElapsed;
                _consolidationTimer.AutoReset = false;
            }

            lock (_messageLock)
            {
                // leave if this message should be suppressed
                if (_lastMessage == message)
                {
                    // A repeat is dropped only once. For example, "A" is shown; "A" again within the
                    // second is suppressed and clears the memory; a third "A" is shown.
                    _lastMessage = "";
                    return;
                }

                // restart the consolidation timer while someone asks to show a messae
                _consolidationTimer.Start();
                _lastMessage = message;
            }

            // Replaced on every shown balloon, so passing a null callback also removes the
            // previous one. Suppressed repeats leave it unchanged.
            balloonClickedAction = clickCallback;

            // Closing first makes the new balloon replace any balloon still visible.
            TaskbarIcon.CloseBalloon();
            TaskbarIcon.ShowBalloonTip(title, message, symbol);
        }

        private static void ConsolidationTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            lock (_messageLock)
            {
                // a restart while this elapse was pending keeps the newly stored message
                if (!_consolidationTimer.Enabled)
                    _lastMessage = "";
            }

            // we will not restart the timer - the next message has to start them
        }

        private static TaskbarIcon taskbarIcon;
        private static Action balloonClickedAction;
        private static string _lastMessage = "";
        private static readonly object _messageLock = new object();

        public static void DisposetrayIcon()
        {
            Logger.Verbose("Disposing tray icon...");
            if (taskbarIcon != null)
            {
                taskbarIcon.Dispose();
                Logger.Verbose("Tray icon disposed");
                if (_consolidationTimer != null)
                {
                    _consolidationTimer.Stop();
                }
            }
            else
            {
                Logger.Verbose("Tray icon was null...");
            }

            Logger.Verbose("Refreshing tray area...");
            // The tray area is refreshed whether or not an icon existed.
            TrayIconHelper.RefreshTrayArea();
            Logger.Verbose("Tray area refreshed");
        }
        
        private static Timer _consolidationTimer;
    }
}
