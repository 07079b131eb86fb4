/*
 * Pair of integer coordinates laid out in field order for native calls.
 */
using System.Runtime.InteropServices;

namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification.Interop
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Point
    {
        public int X;
        public int Y;
    }
}
