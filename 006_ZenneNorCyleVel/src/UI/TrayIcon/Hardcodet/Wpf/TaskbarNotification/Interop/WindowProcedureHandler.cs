using System;

namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// The delegate that acts as the WndProc for the NotifyIcon's message-only window.
    /// </summary>
    /// <param name="hwnd">The handle to the window.</param>
    /// <param name="uMsg">The message.</param>
    /// <param name="wparam">Additional message-depending information.</param>
    /// <param name="lparam">Additional message-depending information.</param>
    public delegate IntPtr WindowProcedureHandler(IntPtr hwnd, uint uMsg, IntPtr wparam, IntPtr lparam);
}
