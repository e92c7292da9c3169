using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Schirmvideo.Win32Api
{
    /// <summary>
    /// The user32.dll functions the program calls to restyle, reorder and name windows and to name
    /// monitors.
    /// </summary>
    public static class User32
    {
        public const int GWL_EXSTYLE = -20;

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int uFlags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// With a display name such as \\.\DISPLAY1 as lpDevice, fills lpDisplayDevice with the
        /// monitor attached to that display.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DISPLAY_DEVICE
        {
            public int cb;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;

            public int StateFlags;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;

            /// <summary>
            /// The argument is not used: cb always gets the structure's size, which
            /// EnumDisplayDevices requires; the other fields start empty.
            /// </summary>
            public DISPLAY_DEVICE(int unused)
            {
                cb = Marshal.SizeOf(typeof(DISPLAY_DEVICE));
            }
        }
    }

    public enum WindowLong
    {
        GWL_EXSTYLE = -20
    }
}
