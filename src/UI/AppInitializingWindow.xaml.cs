using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Player.Manager;
using DorreZo.PopUpWindow;
using DorreZo.ScreenSaver;
using DorreZo.Service;
using DorreZo.UI.Player;
using DorreZo.Utils;
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DorreZo.UI
{
    /// <summary>
    /// Interaction logic for AppInitializingWindow.xaml
    /// </summary>
    public partial class AppInitializingWindow : UserControl
    {
        /// <summary>
        /// The countdown starts at 10 and the timer ticks once per second, so screensaver mode
        /// begins about 10 seconds after the counter screen is shown.
        /// </summary>
        private DispatcherTimer _screenSaverCounterTimer = new DispatcherTimer();
        private EventHandler _screenSaverCounterHandler;
        private int _screenSaverCounter = 10;
        /// <summary>
        /// With isScreenSaverLoadText set, the control shows the countdown. Otherwise it shows the
        /// app version followed by the machine name, or just the version when the name is empty.
        /// </summary>
        public AppInitializingWindow(bool isScreenSaverLoadText = false)
        { 
            InitializeComponent();

            try
            {
              double h =  AppRootContainer.Instance.ActualHeight;

                if (isScreenSaverLoadText)
                {
                    DisplayScreenSaverCounterScreen();                    
                }
                else
                {
                    AppLoadingTextLayout.Visibility = System.Windows.Visibility.Visible;
                    ScreenSaverLoadingTextLayout.Visibility = System.Windows.Visibility.Collapsed;

                    txtApplication.Text = PlayerApp.Instance.AppVersion + " " + (string.IsNullOrEmpty(MachineUtils.MachineName) ? "" : MachineUtils.MachineName);
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("Error in AppInitializingWindow: " + e.Message);
                LogManager.Instance.Log("Error in AppInitializingWindow: " + e.Message, Android.Util.LogPriority.Error);
            }


            try
            {
                // NetworkChange is a static event. The handler stays registered, and keeps this
                // control reachable, for as long as it is not removed.
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkAvailabilityChanged);
            }
            catch(Exception e)
            {
                Trace.WriteLine("Error in registering network availability chnaged event: " + e.Message);
                LogManager.Instance.Log("Error in registering network availability chnaged event: " + e.Message, Android.Util.LogPriority.Error);
            }

        }

        

        #region Events

        /// <summary>
        /// If connectivity is up, then set force launcher check to true
        /// Start the player.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    if (args.IsAvailable)
                    {
                        // Restarting the player is scheduled through the root container with an
                        // argument of 2, rather than run directly from this event.
                        AppRootContainer.Instance.ScheduleExecuteProcessDispatcherTimer(new EventHandler((e, f) =>
                        {
                            AppRootContainer.Instance.StopDispatcherTimerIfAny();
                            AppRootContainer.Instance.StartPlayer(null, false, true);
                        }), 2);


                    }
                }
                // Interface states are written to the console for diagnostics only.
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    Console.WriteLine("   {0} is {1}", networkInterface.Name,
                                        networkInterface.OperationalStatus);
                }
                }
            catch(Exception e)
            {
                Trace.WriteLine("Error in NetworkAvailabilityChanged: " + e.Message);
                LogManager.Instance.Log("Error in NetworkAvailabilityChanged: " + e.Message, Android.Util.LogPriority.Error);
            }                
        }

        /// <summary>
        /// Hides the loading text and shows the countdown text instead.
        /// </summary>
        public void DisplayScreenSaverCounterScreen()
        {
            AppLoadingTextLayout.Visibility = System.Windows.Visibility.Collapsed;
            ScreenSaverLoadingTextLayout.Visibility = System.Windows.Visibility.Visible;

            // Closing first removes any earlier tick handler and resets the counter to 10, so
            // repeated calls never stack handlers or speed up the countdown.
            CloseScreenSaverCounterTimer();
            _screenSaverCounterHandler = new EventHandler((sender, e) =>
            {
                _screenSaverCounter--;
                // At zero, the player is disposed before the screensaver starts; popups are then
                // dismissed and the player is minimized.
                if (_screenSaverCounter <= 0)
                {
                    CloseScreenSaverCounterTimer();
                    if (PlayerActivity.Instance != null)
                        PlayerActivity.Instance.Dispose();

                    ScreenSaverManager.Instance.StartScreenSaver();
                    BasePopUp.Instance.JustDismiss();
                    ScreenSaverManager.Instance.IsPlayerRunning = false;
                    PlayerApp.Instance.MinimizePlayer();
                }
                else
                {
                    ScreenSaverLoadingText.Text = string.Format("Configured for Screensaver mode. Will stop in {0}", _screenSaverCounter);
                }
            });

            _screenSaverCounterTimer.Tick += _screenSaverCounterHandler;
            _screenSaverCounterTimer.Interval = TimeSpan.FromSeconds(1);
            _screenSaverCounterTimer.Start();
        }

        /// <summary>
        /// Stops and unhooks the timer only when a handler is attached. It always clears the text,
        /// disposes a started screensaver and resets the counter.
        /// </summary>
        public void CloseScreenSaverCounterTimer()
        {
            if (_screenSaverCounterHandler != null)
            {
                _screenSaverCounterTimer.Tick -= _screenSaverCounterHandler;
                _screenSaverCounterTimer.Stop();
                _screenSaverCounterHandler = null;
            }         
            
            ScreenSaverLoadingText.Text = "";

            if (ScreenSaverManager.Instance.IsStarted)
            {
                ScreenSaverManager.Instance.Dispose();
            }

            ResetScreenSaverCounter();
        }

        public void ResetScreenSaverCounter()
        {
            _screenSaverCounter = 10;
        }

        


        #endregion
    }
}
