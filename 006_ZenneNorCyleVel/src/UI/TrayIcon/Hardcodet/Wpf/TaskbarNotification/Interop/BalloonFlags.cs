/*
 * Bit values for the balloon flags of a tray notification. Low values pick the icon, and higher
 * bits add options.
 */
namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification.Interop
{
    // https://msdn.microsoft.com/en-us/library/windows/desktop/bb773352(v=vs.90).aspx
    public enum BalloonFlags
    {
        None = 0,
        Info = 0x1,
        Warning = 0x2,
        /// <summary>
        /// The icon values are not separate bits (Error 0x3 equals Info 0x1 plus Warning 0x2), so
        /// use at most one icon value alongside the option bits of 0x10 and up.
        /// </summary>
        Error = 0x3,
        User = 0x4,
        NoSound = 0x10,
        LargeIcon = 0x20,
        /// <summary>
        /// Do not play the notification sound if the user's Do Not Disturb Quiet Time rules were observed.
        /// </summary>
        /// <remarks>Added in Windows 7, only one call after this flag is set is possible each minute (still to be tested).</remarks>
        RespectQuietTime = 0x80,
    }
}
