using System;
using System.Runtime.InteropServices;
using System.Windows;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;

namespace Schirmvideo.Win32Api
{
    /// <summary>
    /// Screen geometry of other windows, in physical pixels.
    /// </summary>
    public static class ScreenCapture
    {
        private const int DWMWA_EXTENDED_FRAME_BOUNDS = 9;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hWnd, int dwAttribute, out RECT pvAttribute, int cbAttribute);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// The visible frame of the window, without the invisible resize borders that
        /// GetWindowRect counts since Windows 10, clipped to the virtual screen; empty when the
        /// window lies off every screen.
        /// </summary>
        public static Int32Rect GetWindowActualRect(IntPtr hWnd)
        {
            // DWM reports the frame as drawn; without composition (or for a failed call) the
            // plain window rectangle is used.
            if (DwmGetWindowAttribute(hWnd, DWMWA_EXTENDED_FRAME_BOUNDS, out RECT rect, Marshal.SizeOf(typeof(RECT))) != 0)
            {
                GetWindowRect(hWnd, out rect);
            }

            Drawing.Rectangle visible = Drawing.Rectangle.Intersect(
                Drawing.Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom),
                Forms.SystemInformation.VirtualScreen);

            return visible.IsEmpty
                ? Int32Rect.Empty
                : new Int32Rect(visible.X, visible.Y, visible.Width, visible.Height);
        }
    }
}
