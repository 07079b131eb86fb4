/*
 * Picks the standard icon shown with a tray balloon message: none, information, warning or error.
 */
namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        /// <summary>No icon is displayed.</summary>
        None,
        /// <summary>An information icon is displayed.</summary>
        Info,
        /// <summary>A warning icon is displayed.</summary>
        Warning,
        /// <summary>An error icon is displayed.</summary>
        Error
    }
}
