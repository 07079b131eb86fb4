/*
 * Mirrors the native window class record so a window procedure and class name can be passed to
 * native registration.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// see http://msdn.microsoft.com/en-us/library/ms633577.aspx
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct WindowClass
    {
        public uint style;
        /// <summary>
        /// Keep this delegate referenced from managed code while the class is in use, or the
        /// garbage collector may collect it while native code still calls it.
        /// </summary>
        public WindowProcedureHandler lpfnWndProc;
        public int cbClsExtra;
        public int cbWndExtra;
        public IntPtr hInstance;
        public IntPtr hIcon;
        public IntPtr hCursor;
        public IntPtr hbrBackground;
        [MarshalAs(UnmanagedType.LPWStr)] public string lpszMenuName;
        [MarshalAs(UnmanagedType.LPWStr)] public string lpszClassName;
    }
}
