// Stands in for the maker's library AbCommons: one screen as MonitorHelper reports it.
using System.Windows;

namespace AbCommons.Models
{
    public class Monitor
    {
        internal Monitor(Rect bounds, bool isPrimary)
        {
            Bounds = bounds;
            IsPrimary = isPrimary;
        }

        /// <summary>
        /// The whole screen in WPF units, the units of Window.Left and Window.Top.
        /// </summary>
        public Rect Bounds { get; }

        public bool IsPrimary { get; }
    }
}
