/*
 * Version numbers handed to the shell to choose tray icon behaviour.
 */
namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// The notify icon version. Use either <see cref="Win95"/>, <see cref="Win2000"/> or <see cref="Vista"/>.
    /// </summary>
    public enum NotifyIconVersion
    {
        /// <summary>
        /// Values are not consecutive (0, 3, 4), so cast only these exact numbers and never use a
        /// position as a value.
        /// </summary>
        Win95 = 0,
        /// <summary>
        /// Windows 2000. Use either <see cref="Win95"/>, <see cref="Win2000"/> or <see cref="Vista"/>.
        /// </summary>
        Win2000 = 3,
        /// <summary>
        /// Windows Vista visual features. Use either <see cref="Win95"/>, <see cref="Win2000"/> or <see cref="Vista"/>.
        /// </summary>
        Vista = 4
    }
}
