namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// Used to determine whether an icon is displayed in the tray - it doesn't
    /// play any role in removing or editing tray icons.
    /// 
    /// This state property was introduced with Win2k, and will be ignored on legacy
    /// versions.
    /// </summary>
    public enum IconState
    {
        /// <summary>
        /// The icon is visible in the tray.
        /// </summary>
        Visible = 0,

        /// <summary>
        /// The icon is hidden.
        /// </summary>
        Hidden = 1
    }
}
