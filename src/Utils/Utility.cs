using Newtonsoft.Json;
using DorreZo.DownloadClient;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Player.Manager;
using DorreZo.Service;
using DorreZo.UI;
using DorreZo.UI.Player;
using DorreZo.UI.UIControls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace DorreZo.Utils
{
    /// <summary>
    /// Static helpers shared by the player for conversion, formatting, screen capture, heartbeats
    /// and layout sizing.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// Converts by serializing obj to JSON and reading it back as T, so any object with
        /// matching property names can be mapped onto T.
        /// </summary>
        public static T DeserializeObject<T>(object obj)
        {
            try
            {
                if (obj == null)
                    return default(T);
                else
                    return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
            }
            catch (Exception e)
            {
                Trace.WriteLine("DeserializeObject:: Error in DeserializeObject:: " + e.Message);
                LogManager.Instance.Log("DeserializeObject:: Error in DeserializeObject:: " + e.Message, Android.Util.LogPriority.Error);

                return default(T);
            }
        }

        /// <summary>
        /// Builds a relative URI under /Assets/Images; a null or empty name returns null rather
        /// than an empty image.
        /// </summary>
        public static BitmapImage GetImageFromName(string imageName)
        {
            BitmapImage bmp = null;
            if (!string.IsNullOrEmpty(imageName))
            {
                bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(string.Format("/Assets/Images/{0}", imageName), UriKind.Relative);
                bmp.EndInit();
            }

            return bmp;
        }

        /// <summary>
        /// Thresholds are binary (1024-based). Negative lengths fall into the Bytes branch.
        /// </summary>
        public static string GetFileSize(long fileLength)
        {
            string fileDetails = string.Empty;
            if (fileLength < 1024)
                fileDetails = string.Format("{0} Bytes", fileLength);
            else if (fileLength >= 1024 && fileLength < 1048576)
                fileDetails = string.Format("{0:N0} KB", (fileLength / 1024.0));
            else if (fileLength >= 1048576 && fileLength < 1073741824)
                fileDetails = string.Format("{0:N1} MB", (fileLength / 1048576.0));
            else if (fileLength >= 1073741824)
                fileDetails = string.Format("{0:N1} GB", (fileLength / 1073741824.0));

            return fileDetails;
        }

        /// <summary>
        /// A null Country returns an empty string. The passed object is changed: a null or empty
        /// From or To is set to string.Empty before formatting.
        /// </summary>
        public static string GetLocationAddress(MachineLocation machineLocation)
        {
            string locationAddress = string.Empty;
            if (machineLocation.Country == null)
                return locationAddress;

            if (string.IsNullOrEmpty(machineLocation.From))
            {
                machineLocation.From = string.Empty;
            }

            if (string.IsNullOrEmpty(machineLocation.To))
            {
                machineLocation.To = string.Empty;
            }

            // Outside the USA the order is address, range, zip, city, country. For the USA it is
            // range, address, city, zip, country.
            if (!machineLocation.Country.Equals("USA"))
            {
                locationAddress = string.Format("{0} {1} {2} {3} {4} {5}",
                    !string.IsNullOrEmpty(machineLocation.Address) ? machineLocation.Address : "",
                    !string.IsNullOrEmpty(machineLocation.From.ToString()) ? machineLocation.From.ToString() : "",
                    (machineLocation.To.Equals(machineLocation.From) && !string.IsNullOrEmpty(machineLocation.To.ToString())) ? "" :
                        !string.IsNullOrEmpty(machineLocation.From) && !string.IsNullOrEmpty(machineLocation.To) ? "- " + machineLocation.To : machineLocation.To,
                    machineLocation.Zip, machineLocation.City, machineLocation.Country);
            }
            else
            {
                locationAddress = string.Format("{0} {1} {2} {3} {4} {5}",
                    !string.IsNullOrEmpty(machineLocation.From.ToString()) ? machineLocation.From.ToString() : "",
                    (!machineLocation.To.Equals(machineLocation.From) && !string.IsNullOrEmpty(machineLocation.From) && !string.IsNullOrEmpty(machineLocation.To.ToString())) ? "- " + machineLocation.To + " " : "",
                    !string.IsNullOrEmpty(machineLocation.Address) ? machineLocation.Address : "",
                    machineLocation.City, machineLocation.Zip, machineLocation.Country);
            }

            // Newlines inside any field are removed so the address fits on one line.
            return locationAddress.Replace("\n", "");
        }

        /// <summary>
        /// 90061 s gives "1 day 01:01", with seconds dropped once a day is reached. 3725 s gives
        /// "01:02:05", 3600 s gives "01:00" because zero seconds are omitted, and 125 s gives
        /// "02:05".
        /// </summary>
        public static string GetDurationString(double timeInSeconds)
        {
            string duration;

            TimeSpan time = TimeSpan.FromSeconds(timeInSeconds);

            if (time.TotalDays >= 1)
            {
                double totalDays = time.Days;
                string days = string.Format("{0} {1}", (int)totalDays, (totalDays > 1) ? "days" : "day");
                duration = string.Format("{0} {1:d2}:{2:d2}", days, time.Hours, time.Minutes);
            }
            else if (time.TotalHours >= 1)
            {
                if (time.Seconds != 0)
                    duration = string.Format("{0:d2}:{1:d2}:{2:d2}", (int)time.TotalHours, time.Minutes, time.Seconds);
                else
                    duration = string.Format("{0:d2}:{1:d2}", (int)time.TotalHours, time.Minutes);
            }
            else
                duration = string.Format("{0:d2}:{1:d2}", time.Minutes, time.Seconds);

            return duration;
        }

        /// <summary>
        /// Values come from the WPF primary screen size, in device-independent units.
        /// </summary>
        public static Size GetDeviceResolution()
        {
            try
            {
                Size size = new Size(System.Convert.ToInt32(System.Windows.SystemParameters.PrimaryScreenWidth),
                   System.Convert.ToInt32(System.Windows.SystemParameters.PrimaryScreenHeight));

                // A zero dimension falls back to a fixed size. A true ChannelOrientation picks
                // portrait 1080x1920; no config or false picks 1920x1080.
                if (size.Width == 0 || size.Height == 0)
                {
                    PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
                    if (playerConfig == null)
                    {
                        size.Width = 1920;
                        size.Height = 1080;
                    }
                    else
                    {
                        if(playerConfig.ChannelOrientation)
                        {
                            size.Width = 1080;
                            size.Height = 1920;
                        }
                        else
                        {
                            size.Width = 1920;
                            size.Height = 1080;
                        }
                    }
                }


                return size;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetDeviceResolution:: Error " + ex.Message);
                LogManager.Instance.Log("GetDeviceResolution:: Error " + ex.Message, Android.Util.LogPriority.Error);
                return new Size(1920, 1080);
            }
        }

        /// <summary>
        /// async void: callers cannot await completion; failures are logged only.
        /// </summary>
        public static async void SaveMachineAttribute(int attributeID, string attributeValue)
        {
            try
            {
                await WcfClient.Instance.SaveMachineAttribute(MachineLocalPreferenceManager.Instance.AuthToken, MachineLocalPreferenceManager.Instance.MachineName, attributeID, attributeValue);
            }
            catch (Exception exp)
            {
                Trace.WriteLine("SaveMachineAttribute:: Error in saving machine attribute " + exp.Message);
                LogManager.Instance.Log("SaveMachineAttribute:: Error in saving machine attribute " + exp.Message, Android.Util.LogPriority.Error);
            }
        }

        /// <summary>
        /// Failures while gathering or sending asset details are logged only.
        /// </summary>
        public static async void ReportAsset()
        {
            try
            {
                Models.Asset asset = AssetUtils.GetAssetInfo();
                await WcfClient.Instance.MachineAssetsSave(asset);
            }
            catch (Exception exp)
            {
                Trace.WriteLine("SaveMachineAttribute:: Error in sending asset " + exp.Message);
                LogManager.Instance.Log("SaveMachineAttribute:: Error in sending asset " + exp.Message, Android.Util.LogPriority.Error);
            }
        }

        /// <summary>
        /// With no connected hub, or on request, the heartbeat carries a screenshot. Otherwise a
        /// plain heartbeat is sent and LastHeartbeat is stamped.
        /// </summary>
        public static async void SendScreenshot(bool isOnDemand = false)
        {
            try
            {
                if (isOnDemand)
                {
                    Trace.WriteLine("Screenshot is requested by WS");
                    LogManager.Instance.Log("Screenshot is requested by WS", Android.Util.LogPriority.Info);
                }

                if (SignalRService.Instance.HubConnection == null ||
                    SignalRService.Instance.HubConnection.State != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected || isOnDemand)
                {
                    Trace.WriteLine("Either OMNIhub is not connected or screenshot is requested by WS");
                    LogManager.Instance.Log("Either OMNIhub is not connected or screenshot is requested by WS", Android.Util.LogPriority.Info);

                    // If CaptureScreen returns null, ToBase64String throws. The catch below then
                    // still sends a plain heartbeat.
                    await WcfClient.Instance.SendOMHeartBeatScreen(
                        MachineLocalPreferenceManager.Instance.MachineName,
                        Convert.ToBase64String(CaptureScreen(FileUtils.Instance.ArchiveDirectory.FullName + "\\ScreenCapture.jpg", false)));
                }
                else
                {
                    MachineLocalPreferenceManager.Instance.LastHeartbeat = DateTime.Now;
                    await WcfClient.Instance.SendOMHeartBeatScreen(MachineLocalPreferenceManager.Instance.MachineName, null);
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine("Error in converting bitmao to base 64 " + exp.Message);
                LogManager.Instance.Log("Error in converting bitmao to base 64 " + exp.Message, Android.Util.LogPriority.Error);

                // Any failure still produces a heartbeat without an image, so the back office
                // keeps hearing from the machine; if that fails too, it is logged only.
                MachineLocalPreferenceManager.Instance.LastHeartbeat = DateTime.Now;
                try
                {
                    await WcfClient.Instance.SendOMHeartBeatScreen(MachineLocalPreferenceManager.Instance.MachineName, null);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error in sending heartbeat " + e.Message);
                    LogManager.Instance.Log("Error in sending heartbeat " + e.Message, Android.Util.LogPriority.Error);
                }
            }
        }

        /// <summary>
        /// Captures every screen into one bitmap the size of the virtual desktop. Returns JPEG
        /// bytes at quality 85, or null on failure.
        /// </summary>
        public static byte[] CaptureScreen(string filePath, bool resize = false)
        {
            try
            {

                // Screens left of or above the primary have negative bounds. The minimum X and Y
                // are used to shift every screen into the non-negative bitmap.
                int minX = 0;
                int minY = 0;
                int width = 600;
                int height = 600;
                foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
                {

                    //find min X & Y out of all screens
                    if (screen.Bounds.X < minX)
                        minX = screen.Bounds.X;
                    if (screen.Bounds.Y < minY)
                        minY = screen.Bounds.Y;

                    //set with with of last screen
                    width = screen.Bounds.Width;
                    height = screen.Bounds.Height;
                }

                int virtualScreenWidth = System.Windows.Forms.SystemInformation.VirtualScreen.Width;
                int virtualScreenHeight = System.Windows.Forms.SystemInformation.VirtualScreen.Height;

                using (Bitmap bitmap = new Bitmap(virtualScreenWidth, virtualScreenHeight))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
                        {
                            // Each screen is copied to its own bounds offset by the minimum. For
                            // example, a screen at X=-1920 with minX=-1920 lands at X=0.
                            g.CopyFromScreen(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.X - minX, screen.Bounds.Y - minY, screen.Bounds.Size);
                        }
                    }
                    if (resize)
                    {
                        // Resize keeps the virtual desktop's aspect ratio using the last screen's
                        // long side. A 3840x1080 desktop with a 1920-wide last screen gives
                        // 1920x540.
                        if(System.Windows.Forms.SystemInformation.VirtualScreen.Width > System.Windows.Forms.SystemInformation.VirtualScreen.Height)
                            height = (int)((width * 1.0) * System.Windows.Forms.SystemInformation.VirtualScreen.Height / System.Windows.Forms.SystemInformation.VirtualScreen.Width);
                        else
                            width = (int)((height * 1.0) * System.Windows.Forms.SystemInformation.VirtualScreen.Width / System.Windows.Forms.SystemInformation.VirtualScreen.Height);
                    }
                    else
                    {
                        width = System.Windows.Forms.SystemInformation.VirtualScreen.Width;
                        height = System.Windows.Forms.SystemInformation.VirtualScreen.Height;
                    }
                    
                    Bitmap resizedBitmap = JpegUtility.ResizeImage(bitmap, width, height);
                    byte[] jpegData = JpegUtility.GetJpegData(resizedBitmap, 85);

                    if (jpegData != null)
                    {
                        return jpegData;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                LogManager.Instance.Log(e.Message, Android.Util.LogPriority.Error);
            }
            return null;
        }

        /// <summary>
        /// Resets all playback state. Queues are emptied before downloads are cancelled, and the
        /// empty media plan is written before routine services and SolveTra widgets stop.
        /// </summary>
        public static void ClearAllRunningTasksAndPreviousQueue()
        {
            PlayerApp.Instance.MediaQueue.Clear();
            PlayerApp.Instance.ScreenDesigns.Clear();
            PlayerApp.Instance.MediaToBeDownloaded.Clear();
            PlayerApp.Instance.SolveTraMediaToBeDownloaded.Clear();
            PlayerApp.Instance.CurrentMediaInfo = null;

            //stop any any scheduled downloads
            Downloader.Instance.CancelAllDownloads();
            MediaDownloadService.Instance.IsMediaDownloadInProgress = false;

            // Writing an empty list persists an empty media plan, so no stale plan is reloaded.
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_MEDIA_PLAN, new List<MediaInfo>(), false);

            RoutineServicesManager.Instance.StopRoutineServices();
            SolveTraWidgetManager.Instance.DismissAllSolveTraWidgetPlaying(true);
            SolveTraWidgetManager.Instance.SolveTraPlayersSettings.Clear();
            PlayerApp.Instance.SolveTraMediaToBeDownloaded.Clear();
            PlayerApp.Instance.ScreenDesigns.Clear();
        }

        /// <summary>
        /// If content ratio is lesser than the screen resolution, apply the player scaling ratio
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Size SetPlayerWidthAndHeightViaChannelTargetRes(Size size)
        {
            double width = size.Width;
            double height = size.Height;

            double maxHeight, maxWidth;

            DorreZo.Models.ResponseData.PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();

            if (playerConfig == null)
                return new Size();

            //default to HDTV(1920x1080)
            if (playerConfig.ChannelTargetWidth > 0 && playerConfig.ChannelTargetHeight > 0)
            {
                maxWidth = playerConfig.ChannelTargetWidth;
                maxHeight = playerConfig.ChannelTargetHeight;
            }
            else
            {
                if (height > width)
                {
                    maxHeight = 1920;
                    maxWidth = 1080;
                }
                else
                {
                    maxHeight = 1080;
                    maxWidth = 1920;
                }

            }

            double newWidth;
            double newHeight;

            // The dimension matching the target's longer side is taken from size, and the other is
            // derived from the ratio. A square target gives a square of the current height.
            if (maxHeight > maxWidth) //tall
            {
                newHeight = height;
                newWidth = newHeight * (maxWidth / maxHeight);
            }
            else if (maxHeight < maxWidth) //wide
            {
                newWidth = width;
                newHeight = newWidth * (maxHeight / maxWidth);
            }
            else
            {
                newHeight = height;
                newWidth = height;
            }
            
            //override size
            if (size.Width > size.Height)
            {
                if (newHeight > size.Height)
                {
                    newHeight = size.Height;
                    newWidth = newHeight * (maxWidth / maxHeight);
                }
            }
            else 
            {
                if (newWidth > size.Width)
                {
                    newWidth = size.Width;
                    newHeight = newWidth * (maxHeight / maxWidth);
                }
            }

            PlayerApp.Instance.PlayerWidthByChannelTargetRes = newWidth;
            PlayerApp.Instance.PlayerHeightByChannelTargetRes = newHeight;

            Trace.WriteLine(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>playerview width: " + newWidth.ToString() + " playerview height: " + newHeight.ToString() + " app width: " + size.Width.ToString() + " app height: " + size.Height.ToString());
            LogManager.Instance.Log("playerview width: " + newWidth.ToString() + " playerview height: " + newHeight.ToString() + " app width: " + size.Width.ToString() + " app height: " + size.Height.ToString(), Android.Util.LogPriority.Info);

            // Fractions are truncated, so 607.5 becomes 607.
            return new Size((int)newWidth, (int)newHeight);
        }

        public static bool IsPlayerPosAndDimenChanged()
        {

            return false;
        }

        /// <summary>
        /// Only these keys are handled while the screensaver countdown is shown; every other key
        /// returns false.
        /// </summary>
        public static bool IsThisKeyAllowedOnScreenSaverCountScreen(Key keyPressed)
        {
            bool isAllowed = false;

            switch (keyPressed)
            {
                case Key.Escape:
                case Key.D0:                    
                case Key.D1:
                case Key.D3:
                case Key.C:                                   
                case Key.H:
                case Key.I:
                case Key.M:
                case Key.Q:
                case Key.S:
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad3:
                    isAllowed = true;
                    break;
            }

            
            return isAllowed;
        }

        /// <summary>
        /// The listener is kept in a static field, so it lives for the whole process.
        /// </summary>
        public static void SetupTraceListener()
        {
            _listener = new DBTraceListener(string.Empty);
            Trace.Listeners.Add(_listener);
        }

        private static DBTraceListener _listener;

        /// <summary>
        /// True only when version1 is strictly greater. Equal versions return false, and malformed
        /// strings such as "1" or null are logged and return false.
        /// </summary>
        public static bool IsVersionGreater(string version1, string version2)
        {
            try
            {
                Version v1 = new Version(version1);
                Version v2 = new Version(version2);

                var cmp = v1.CompareTo(v2);
                if (cmp > 0)
                    return true;

                return false;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in comparing versions:: " + e.Message);
                LogManager.Instance.Log("Error in comparing versions:: " + e.Message, Android.Util.LogPriority.Error);
                return false;
            }

        }
    }
}
