/*
 * Holds one monitor's description: identifier, name, vertical and horizontal resolution, primary
 * flag and working-area rectangle.
 */
using System.Drawing;

namespace DorreZo.Models
{
    public class Display
    {

        public int MonitorID { get; set; }

        public string MonitorName { get; set; }


        public int VResolution { get; set; }


        public int HResolution { get; set; }

        public bool isPrimary { get; set; }

        public Rectangle WorkingArea { get; set; }

    }
}
