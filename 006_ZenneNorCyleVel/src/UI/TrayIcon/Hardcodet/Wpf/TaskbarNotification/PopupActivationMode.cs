/*
 * Each mouse action or combination of actions has its own value.
 */
namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Defines which mouse action opens the popup of the tray icon.
    /// </summary>
    public enum PopupActivationMode
    {
        LeftClick,
        RightClick,
        DoubleClick,
        /// <summary>
        /// Combined choices are separate members, not flag bits, so a setting holds exactly one of
        /// these seven values.
        /// </summary>
        LeftOrRightClick,
        LeftOrDoubleClick,
        MiddleClick,
        All
    }
}
