// Stands in for the maker's library AbCommons: the screens attached to the computer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AbCommons.Models;
using Rect = System.Windows.Rect;

namespace AbCommons.Helper
{
    public static class MonitorHelper
    {
        /// <summary>
        /// Screen reports pixels at the system DPI; they are divided by that scale so the bounds
        /// compare with window positions.
        /// </summary>
        public static List<Monitor> GetAllMonitors()
        {
            double scaleX;
            double scaleY;
            using (Graphics screen = Graphics.FromHwnd(IntPtr.Zero))
            {
                scaleX = screen.DpiX / 96.0;
                scaleY = screen.DpiY / 96.0;
            }

            return Screen.AllScreens
                .Select(s => new Monitor(
                    new Rect(s.Bounds.X / scaleX, s.Bounds.Y / scaleY, s.Bounds.Width / scaleX, s.Bounds.Height / scaleY),
                    s.Primary))
                .ToList();
        }

        /// <summary>
        /// The first monitor whose bounds contain the point, or null.
        /// </summary>
        public static Monitor GetMonitorFromPoint(List<Monitor> monitors, double x, double y)
        {
            return monitors.Find(m => m.Bounds.Contains(x, y));
        }
    }
}
