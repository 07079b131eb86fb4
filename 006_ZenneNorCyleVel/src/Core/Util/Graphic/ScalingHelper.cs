/*
 * Reports whether the desktop is scaled by more than 1.5. This is judged either by the ratio of
 * physical to logical vertical resolution or by logical vertical DPI relative to 96.
 */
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
            var graphics = Drawing.Graphics.FromHwnd(IntPtr.Zero);
            var desktop = graphics.GetHdc();
            var logicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.VERTRES);
            var physicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.DESKTOPVERTRES);
            var logicalDpiY = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSY);
            var scalingFactor = (float)physicalScreenHeight / (float)logicalScreenHeight;
            var screenDpiScalingFactor = (float)logicalDpiY / 96f;
            // The device context is released before the Graphics object that handed it out is
            // disposed.
            graphics.ReleaseHdc(desktop); //you must release the context after finish
            graphics.Dispose();

            // Either ratio must strictly exceed 1.5. A height ratio of 2160 to 1440, or 144 DPI,
            // gives 1.5 and so false, while 192 DPI gives 2 and so true.
            return scalingFactor > 1.5 || screenDpiScalingFactor > 1.5;
        }
    }
}
