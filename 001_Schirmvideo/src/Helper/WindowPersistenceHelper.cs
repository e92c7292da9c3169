/*
 * Reads and restores a window's bounds as a Rect and keeps restored bounds on a monitor.
 * RestoreBoundsRect calls EnsureRectOnMonitor, which picks the monitor under the rect's center and
 * falls back to the primary or first monitor. EnsureRectInRect then places the rect at that
 * monitor's top-left corner, shrinks it if resizing is allowed, and centers it when it fits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using AbCommons.Helper;
using AbCommons.Models;

using Drawing = System.Drawing;

namespace Schirmvideo.Helper
{
    internal static class WindowPersistenceHelper
    {
        /// <summary>
        /// With no monitor passed in, the one containing the rect's center is used.
        /// </summary>
        public static Rect EnsureRectOnMonitor(Rect rect, bool allowResize, Monitor monitor = null)
        {
            if (monitor == null)
            {
                Point rectCenter = Center(rect);
                List<Monitor> allMonitors = MonitorHelper.GetAllMonitors();
                monitor = MonitorHelper.GetMonitorFromPoint(allMonitors, rectCenter.X, rectCenter.Y);
                if (monitor == null)
                {
                    Monitor primaryMonitor = allMonitors.Find(p => p.IsPrimary);
                    monitor = primaryMonitor ?? allMonitors.First();
                }
            }

            return EnsureRectInRect(rect, monitor.Bounds, allowResize);
        }

        /// <summary>
        /// Example: a target of 0,0 1920x1080 and a source at 2000,100 800x600. The source is not
        /// contained, so it moves to 0,0, which fits. Centering then shifts it by (560,240).
        /// </summary>
        public static Rect EnsureRectInRect(this Rect sourceRect, Rect targetRect, bool allowResize)
        {
            if (targetRect.Contains(sourceRect))
            {
                return sourceRect;
            }

            Size size = allowResize
                ? new Size(Math.Min(sourceRect.Width, targetRect.Width), Math.Min(sourceRect.Height, targetRect.Height))
                : sourceRect.Size;

            Rect newRect = new Rect(targetRect.Location, size);

            // A rect still larger than the target, possible only without resizing, stays at the
            // target's top-left corner instead of being centered.
            if (!targetRect.Contains(newRect))
            {
                return newRect;
            }

            return AlignToCenter(newRect, targetRect);
        }

        /// <summary>
        /// The size comes from RenderSize, the window's rendered size.
        /// </summary>
        public static Rect? GetBoundsRect(this Window window)
        {
            return window == null
                ? (Rect?)null
                : new Rect(new Point(window.Left, window.Top), window.RenderSize);
        }

        public static void RestoreBoundsRect(this Window window, Rect? rect)
        {
            // A null window, a missing rect or Rect.Empty leaves the window unchanged.
            if (window == null || !rect.HasValue || rect.Value.IsEmpty)
            {
                return;
            }

            Rect fitRect = EnsureRectOnMonitor(rect.Value, window.ResizeMode != ResizeMode.NoResize);

            window.Left = fitRect.Left;
            window.Top = fitRect.Top;

            // Windows with NoResize keep their size and get only a position.
            if (window.ResizeMode != ResizeMode.NoResize)
            {
                window.Width = fitRect.Width;
                window.Height = fitRect.Height;
            }
        }

        internal static Rect ToRect(this Drawing.Rectangle rectangle)
        {
            return new Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        private static Point Center(this Rect rect)
        {
            double centerX = rect.X + (rect.Width / 2);
            double centerY = rect.Y + (rect.Height / 2);
            return new Point(centerX, centerY);
        }

        private static Rect AlignToCenter(this Rect sourceRect, Rect targetRect)
        {
            Vector delta = targetRect.Center() - sourceRect.Center();
            return Rect.Offset(sourceRect, delta);
        }
    }
}
