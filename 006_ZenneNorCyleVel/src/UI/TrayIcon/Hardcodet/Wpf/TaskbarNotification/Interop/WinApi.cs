/*
 * The few user32 functions the tray icon and the tray area refresh call.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// user32 functions for the tray icon.
    /// </summary>
    internal static class WinApi
    {
        /// <summary>
        /// Win32 mouse-move message id, in the uint form that the msg parameter of SendMessage
        /// takes.
        /// </summary>
        internal const uint WM_MOUSEMOVE = 0x0200;

        /// <summary>
        /// Client area of a window.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct Rect
        {
            /// <summary>
            /// Sequential layout keeps the four ints in Win32 RECT order, so GetClientRect can fill
            /// the struct directly.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// CharSet.Unicode binds the wide-character function; it returns IntPtr.Zero when no window
        /// matches.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetClientRect(IntPtr hWnd, out Rect rect);

        /// <summary>
        /// Returns only after the target window has handled the message.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Frees an icon handle, such as one from Bitmap.GetHicon; each handle must be freed
        /// exactly once.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DestroyIcon(IntPtr hIcon);
    }
}
