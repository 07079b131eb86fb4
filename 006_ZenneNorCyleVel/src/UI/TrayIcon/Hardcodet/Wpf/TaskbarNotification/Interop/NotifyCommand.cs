namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// Specifies an Action that should be take for the icon in the 
    /// <see cref="NotifyIcon.InternalShell_NotifyIcon"/> method.
    /// </summary>
    public enum NotifyCommand
    {
        /// <summary>
        /// Adds an icon to the status area.
        /// </summary>
        Add,
        /// <summary>
        /// Modifies an icon in the status area.
        /// </summary>
        Modify,
        /// <summary>
        /// Deletes an icon from the status area.
        /// </summary>
        Delete,
        /// <summary>
        /// Returns focus to the taskbar notification area. Notification
        /// area icons should use this message when they have completed their UI
        /// operation. For example, if the icon displays a shortcut menu, but the
        /// user presses ESC to cancel it, use <see cref="NotifyIcon.InternalShell_NotifyIcon"/> with
        /// <see cref="NotifyCommand.SetFocus"/> to return Focus to the current process
        /// again.
        /// </summary>
        SetFocus,
        /// <summary>
        /// Version 5.0. Use NOTIFYICON_VERSION_4 instead.
        /// </summary>
        SetVersion
    }
}
