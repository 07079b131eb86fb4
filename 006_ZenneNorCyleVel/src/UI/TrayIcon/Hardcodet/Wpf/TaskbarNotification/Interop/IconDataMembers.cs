/*
 * Bit flags naming which fields of a notify icon structure are filled; combine them with the |
 * operator.
 */
using System;

namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// Used to identify the valid members that are populated when sending an <see cref="NotifyIconData"/>.
    /// </summary>
    [Flags]
    public enum IconDataMembers
    {
        Message = 0x1,
        Icon = 0x2,
        Tip = 0x4,
        State = 0x8,
        Info = 0x10,
        /// <summary>
        /// No member uses 0x20, so the values jump from Info 0x10 to Realtime 0x40.
        /// </summary>
        Realtime = 0x40,
        UseLegacyToolTips = 0x80,
    }
}
