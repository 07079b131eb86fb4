namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// Mouse events that the WindowsTaskbarIcon class can handle.
    /// </summary>
    public enum MouseEvent
    {
        /// <summary>
        /// The mouse pointer was moved over the tray icon.
        /// </summary>
        MouseMove, //Mouse is moving over icon
        /// <summary>
        /// The user pressed the right mouse button over the taskbar notification area.
        /// </summary>
        IconRightMouseDown, //Right mouse button pressed over systray icon
        /// <summary>
        /// The user pressed the left mouse button over the taskbar notification area.
        /// </summary>
        IconLeftMouseDown, //Left mouse button pressed over systray icon
        /// <summary>
        /// The user released the right mouse button over the taskbar notification area.
        /// </summary>
        IconRightMouseUp, //Right mouse button released over systray icon
        /// <summary>
        /// The user released the left mouse button over the taskbar notification area.
        /// </summary>
        IconLeftMouseUp, //Left mouse button released over systray icon
        /// <summary>
        /// The user pressed the middle mouse button over the taskbar notification area.
        /// </summary>
        IconMiddleMouseDown, //Middle mouse button pressed over systray icon
        /// <summary>
        /// The user released the middle mouse button over the taskbar notification area.
        /// </summary>
        IconMiddleMouseUp, //Middle mouse button released over systray icon
        /// <summary>
        /// The user double-clicked over the taskbar notification area.
        /// </summary>
        IconDoubleClick, //Systray icon has been double-clicked
        /// <summary>
        /// The user clicked the balloon.
        /// </summary>
        BalloonToolTipClicked, //Balloon has been clicked
    }
}
