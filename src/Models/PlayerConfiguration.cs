/*
 * Holds a player window rectangle that defaults to X 0, Y 0, W 850, H 500. SelectedMonitor
 * inherits those defaults and adds the monitor choice, quarter positions, channel target size and
 * window mode.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace DorreZo.Models
{
    public class PlayerConfiguration
    {
        public int X { get; set; } = 0;
        public int Y { get; set; } = 0;
        public int W { get; set; } = 850;
        public int H { get; set; } = 500;
    }

    public class SelectedMonitor : PlayerConfiguration
    {
        public int SelectedMonitorID { get; set; }
        public int QuarterPosition { get; set; }
        public int LastQuarterPosition { get; set; }
        public int ChannelTargetW { get; set; }
        public int ChannelTargetH { get; set; }
        public bool IsWindowMode { get; set; }
        /// <summary>
        /// A nested SelectedMonitor, null by default, so one instance can carry a second, earlier
        /// set of values.
        /// </summary>
        public SelectedMonitor DataBeforeCalculation { get; set; }
    }
}
