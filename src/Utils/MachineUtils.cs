namespace DorreZo.Utils
{
    using DorreZo.Manager;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Management;
    using System.Windows.Forms;

    public static class MachineUtils
    {
        /// <summary>
        /// The same store as MachineLocalPreferenceManager.Instance.MachineName: reads and writes
        /// go to the saved preference.
        /// </summary>
        public static string MachineName
        {
            get { return MachineLocalPreferenceManager.Instance.MachineName; }
            set { MachineLocalPreferenceManager.Instance.MachineName = value; }
        }

        /// <summary>
        /// Win32_ComputerSystem Model; empty when WMI cannot be read.
        /// </summary>
        public static string MachineModel
        {
            get
            {
                try
                {
                    return ReadWmiProperty("SELECT * FROM Win32_ComputerSystem", "Model");
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error in reading machine model: " + e.Message);
                    LogManager.Instance.Log("Error in reading machine model: " + e.Message, 1);
                    return "";
                }
            }
        }

        /// <summary>
        /// Win32_BIOS SerialNumber; empty when WMI cannot be read.
        /// </summary>
        public static string SerialNO
        {
            get
            {
                try
                {
                    return ReadWmiProperty("SELECT * FROM Win32_BIOS", "SerialNumber");
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error in reading serial number: " + e.Message);
                    LogManager.Instance.Log("Error in reading serial number: " + e.Message, 1);
                    return "";
                }
            }
        }

        /// <summary>
        /// True when the primary screen is at least as wide as it is tall.
        /// </summary>
        public static bool IsDeviceInLandscapeMode
        {
            get
            {
                Rectangle bounds = Screen.PrimaryScreen.Bounds;
                return bounds.Width >= bounds.Height;
            }
        }

        /// <summary>
        /// One entry per screen in Screen.AllScreens order, numbered from 1 as the Monitor screen
        /// numbers them. GPU is not read and stays empty.
        /// </summary>
        public static List<Asset.MonitorInfo> GetMonitors()
        {
            var monitors = new List<Asset.MonitorInfo>();
            Screen[] screens = Screen.AllScreens;
            for (int i = 0; i < screens.Length; i++)
            {
                monitors.Add(new Asset.MonitorInfo
                {
                    GPU = "",
                    Monitor = i + 1,
                    HResolution = screens[i].Bounds.Width,
                    VResolution = screens[i].Bounds.Height
                });
            }
            return monitors;
        }

        /// <summary>
        /// Size of the smallest rectangle holding every screen's working area (taskbars left
        /// out). Empty when there is no screen.
        /// </summary>
        public static Size GetTotalWorkingDisplayArea()
        {
            Rectangle total = Rectangle.Empty;
            foreach (Screen screen in Screen.AllScreens)
            {
                total = total.IsEmpty ? screen.WorkingArea : Rectangle.Union(total, screen.WorkingArea);
            }
            return total.Size;
        }

        /// <summary>
        /// Takes a record holding a screen's bounds and returns a new record placed on that
        /// screen's working area: QuarterPosition 1 top-left, 2 top-right, 3 bottom-left,
        /// 4 bottom-right, 5 centre, each half the working area's width and height. Any other
        /// position keeps the whole working area. The result keeps SelectedMonitorID and
        /// QuarterPosition, is in window mode, and holds the given record as DataBeforeCalculation.
        /// </summary>
        public static SelectedMonitor CalculateQuarterPosition(SelectedMonitor selectedMonitor)
        {
            Rectangle area = Screen.FromRectangle(new Rectangle(selectedMonitor.X, selectedMonitor.Y, selectedMonitor.W, selectedMonitor.H)).WorkingArea;

            int halfW = area.Width / 2;
            int halfH = area.Height / 2;

            int x = area.X;
            int y = area.Y;
            int w = halfW;
            int h = halfH;

            switch (selectedMonitor.QuarterPosition)
            {
                case 1:
                    break;
                case 2:
                    x = area.Right - halfW;
                    break;
                case 3:
                    y = area.Bottom - halfH;
                    break;
                case 4:
                    x = area.Right - halfW;
                    y = area.Bottom - halfH;
                    break;
                case 5:
                    x = area.X + (area.Width - halfW) / 2;
                    y = area.Y + (area.Height - halfH) / 2;
                    break;
                default:
                    w = area.Width;
                    h = area.Height;
                    break;
            }

            return new SelectedMonitor
            {
                SelectedMonitorID = selectedMonitor.SelectedMonitorID,
                QuarterPosition = selectedMonitor.QuarterPosition,
                X = x,
                Y = y,
                W = w,
                H = h,
                IsWindowMode = true,
                DataBeforeCalculation = selectedMonitor
            };
        }

        /// <summary>
        /// Value of the property in the last row the query returns; empty when there is none.
        /// Kept apart from the callers so that a missing WMI fails inside their try.
        /// </summary>
        private static string ReadWmiProperty(string query, string propertyName)
        {
            string value = "";
            using (var searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject obj in searcher.Get())
                {
                    value = Convert.ToString(obj[propertyName]);
                }
            }
            return value;
        }
    }
}
