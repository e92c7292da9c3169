using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Schirmvideo.Win32Api;

namespace Schirmvideo.View.Windows
{
    /// <summary>
    /// A see-through overlay over all screens that marks the top-level window under the mouse;
    /// a left click picks that window, Escape gives up.
    /// </summary>
    public partial class CaptureWindow : Window
    {
        private const uint GW_HWNDNEXT = 2;
        private const int DWMWA_CLOAKED = 14;
        private const int WS_EX_TRANSPARENT = 0x00000020;

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("dwmapi.dll")]
        private static extern int DwmGetWindowAttribute(IntPtr hWnd, int dwAttribute, out int pvAttribute, int cbAttribute);

        /// <summary>
        /// The picked window; set before WindowSelected is raised.
        /// </summary>
        public IntPtr SelectedHWnd { get; private set; }

        public event EventHandler WindowSelected;

        public event EventHandler Cancelled;

        public CaptureWindow()
        {
            InitializeComponent();
            MouseMove += CaptureWindow_MouseMove;
            MouseLeftButtonDown += CaptureWindow_MouseLeftButtonDown;
            KeyDown += CaptureWindow_KeyDown;
        }

        private void CaptureWindow_MouseMove(object sender, MouseEventArgs e)
        {
            IntPtr hWnd = GetWindowUnderMouse(e);
            if (hWnd == IntPtr.Zero)
            {
                Marker.Visibility = Visibility.Collapsed;
                return;
            }

            // The window rect is in screen pixels; PointFromScreen turns its corners into this
            // overlay's units, which also takes the DPI scale into account.
            Int32Rect rect = ScreenCapture.GetWindowActualRect(hWnd);
            Point topLeft = PointFromScreen(new Point(rect.X, rect.Y));
            Point bottomRight = PointFromScreen(new Point(rect.X + rect.Width, rect.Y + rect.Height));
            Canvas.SetLeft(Marker, topLeft.X);
            Canvas.SetTop(Marker, topLeft.Y);
            Marker.Width = bottomRight.X - topLeft.X;
            Marker.Height = bottomRight.Y - topLeft.Y;
            Marker.Visibility = Visibility.Visible;
        }

        private void CaptureWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IntPtr hWnd = GetWindowUnderMouse(e);
            if (hWnd == IntPtr.Zero)
            {
                return;
            }

            SelectedHWnd = hWnd;
            WindowSelected?.Invoke(this, EventArgs.Empty);
        }

        private void CaptureWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Cancelled?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Walks the z-order down from this overlay and returns the first window that is shown,
        /// not minimized, not cloaked (such as apps on other virtual desktops) and not
        /// click-through, whose visible frame holds the mouse; zero when there is none.
        /// </summary>
        private IntPtr GetWindowUnderMouse(MouseEventArgs e)
        {
            Point mouse = PointToScreen(e.GetPosition(this));
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            while ((hWnd = GetWindow(hWnd, GW_HWNDNEXT)) != IntPtr.Zero)
            {
                if (!IsWindowVisible(hWnd) || IsIconic(hWnd) ||
                    (User32.GetWindowLong(hWnd, User32.GWL_EXSTYLE) & WS_EX_TRANSPARENT) != 0)
                {
                    continue;
                }

                if (DwmGetWindowAttribute(hWnd, DWMWA_CLOAKED, out int cloaked, sizeof(int)) == 0 && cloaked != 0)
                {
                    continue;
                }

                Int32Rect rect = ScreenCapture.GetWindowActualRect(hWnd);
                if (mouse.X >= rect.X && mouse.X < rect.X + rect.Width &&
                    mouse.Y >= rect.Y && mouse.Y < rect.Y + rect.Height)
                {
                    return hWnd;
                }
            }

            return IntPtr.Zero;
        }
    }
}
