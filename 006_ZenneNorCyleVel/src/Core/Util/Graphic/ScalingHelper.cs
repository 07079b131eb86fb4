using System;
using System.Runtime.InteropServices;
using Drawing = System.Drawing;

namespace ZenneNor.CyleVel.Core.Util.Graphic
{
    public class ScalingHelper
    {
        public enum DeviceCap
        {
            VERTRES = 10,
            DESKTOPVERTRES = 117,
            LOGPIXELSY = 90
        }

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        public static bool GetScalingFactor()
        {
            var g = Drawing.Graphics.FromHwnd(IntPtr.Zero);
            var desktop = g.GetHdc();
            var physicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.VERTRES);
            var screenA = GetDeviceCaps(desktop, (int)DeviceCap.DESKTOPVERTRES);
            var logicWidth = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSY);
            var scalingFactor = (float)screenA / (float)physicalScreenHeight;
            var screenDpiScalingFactor = (float)logicWidth / 96f;
            g.ReleaseHdc(desktop); //you must release the context after finish
            g.Dispose();

            return scalingFactor > 1.5 || screenDpiScalingFactor > 1.5;
        }
    }
}
