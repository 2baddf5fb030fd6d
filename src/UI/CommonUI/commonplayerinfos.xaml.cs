/*
 * Fills a player information panel at construction with machine name, location, customer, model
 * and version, IP with connection type and channel name. A one-minute DispatcherTimer refreshes a
 * clock showing hours, minutes and date; no other field changes afterwards. StopClock stops and
 * nulls the timer, so repeat calls do nothing.
 */
using DorreZo.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DorreZo.UI.CommonUI
{
    /// <summary>
    /// Interaction logic for CommonPlayerInfos.xaml
    /// </summary>
    public partial class CommonPlayerInfos : UserControl
    {

        private DispatcherTimer Timer = new DispatcherTimer();

        public CommonPlayerInfos()
        {
            InitializeComponent();
            MachineName.Text = MachineUtils.MachineName;
            Models.ResponseData.MachineLocation machineLocation = FileUtils.Instance.GetMachineLocation();
            if (machineLocation != null)
            {
                // An empty location name still leaves the leading comma, giving ", " followed by
                // the address.
                LocationNameAddress.Text = (string.IsNullOrEmpty(machineLocation.LocationName) ? "" : machineLocation.LocationName ) + ", " + Utility.GetLocationAddress(machineLocation);
                CustomerName.Text = machineLocation.CustomerName;
            }

            // The literal "v.debug" follows the version with no space between them, giving "model
            // - <version>v.debug".
            ModelAppVersion.Text = MachineUtils.MachineModel + " - " + PlayerApp.Instance.AppVersion + "v.debug";
            Clock.Text = string.Format("{0:HH:mm dd:MM:yy}", DateTime.Now);

            // - add timer
            Timer.Tick += new EventHandler(UpdateClock);
            // The interval is one minute, and a tick can land late in a minute, so the shown
            // minute can trail the real one by up to a minute.
            Timer.Interval = new TimeSpan(0, 1, 0);
            Timer.Start();

            string ip = NetworkUtils.MachineIP;
            MachineIP.Text = string.IsNullOrEmpty(ip) ?  "" : ip + ( NetworkUtils.IsOnWifi ? " (WLAN)" : " (LAN)");

            Models.ResponseData.PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();

            // The channel is shown only when a config with a non-null name exists, and the text is
            // read through a second GetPlayerConfig call.
            if (playerConfig != null && playerConfig.ChannelName != null)
                ChannelName.Text = FileUtils.Instance.GetPlayerConfig().ChannelName;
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
            Clock.Text = string.Format("{0:HH:mm dd:MM:yy}", DateTime.Now);
        }
    }
}
