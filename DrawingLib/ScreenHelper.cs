/*
 * Finds the monitor under a screen point and reads its DPI through native shell-scaling calls;
 * DrawingManager uses the pair to size its eraser cursor.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace DrawingLib
{
    internal enum MonitorOptions : uint
    {
        MONITOR_DEFAULTTONULL = 0x00000000,
        MONITOR_DEFAULTTOPRIMARY = 0x00000001,
        MONITOR_DEFAULTTONEAREST = 0x00000002
    }

    // See https://docs.microsoft.com/en-us/windows/win32/api/shellscalingapi/ne-shellscalingapi-monitor_dpi_type
    public enum DpiType
    {
        Effective = 0,
        Angular = 1,
        Raw = 2
    }

    public static class ScreenExtensions
    {
        [DllImport("User32.dll")]
        private static extern IntPtr MonitorFromPoint([In] System.Drawing.Point pt, [In] uint dwFlags);

        [DllImport("Shcore.dll")]
        private static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpiX,
            out uint dpiY);

        public static System.Windows.Forms.Screen GetScreenAt(System.Windows.Point p)
        {
            // Fractional coordinates are truncated toward zero.
            return System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)p.X, (int)p.Y));
        }

        public static void GetDpi(this System.Windows.Forms.Screen screen, DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            // The point one pixel inside the screen's top-left corner lies on that monitor, so
            // MonitorFromPoint returns the handle for this Screen.
            var pnt = new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1);
            // With the nearest option, a point off every monitor still resolves to the closest
            // one.
            var mon = MonitorFromPoint(pnt, (uint)MonitorOptions.MONITOR_DEFAULTTONEAREST);
            GetDpiForMonitor(mon, dpiType, out dpiX, out dpiY);
        }
    }
}
