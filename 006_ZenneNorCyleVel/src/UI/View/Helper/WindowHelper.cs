/*
 * Small window helpers: bringing a window to the front, removing the close box from a window's
 * title bar, and showing an error message box (from a translation key or a ready text) with the
 * application's name as caption.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.UI.View.Helper
{
    public static class WindowHelper
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Brings the given window to the front, restoring it when it is minimized.
        /// </summary>
        /// <param name="windowHandle">The window's handle; nothing happens for a zero handle.</param>
        public static void ActivateWindow(IntPtr windowHandle)
        {
            if (windowHandle == IntPtr.Zero)
            {
                return;
            }
            if (IsIconic(windowHandle))
            {
                ShowWindow(windowHandle, SW_RESTORE);
            }
            SetForegroundWindow(windowHandle);
        }

        /// <summary>
        /// Removes the system menu, and with it the close box, from the window's title bar.
        /// </summary>
        /// <param name="windowHandle">The window's handle.</param>
        public static void RemoveXFromWindow(IntPtr windowHandle)
        {
            SetWindowLong(windowHandle, GWL_STYLE, GetWindowLong(windowHandle, GWL_STYLE) & ~WS_SYSMENU);
        }

        /// <summary>
        /// Shows an error message box with the translation of the given key.
        /// </summary>
        /// <param name="resourceKey">The translation key of the message.</param>
        public static void ShowErrorMessageBox(string resourceKey)
        {
            ShowErrorMessageBoxNonTranslate(IocContainer.Get<ITranslationManager>().Translate(resourceKey).ToString());
        }

        /// <summary>
        /// Shows an error message box with the given text.
        /// </summary>
        /// <param name="message">The text shown.</param>
        public static void ShowErrorMessageBoxNonTranslate(string message)
        {
            MessageBox.Show(message, IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
