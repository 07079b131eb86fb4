/*
 * Clears icons of programs that ended without removing them from the notification area. Explorer
 * drops such an icon only when the mouse passes over it, so the refresh sends mouse moves across
 * the visible tray toolbar and the overflow toolbar.
 */
using System;
using ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification.Interop;

namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Helpers for the notification area.
    /// </summary>
    public static class TrayIconHelper
    {
        /// <summary>
        /// Removes icons left behind by ended programs from the notification area.
        /// </summary>
        public static void RefreshTrayArea()
        {
            var taskbar = WinApi.FindWindow("Shell_TrayWnd", null);
            var notifyArea = WinApi.FindWindowEx(taskbar, IntPtr.Zero, "TrayNotifyWnd", null);
            var pager = WinApi.FindWindowEx(notifyArea, IntPtr.Zero, "SysPager", null);
            RefreshToolbar(WinApi.FindWindowEx(pager, IntPtr.Zero, "ToolbarWindow32", null));

            var overflow = WinApi.FindWindow("NotifyIconOverflowWindow", null);
            RefreshToolbar(WinApi.FindWindowEx(overflow, IntPtr.Zero, "ToolbarWindow32", null));
        }

        private static void RefreshToolbar(IntPtr toolbar)
        {
            WinApi.Rect rect;
            if (toolbar == IntPtr.Zero || !WinApi.GetClientRect(toolbar, out rect))
            {
                return;
            }
            for (int x = 0; x < rect.Right; x += 5)
            {
                for (int y = 0; y < rect.Bottom; y += 5)
                {
                    WinApi.SendMessage(toolbar, WinApi.WM_MOUSEMOVE, IntPtr.Zero, new IntPtr((y << 16) + x));
                }
            }
        }
    }
}
