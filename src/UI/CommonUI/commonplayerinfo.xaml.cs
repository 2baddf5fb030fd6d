/*
 * Fills a player information panel at construction with machine name, location, customer, model
 * and app version, IP with connection type, channel name and today's service hours. A one-second
 * DispatcherTimer then keeps a date-and-time clock current; the other fields keep their
 * construction values. StopClock stops the timer and nulls it, so later calls do nothing.
 */
using DorreZo.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DorreZo.UI.CommonUI
{
    /// <summary>
    /// Interaction logic for CommonPlayerInfo.xaml
    /// </summary>
    public partial class CommonPlayerInfo : UserControl
    {

        private DispatcherTimer Timer = new DispatcherTimer();

        public CommonPlayerInfo()
        {
            InitializeComponent();
            MachineName.Text = MachineUtils.MachineName;
            Models.ResponseData.MachineLocation machineLocation = FileUtils.Instance.GetMachineLocation();
            if (machineLocation != null)
            {
                // The name and address are joined by a comma, so "Mall" and "Main St 1" give
                // "Mall, Main St 1", and an empty name gives ", Main St 1".
                LocationNameAddress.Text = (string.IsNullOrEmpty(machineLocation.LocationName) ? "" : machineLocation.LocationName ) + ", " + Utility.GetLocationAddress(machineLocation);
                CustomerName.Text = machineLocation.CustomerName;
            }


            ModelAppVersion.Text = MachineUtils.MachineModel + " - " + PlayerApp.Instance.AppVersion;
            Clock.Text = string.Format("{0:dd:MM:yy HH:mm:ss}", DateTime.Now);

            // - add timer
            Timer.Tick += new EventHandler(UpdateClock);
            Timer.Interval = new TimeSpan(0, 0, 1);
            Timer.Start();

            string ip = NetworkUtils.MachineIP;
            // An empty IP leaves the field blank; otherwise a suffix is appended, "(WLAN)" when on
            // Wi-Fi and "(LAN)" otherwise.
            MachineIP.Text = string.IsNullOrEmpty(ip) ?  "" : ip + ( NetworkUtils.IsOnWifi ? " (WLAN)" : " (LAN)");

            Models.ResponseData.PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();

            // The channel is shown only when a config with a non-null name is loaded; the text
            // itself comes from a second GetPlayerConfig call.
            if (playerConfig != null && playerConfig.ChannelName != null)
                ChannelName.Text = FileUtils.Instance.GetPlayerConfig().ChannelName;

            Models.ResponseData.LocationServiceHours locationSHR = FileUtils.Instance.GetLocationServiceHour();
            // The service hour line appears only when service hours are stored; today's value
            // comes from DateUtils.GetTodaySHR.
            if (locationSHR != null)
                SHR.Text = "Service Hour : " + DateUtils.GetTodaySHR(locationSHR);
        }

        public void StopClock()
        {
            if(Timer != null)
            {
                Timer.Stop();
                Timer = null;
            }
        }

        private void UpdateClock(object sender ,object e)
        {
            Clock.Text = string.Format("{0:dd:MM:yy HH:mm:ss}", DateTime.Now);
        }
    }
}
