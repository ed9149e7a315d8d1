/*
 * Wraps each Forms screen so WPF code can list the monitors, pick the primary one and read its
 * working area as a WPF Rect.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace medicine.Resources
{
    /// <summary>
    /// A screen of this machine, over System.Windows.Forms.Screen.
    /// </summary>
    public class WpfScreen
    {
        private readonly System.Windows.Forms.Screen screen;

        private WpfScreen(System.Windows.Forms.Screen screen)
        {
            this.screen = screen;
        }

        public static IEnumerable<WpfScreen> AllScreens()
        {
            // Select is deferred, so every enumeration of the result reads Screen.AllScreens again
            // and makes new wrappers.
            return System.Windows.Forms.Screen.AllScreens.Select(s => new WpfScreen(s));
        }

        public bool IsPrimary => screen.Primary;

        /// <summary>
        /// The four values are copied as they are, with no conversion to WPF's device-independent
        /// units.
        /// </summary>
        public Rect WorkingArea => new Rect(screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width, screen.WorkingArea.Height);
    }
}
