/*
 * Shows a network-state banner in the app's root container and runs one shared DispatcherTimer
 * that either hides the banner after 15 seconds or counts down to an app restart.
 * ShowNetworkStatus maps a status string to text, colour and icon, and DisplayNetworkStatus
 * applies them on the UI dispatcher. The two timer methods share _DispatcherTimer and
 * _EventHandler, and each calls CloseCurrentDispatcherIfAny before attaching its own handler, so
 * an earlier schedule stops when a new one starts.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.UI.Player;
using DorreZo.Utils;

namespace DorreZo.UI.CommonUI
{
    /// <summary>
    /// Interaction logic for NetworkStatusUI.xaml
    /// </summary>
    public partial class NetworkStatusUI : UserControl, INetworkRecovery
    {
        /// <summary>
        /// Created by the timer methods when null and set back to null when closed; the same field
        /// drives both the dismiss and the countdown.
        /// </summary>
        private DispatcherTimer _DispatcherTimer;
        /// <summary>
        /// The handler currently attached to _DispatcherTimer, kept so it can be detached again.
        /// </summary>
        private EventHandler _EventHandler;
        public NetworkStatusUI()
        {
            InitializeComponent();
            // Registers this control with the recovery manager as an INetworkRecovery listener.
            NetworkRecoveryManager.Instance.SubscribeNetworkRecoveryManager(this);
        }

        public void ShowNetworkStatus(string networkStatus, int timeout = 0)
        {
            try
            {
                var locationServiceHour = FileUtils.Instance.GetLocationServiceHour();
                // Without location service hours nothing is shown at all, not even the No Network
                // banner.
                if (locationServiceHour == null)
                {
                    Trace.WriteLine("No location service found");
                    return;
                }
                switch (networkStatus)
                {
                    // Inside service hours the widgets are cleared and a 10-second countdown
                    // banner runs before the restart; outside them the app restarts at once.
                    case "Network Recovery Reboot":
                        if (DateUtils.IsWithinServiceHours(locationServiceHour))
                        {
                            PlayerActivity.Instance.ClearWidgets();
                            DisplayNetworkStatus("Network Recovery Reboot", "#00a8f3", NetworkUtils.IsOnWifi ? "ic_wifi_blue.png" : "ic_lan_blue.png", false, 10);
                        }
                        else
                        {
                            PlayerApp.Instance.RestartApp();
                        }
                        break;
                    // Connected banners appear only within service hours and use the default
                    // 15-second auto-dismiss.
                    case "Network Connected!":
                        if (DateUtils.IsWithinServiceHours(locationServiceHour))
                        {
                            DisplayNetworkStatus("Network Connected!", "#34D33B", NetworkUtils.IsOnWifi ? "ic_wifi_green.png" : "ic_lan_green.png");
                        }
                        break;
                    case "Network re-connected!":
                        if (DateUtils.IsWithinServiceHours(locationServiceHour))
                        {
                            DisplayNetworkStatus("Network re-connected!", "#34D33B", NetworkUtils.IsOnWifi ? "ic_wifi_green.png" : "ic_lan_green.png");
                        }
                        break;
                    // No Network is shown at any hour and stays up until another status replaces
                    // it.
                    case "No Network!":
                        DisplayNetworkStatus("No Network!", "#ec1c24", NetworkUtils.IsOnWifi ? "ic_wifi_red.png" : "ic_lan_red.png", false);
                        break;
                    default:
                        Trace.WriteLine("Network status is not recoginized");
                        break;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in ShowNetworkStatus: " + e.Message);
            }
        }

        private void DisplayNetworkStatus(string networkStatusText, string networkStatusTextColor, string networkStatusIconName, bool isNetworkStatusAutoDismiss = true, int rebootCountDown = 0)
        {
            // BeginInvoke queues the work on the UI thread, so a caller on any thread returns
            // before the banner changes.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    AppRootContainer.Instance.ShowNetworkStatusToast();
                    // The colour string is parsed as a hex colour such as #34D33B, and the icon
                    // name's colour suffix matches it.
                    NetworkStatusText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(networkStatusTextColor));
                    NetworkStatusText.Text = networkStatusText;
                    NetworkStatusIcon.Source = Utility.GetImageFromName(networkStatusIconName);
                    if (isNetworkStatusAutoDismiss)
                    {
                        ScheduleDismissNetworkStatusUI();
                    }
                    else
                    {
                        // A banner that stays up cancels an earlier banner's dismiss timer.
                        CloseCurrentDispatcherIfAny();
                        if (rebootCountDown > 0)
                        {
                            RunNetworkRecoveryRebootCountDown(rebootCountDown, networkStatusText);
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error in displaying network status: " + e.Message);
                }
            }));
        }

        private void RunNetworkRecoveryRebootCountDown(int rebootCountDown, string networkStatusText)
        {
            CloseCurrentDispatcherIfAny();
            // Each tick writes the remaining seconds and then decrements the captured count;
            // starting from 10 the text reads 10 sec down to 1 sec, and the eleventh tick closes
            // the timer and restarts the app.
            _EventHandler = (e, f) =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        if (rebootCountDown > 0)
                        {
                            NetworkStatusText.Text = string.Format(networkStatusText + " {0} sec", rebootCountDown--);
                        }
                        else
                        {
                            CloseCurrentDispatcherIfAny();
                            PlayerApp.Instance.RestartApp();
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("Error in running network recovery reboot count down: " + e.Message);
                        LogManager.Instance.Log("Error in running network recovery reboot count down: " + e.Message, LogFile.ERROR_LOG);
                    }
                }));
            };
            if (_DispatcherTimer == null)
            {
                _DispatcherTimer = new DispatcherTimer();
            }
            _DispatcherTimer.Tick += _EventHandler;
            // One-second interval, so the countdown advances once per second.
            _DispatcherTimer.Interval = TimeSpan.FromSeconds(1);
            _DispatcherTimer.Start();
        }

        private void ScheduleDismissNetworkStatusUI()
        {
            CloseCurrentDispatcherIfAny();
            // The handler closes the timer before hiding the toast, so the 15-second dismiss fires
            // once rather than repeating.
            _EventHandler = (e, f) =>
            {
                CloseCurrentDispatcherIfAny();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    AppRootContainer.Instance.HideNetworkStatusToast();
                }));
            };
            if (_DispatcherTimer == null)
            {
                _DispatcherTimer = new DispatcherTimer();
            }
            _DispatcherTimer.Tick += _EventHandler;
            _DispatcherTimer.Interval = TimeSpan.FromSeconds(15);
            _DispatcherTimer.Start();
        }

        private void CloseCurrentDispatcherIfAny()
        {
            try
            {
                // Detaching the handler, stopping and nulling the timer lets the next schedule
                // start from a fresh timer carrying only its own handler.
                if (_DispatcherTimer != null)
                {
                    _DispatcherTimer.Tick -= _EventHandler;
                    _DispatcherTimer.Stop();
                    _DispatcherTimer = null;
                }
                if (_EventHandler != null)
                {
                    _EventHandler = null;
                }
            }
            catch (Exception e)
            {
                // Failures here are only traced and logged, never rethrown.
                Trace.WriteLine("Error in closing current nw status show timer to play: " + e.Message);
                LogManager.Instance.Log("Error in closing current nw status show timer to play: " + e.Message, LogFile.ERROR_LOG);
            }
        }
    }
}
