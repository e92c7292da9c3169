using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

using AbDefault;

using Schirmvideo.Win32Api;

using WinForms = System.Windows.Forms;
using Drawing = System.Drawing;

namespace Schirmvideo.Helper
{
    /// <summary>
    /// Wraps a Windows Forms Screen and reads its adapter name and ID once, when constructed.
    /// </summary>
    public class WpfScreenResolutionHelper
    {
        private readonly WinForms::Screen _screen;

        /// <summary>
        /// Gets the primary screen.
        /// </summary>
        /// <value>The primary screen.</value>
        public static WpfScreenResolutionHelper Primary
        {
            get
            {
                // Creates a new wrapper on each access, so display details are read again every
                // time.
                return new WpfScreenResolutionHelper(WinForms::Screen.PrimaryScreen);
            }
        }

        /// <summary>
        /// Gets the human-readable device name for the screen.
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        public string DeviceName { get; private set; }

        /// <summary>
        /// Gets the device ID
        /// </summary>
        /// <value>The device ID.</value>
        public string ID { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is primary screen.
        /// </summary>
        /// <value><c>true</c> if this instance is primary; otherwise, <c>false</c>.</value>
        public bool IsPrimary
        {
            get
            {
                return _screen.Primary;
            }
        }

        /// <summary>
        /// Gets the full screen.
        /// </summary>
        /// <value>The device bounds.</value>
        public Drawing::Rectangle DeviceBounds
        {
            get
            {
                return _screen.Bounds;
            }
        }

        /// <summary>
        /// Gets the working area of the screen (primary screen without task bar)
        /// </summary>
        /// <value>The working area.</value>
        public Rect WorkingArea
        {
            get
            {
                // Copies the pixel values one to one with no DPI scaling, so on scaled displays
                // these are not device-independent units.
                return GetRect(_screen.WorkingArea);
            }
        }

        /// <summary>
        /// Enumerates all screens
        /// </summary>
        public static IEnumerable<WpfScreenResolutionHelper> AllScreens()
        {
            return WinForms::Screen.AllScreens.Select(screen => new WpfScreenResolutionHelper(screen));
        }

        /// <summary>
        /// Gets the screen from window.
        /// </summary>
        /// <param name="window">The window.</param>
        public static WpfScreenResolutionHelper GetScreenFrom(Window window)
        {
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
            // A window that has no handle yet gives a zero handle here, and the lookup then
            // resolves against that.
            WinForms::Screen screen = WinForms::Screen.FromHandle(windowInteropHelper.Handle);
            return new WpfScreenResolutionHelper(screen);
        }

        /// <summary>
        /// Gets the screen from point.
        /// </summary>
        public static WpfScreenResolutionHelper GetScreenFrom(Point point)
        {
            // Coordinates are rounded to whole pixels because Screen.FromPoint takes integer
            // points.
            int x = (int)Math.Round(point.X);
            int y = (int)Math.Round(point.Y);
            WinForms::Screen screen = WinForms::Screen.FromPoint(new Drawing::Point(x, y));
            return new WpfScreenResolutionHelper(screen);
        }

        internal WpfScreenResolutionHelper(WinForms::Screen screen)
        {
            _screen = screen;
            DeviceName = GetMonitorName();
            ID = GetMonitorID();
        }

        private string GetMonitorID()
        {
            try
            {
                // DISPLAY_DEVICE(0) presumably sets up the structure before the call. The call's
                // return value is not checked, so a failed lookup gives whatever dd holds instead
                // of the fallback.
                User32.DISPLAY_DEVICE dd = new User32.DISPLAY_DEVICE(0);
                User32.EnumDisplayDevices(_screen.DeviceName, 0, ref dd, 0);
                return dd.DeviceID;
            }
            catch (Exception e)
            {
                // Only exceptions fall back to the Screen device name. Log is dereferenced without
                // a null check here, unlike the write test.
                AbstractApplication.Log.Error("Error while retrieving monitor ID", e);
                return _screen.DeviceName;
            }
        }

        private string GetMonitorName()
        {
            try
            {
                User32.DISPLAY_DEVICE dd = new User32.DISPLAY_DEVICE(0);
                User32.EnumDisplayDevices(_screen.DeviceName, 0, ref dd, 0);
                return dd.DeviceString;
            }
            catch (Exception e)
            {
                AbstractApplication.Log.Error("Error while retrieving monitor name", e);
                return _screen.DeviceName;
            }
        }

        private static Rect GetRect(Drawing::Rectangle value)
        {
            return new Rect
            {
                X = value.X,
                Y = value.Y,
                Width = value.Width,
                Height = value.Height
            };
        }
    }
}
