using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.Service;
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace DorreZo.Utils
{
    /// <summary>
    /// Singleton holding the app's settings from App.config and the state the player, services
    /// and screens share while the app runs.
    /// </summary>
    public class PlayerApp
    {
        private static PlayerApp _instance;

        public static PlayerApp Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PlayerApp();
                }
                return _instance;
            }
        }

        #region Settings (App.config appSettings)
        public static readonly string AuthKey = ConfigurationManager.AppSettings["AuthKey"];
        public static readonly string WCF_BASE_URL = ConfigurationManager.AppSettings["WCF_BASE_URL"];
        public static readonly string SERVICE_BASE_URL = ConfigurationManager.AppSettings["SERVICE_BASE_URL"];
        public static readonly string B2CTenantID = ConfigurationManager.AppSettings["B2CTenantID"];
        public static readonly string B2CClientAppID = ConfigurationManager.AppSettings["B2CClientAppID"];
        public static readonly string B2BClientAppID = ConfigurationManager.AppSettings["B2BClientAppID"];
        public static readonly string B2BAuthority = ConfigurationManager.AppSettings["B2BAuthority"];
        public static readonly string B2CAuthority = ConfigurationManager.AppSettings["B2CAuthority"];
        public static readonly string MSGraphURL = ConfigurationManager.AppSettings["MSGraphURL"];
        #endregion

        /// <summary>
        /// The media folder (FileUtils.MediaDirectory) without a trailing separator; callers
        /// append "\" and the file name.
        /// </summary>
        public static string MEDIA_GARVEVIO_FOLDER_PATH => FileUtils.Instance.MediaDirectory.FullName;

        public bool IsFirstRun { get; set; }
        public bool IsSleepStatusReported { get; set; }
        public bool IsAppGettingAutoMaximize { get; set; }
        public bool IsAppGettingAutoMinimized { get; set; }

        public System.Drawing.Size AppWindowSize { get; set; }
        public double AppWindowLocationX { get; set; }
        public double AppWindowLocationY { get; set; }
        public double PlayerWidthByChannelTargetRes { get; set; }
        public double PlayerHeightByChannelTargetRes { get; set; }

        public List<MediaInfo> MediaQueue { get; } = new List<MediaInfo>();
        public Queue<MediaInfo> MediaToBeDownloaded { get; } = new Queue<MediaInfo>();
        public Queue<MediaInfo> SolveTraMediaToBeDownloaded { get; } = new Queue<MediaInfo>();
        public List<ScreenDesign> ScreenDesigns { get; } = new List<ScreenDesign>();

        public int CurrentPlayIndex { get; set; }

        /// <summary>
        /// Returns the index before the increment and advances CurrentPlayIndex by one; each read
        /// has a side effect, so a debugger watch or a second read skips an item. Example: index 3
        /// returns 3 and leaves 4.
        /// </summary>
        public int GetAndIncrementPlayIndex
        {
            get
            {
                CurrentPlayIndex = CurrentPlayIndex + 1;
                return CurrentPlayIndex - 1;
            }
        }

        /// <summary>
        /// Steps CurrentPlayIndex back by one and returns the new value; reading it at index 0
        /// yields -1, and nothing here bounds it against MediaQueue.
        /// </summary>
        public int DecrementAndGetPlayIndex
        {
            get
            {
                var newValue = CurrentPlayIndex - 1;
                CurrentPlayIndex = newValue;
                return newValue;
            }
        }

        public bool IsMediaPlanUrgentChange { get; set; }

        /// <summary>
        /// True while the SignalR hub connection kept by SignalRService is connected.
        /// </summary>
        public bool IsOMNIHubConnect
        {
            get
            {
                HubConnection connection = SignalRService.Instance.HubConnection;
                return connection != null && connection.State == ConnectionState.Connected;
            }
        }

        public bool IsPreviouslyNetworkRecoveryPerformed { get; set; }
        /// <summary>
        /// True until NetworkRecoveryManager has made the first check of this run.
        /// </summary>
        public bool IsFirstNetworkRecoveryCheck { get; set; } = true;
        public int NWStatusCheckMinutesElapsed { get; set; }

        /// <summary>
        /// Advances NWStatusCheckMinutesElapsed by one and returns the new value; each read has a
        /// side effect.
        /// </summary>
        public int IncrementAndGetNWStatusCheckMinutesElapsed
        {
            get
            {
                NWStatusCheckMinutesElapsed = NWStatusCheckMinutesElapsed + 1;
                return NWStatusCheckMinutesElapsed;
            }
        }

        public string LocalWidgetData { get; set; }
        public string CurrentDownloadingMediaFileName { get; set; }
        public WeatherDataInfo WeatherDataInfo { get; set; }

        /// <summary>
        /// Kept in the played-status file of the archive folder: each read returns a new list from
        /// the file (empty when there is none), so a change is kept only when the list is assigned
        /// back.
        /// </summary>
        public List<MediaFileStatus> LastMediaPlayedStatusList
        {
            get { return FileUtils.Instance.GetLastMediaPlayedStatusList() ?? new List<MediaFileStatus>(); }
            set { FileUtils.Instance.WriteFile(FileUtils.FILENAME_MEDIA_FILES_PLAYED_STATUS, value); }
        }

        public bool IsLiveOverride => MachineLocalPreferenceManager.Instance.IsLiveOverride;

        /// <summary>
        /// "v." followed by the assembly version, e.g. "v.1.0.0.0".
        /// </summary>
        public string AppVersion => "v." + Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public SelectedMonitor SelectedMonitor { get; set; }
        public MediaInfo CurrentMediaInfo { get; set; }

        /// <summary>
        /// The channel name of the saved player config; empty when none is saved.
        /// </summary>
        public string PlayerChannel
        {
            get
            {
                PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
                return playerConfig != null ? playerConfig.ChannelName : "";
            }
        }

        public bool AudioMediaPlanLoading { get; set; }
        public bool IsSelectedPBFromTouchMenuUIPlaying { get; set; }
        public bool IsShowReelStartedPlaying { get; set; }
        public bool IsFryAudioChannel { get; set; }
        public bool IsPlayingAudio { get; set; }
        public bool IsPlayblockPlayButtonJustClicked { get; }

        /// <summary>
        /// True when the saved player config is for a touch channel; false when none is saved.
        /// </summary>
        public bool IsChannelTouchType()
        {
            PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
            return playerConfig != null && playerConfig.IsTouch;
        }

        /// <summary>
        /// Puts the main window into full screen: no border, not resizable, maximized.
        /// </summary>
        public void Init()
        {
            AppRootContainer window = AppRootContainer.Instance;
            window.WindowState = WindowState.Maximized;
            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = ResizeMode.NoResize;
        }

        /// <summary>
        /// Starts a new instance of the program and shuts this one down on the UI thread.
        /// </summary>
        public void RestartApp()
        {
            Trace.WriteLine("Restarting the app");
            LogManager.Instance.Log("Restarting the app", 1);
            Process.Start(Assembly.GetExecutingAssembly().Location);
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }

        /// <summary>
        /// The flags are set first, so that the next activation of the window maximizes it and
        /// starts the player (AppRootContainer's Activated handler).
        /// </summary>
        public void MinimizePlayer()
        {
            IsAppGettingAutoMaximize = false;
            IsAppGettingAutoMinimized = true;
            Application.Current.Dispatcher.Invoke(() => { Application.Current.MainWindow.WindowState = WindowState.Minimized; });
        }

        /// <summary>
        /// IsAppGettingAutoMaximize is set first, so that the activation this causes does not
        /// start the player a second time; the next MinimizePlayer clears it.
        /// </summary>
        public void MaximizePlayer()
        {
            IsAppGettingAutoMaximize = true;
            Application.Current.Dispatcher.Invoke(() => { Application.Current.MainWindow.WindowState = WindowState.Maximized; });
        }
    }
}
