/*
 * Runs the player surface. It reads the stored media plan and keeps the shared PlayerApp media
 * queue topped up. For each queued item it builds a viewer control chosen by media type, then
 * moves on when the viewer reports completion through the IMediaPlayState callbacks. The
 * constructor starts playback through CheckMediaPlan, which reaches PlayNextMedia. From then on
 * OnComplete and the 100 ms retries of PlayNextMediaAfter keep the loop going, and a back-off
 * observer timer re-checks the plan until PlayNextMedia is first reached. Message screens and
 * viewers share the first child slot of PlayerContainer, and widget designs and SolveTra widgets
 * are refreshed once a view reports that it has rendered. On touch-type channels, user interaction
 * and a screensaver-timeout timer switch between the touch menu playblock, a playblock the user
 * selected and the show-reel playblock.
 */
using CefSharp.Wpf;
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.Player.Manager;
using DorreZo.ScreenSaver;
using DorreZo.UI.MessageScreens;
using DorreZo.UI.Player.AudioPlayerUI;
using DorreZo.UI.Player.VideoPlayerUI;
using DorreZo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace DorreZo.UI.Player
{
    /// <summary>
    /// Interaction logic for PlayerActivity.xaml
    /// </summary> 
    public partial class PlayerActivity : UserControl, IMediaPlayState, IDisposable, IBaseMedia
    {
        /// <summary>
        /// Exposes the XAML grid. Child 0 holds the current media view or message screen, and
        /// ClearWidgets and RefreshWidgets treat any child at index 1 as the widget layer.
        /// </summary>
        public Grid PlayerRootContainer 
        { 
            get 
            {
                return PlayerContainer;
            }
        }

        /// <summary>
        /// Control most recently placed into PlayerContainer. UpdatePlayerViewSizeByTargetRes reads
        /// it to tell a message screen, which fills the whole given size, from a media viewer,
        /// which is sized to the channel target resolution.
        /// </summary>
        private UserControl _lastMediaViewControl;
        /// <summary>
        /// PlayNextMedia sets this to a new viewer before that viewer has rendered, so for a short
        /// time it can name a control that is not yet in PlayerContainer.
        /// AddMediaFrameToPlayerContainer sets it again when the control is actually inserted.
        /// </summary>
        public UserControl MediaViewControl { get; private set; }

        /// <summary>
        /// The same dictionary instance goes to MediaPlanUtils.GeneratePlayList from both
        /// GetFilesCount and FillMediaQueue. Whatever that call keeps in it therefore lasts across
        /// calls for the life of this control.
        /// </summary>
        private readonly Dictionary<long, int> _mOffsets = new Dictionary<long, int>();
        /// <summary>
        /// When true, and the config has ContentType "A" with streaming off, FillMediaQueue clears
        /// the queue once and then resets this flag.
        /// </summary>
        private bool _isRefreshList = false;
        private MediaInfo _mediaInfo;
        /// <summary>
        /// Set when a viewer is started in PlayNextMedia and cleared by the completion paths. While
        /// it is true, CheckMediaPlan returns at once and ShowDownloadingMessageScreen adds
        /// nothing.
        /// </summary>
        private bool _isPlaying;
        /// <summary>
        /// Counts PlayNextMedia attempts since an item last started or the no-valid-content screen
        /// was shown. It is bounded by the generated playlist size.
        /// </summary>
        private int _playNextMediaCounter;

        private System.EventHandler _playNextMediaEventHandler;
        /// <summary>
        /// Time of the last start, progress or completion callback from a viewer.
        /// </summary>
        private DateTime _lastPlayActivity = DateTime.Now;
        /// <summary>
        /// One-shot retry timer used by PlayNextMediaAfter. _playNextMediaEventHandler records its
        /// current subscription, so at most one retry is pending.
        /// </summary>
        private readonly DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();

        private System.EventHandler _completedMediaEventHandler;
        /// <summary>
        /// Not readonly: CloseCurrentMediaDispatcherIfAny sets it to null, and
        /// SchedulePlayNextMediaToPlay builds a new one when it finds null.
        /// </summary>
        private DispatcherTimer _completedMediaDispatcherTimer = new DispatcherTimer();

        private System.EventHandler _mediaAvailableToPlayObserverEventHandler;
        /// <summary>
        /// Re-arms itself on every tick with the next back-off interval and calls CheckMediaPlan.
        /// PlayNextMedia stops it.
        /// </summary>
        private readonly DispatcherTimer _mediaAvailableToPlayObserver = new DispatcherTimer();
        private int _counterIndex = 0;
        /// <summary>
        /// Back-off intervals in seconds for the observer. _counterIndex walks them in order and
        /// wraps to the start after the last one.
        /// </summary>
        private int[] _counterTimes = new int[] { 5, 10, 20, 30, 60 };

        /// <summary>
        /// Created on demand for each show-reel countdown and set back to null whenever the
        /// countdown is closed.
        /// </summary>
        private DispatcherTimer _showReelDispatcherTimer;
        private System.EventHandler _showReelEventHandler;

        /// <summary>
        /// Shared by the 500 ms position calculation and the 2 s SolveTra widget start. Both store
        /// their handler in _solvetraPlayEventHandler, so starting or stopping either one cancels a
        /// pending tick of the other.
        /// </summary>
        private readonly DispatcherTimer _solvetraPlayDispatcherTimer = new DispatcherTimer();
        private System.EventHandler _solvetraPlayEventHandler;

        /// <summary>
        /// Viewer of the item now playing. It is replaced on every PlayNextMedia call that reaches
        /// the type switch.
        /// </summary>
        private IMediaPlayer _iMediaPlayer;

        /// <summary>
        /// True while the next item started is the first of a touch menu playblock. Only that item
        /// schedules the show-reel countdown, and the flag is set back to true whenever the channel
        /// switches back to the touch menu playblock.
        /// </summary>
        private bool _isTouchMenuPBFirstFile = true;

        private SolveTraWidgetManager _solveTraWidgetManager;

        /// <summary>
        /// Single listener told about each new item. SubscribeICurrentMediaPlay replaces any
        /// earlier one.
        /// </summary>
        private ICurrentMediaPlay _iCurrentMediaPlay;

        /// <summary>
        /// Set by Dispose before it disposes the viewer. The next OnComplete then returns without
        /// starting another item and clears the flag.
        /// </summary>
        private bool _isPlayerGoingToBeClosed = false;

        /// <summary>
        /// Holds the most recently constructed player. ClearWidgets and RefreshWidgets go through
        /// it rather than through this.
        /// </summary>
        private static PlayerActivity _instance;
        public static PlayerActivity Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Sizes the view from the stored player config, marks any channel change as finished and
        /// publishes the instance. It then starts the back-off observer, tries to start playback,
        /// and leaves cleanup of old media files to the thread pool.
        /// </summary>
        public PlayerActivity(bool isClearMediaQue = false)
        {
            InitializeComponent();

            PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
            if (playerConfig != null)
            {
                // AutoDisplayOn2 passes an empty size, which makes
                // SetPlayerMediaViewSizeByChannelTargetRes take the window's actual size or the
                // device resolution.
                if (playerConfig.AutoDisplayOn2)
                    SetPlayerMediaViewSizeByChannelTargetRes(new System.Drawing.Size());
                else
                {
                    // The stored bounds are applied only when both width and height are positive.
                    // Otherwise the window keeps whatever size it already has.
                    if (Convert.ToInt32(playerConfig.PositionW) > 0 && Convert.ToInt32(playerConfig.PositionH) > 0)
                    {
                        UpdateAppWindowSize(new System.Drawing.Size(Convert.ToInt32(playerConfig.PositionW),
                            Convert.ToInt32(playerConfig.PositionH)),
                            Convert.ToInt32(playerConfig.PositionX),
                            Convert.ToInt32(playerConfig.PositionY));
                    }
                }
            }            

            CommandOperationManager._isChannelChangeInProgress = false;

            // This must be set before CheckMediaPlan: the out-of-service path reaches
            // ClearWidgets, which reads _instance.
            _instance = this;

            StartMediaAvailableToPlayObserver();
            
            CheckMediaPlan(isClearMediaQue);

            // Deletion runs off the UI thread so the constructor does not wait on file I/O. The
            // catch is kept inside the work item because an exception that escapes a thread-pool
            // callback ends the process.
            ThreadPool.QueueUserWorkItem(new WaitCallback((state) =>
            {
                try
                {
                    DeleteExpiredMediaFiles30DaysOld();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error in deleting the expired media files 30 days old in thread queue" + e.Message);
                    LogManager.Instance.Log("Error in deleting the expired media files 30 days old in thread queue" + e.Message, 1);
                }
            }));
        }

        /// <summary>
        /// Deletes files only when location service hours are configured and the current time falls
        /// inside them. With no hours configured, nothing is deleted.
        /// </summary>
        private void DeleteExpiredMediaFiles30DaysOld()
        {
            try
            {
                LocationServiceHours hours = FileUtils.Instance.GetLocationServiceHour();
                if (hours != null && DateUtils.IsWithinServiceHours(hours))
                {
                    FileUtils.Instance.DeleteExpiredMediaFiles30DaysOld();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in deleting the expired media files 30 days old " + e.Message);
                LogManager.Instance.Log("Error in deleting the expired media files 30 days old " + e.Message, 1);
            }
        }

        /// <summary>
        /// A call with only a size and a bool resolves here and places the window at 0,0.
        /// </summary>
        public void UpdateAppWindowSize(System.Drawing.Size size, bool isFullScreenMode = false)
        {
            UpdateAppWindowSize(size, 0, 0, isFullScreenMode);
        }

        /// <summary>
        /// Does nothing while a no-valid-content or downloading screen is up. Otherwise it restores
        /// the window to the normal state, applies size and position, and then resizes the player
        /// view to match.
        /// </summary>
        public void UpdateAppWindowSize(System.Drawing.Size size, int left = 0, int top = 0, bool isFullScreenMode = false)
        {
            try
            {
                if (IsMessageScreenShowing())
                {
                    Trace.WriteLine("No valid or Downloading screen is being displayed, no need to display widgets now");
                    LogManager.Instance.Log("No valid or Downloading screen is being displayed, no need to display widgets now", 1);
                    return;
                }

                var appRoot = AppRootContainer.Instance.ApplicationWindow;
                if (appRoot != null)
                {
                    // In full-screen mode the resize mode is left as it is, so no grip is added.
                    if (!isFullScreenMode) AppRootContainer.Instance.ResizeMode = ResizeMode.CanResizeWithGrip;
                    AppRootContainer.Instance.WindowState = WindowState.Normal;
                    appRoot.Width = size.Width;
                    appRoot.Height = size.Height;
                    appRoot.Left = left;
                    appRoot.Top = top;
                }
                // Cleared even when no application window exists, because InitializeSolveTra does
                // nothing while this flag is set.
                AppRootContainer.Instance.IsBeingResized = false;

                UpdatePlayerViewSizeByTargetRes(size, left, top);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Updating the app window size: " + e.Message);
                LogManager.Instance.Log("Updating the app window size: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Looks only at child 0 and only for NoValidContent or DownloadingContent. The other
        /// message screens, such as OutOfServiceHour or NoNetwork, give false here.
        /// </summary>
        private bool IsMessageScreenShowing()
        {
            return PlayerContainer.Children != null && PlayerContainer.Children.Count > 0 &&
                (PlayerContainer.Children[0] is NoValidContent || PlayerContainer.Children[0] is DownloadingContent);
        }

        /// <summary>
        /// Same guard as UpdateAppWindowSize, but the application window itself is left untouched.
        /// </summary>
        public void UpdatePlayerViewSize(System.Drawing.Size size, int left = 0, int top = 0)
        {
            try
            {
                if (IsMessageScreenShowing())
                {
                    Trace.WriteLine("No valid or Downloading screen is being displayed, no need to display widgets now");
                    LogManager.Instance.Log("No valid or Downloading screen is being displayed, no need to display widgets now", 1);
                    return;
                }

                UpdatePlayerViewSizeByTargetRes(size, left, top);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Updating the player view size: " + e.Message);
                LogManager.Instance.Log("Updating the player view size: " + e.Message, 1);
            }
        }

        private void UpdatePlayerViewSizeByTargetRes(System.Drawing.Size size, int left = 0, int top = 0)
        {
            UpdatePlayerViewSizeByTargetRes(size, true, left, top);
        }

        /// <summary>
        /// Waits 500 ms so that layout has placed this control. It then reads the control's offset
        /// within its visual parent and stores it as the PlayerApp window location, and can rebuild
        /// the widgets at the channel target size.
        /// </summary>
        private void ExecuteSolveTraPositionCalTimer(bool isWidgetToBeInitialized = true, int left = 0, int top = 0)
        {
            try
            {
                CloseExecuteSolveTraPositionCalTimer();

                _solvetraPlayDispatcherTimer.Interval = TimeSpan.FromMilliseconds(500);
                _solvetraPlayEventHandler = new EventHandler((sender1, e1) => {
                    CloseExecuteSolveTraPositionCalTimer();

                    // The offset is added only when both parts are non-negative, and fractions are
                    // cut off. Example: an offset of (120.7, 0) with left and top at 0 stores X
                    // 120 and Y 0.
                    Vector offSet = VisualTreeHelper.GetOffset(this);
                    if (offSet.X >= 0 && offSet.Y >= 0)
                    {
                        left = left + (int)(offSet.X);
                        top = top + (int)(offSet.Y);
                    }                    

                    PlayerApp.Instance.AppWindowLocationX = left;
                    PlayerApp.Instance.AppWindowLocationY = top;

                    // Widgets are rebuilt at the computed channel target size, not at the window
                    // size that was passed in.
                    if (isWidgetToBeInitialized) ReInitializeWidgets(new System.Drawing.Size(
                        (int)(PlayerApp.Instance.PlayerWidthByChannelTargetRes),
                        (int)(PlayerApp.Instance.PlayerHeightByChannelTargetRes)));
                });
                _solvetraPlayDispatcherTimer.Tick += _solvetraPlayEventHandler;
                _solvetraPlayDispatcherTimer.Start();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in UpdatePlayerViewSizeByTargetRes: " + e.Message);
                LogManager.Instance.Log("Error in UpdatePlayerViewSizeByTargetRes: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Unsubscribes and stops only when a handler is recorded. Because InitializeSolveTra uses
        /// the same handler field, this also cancels a pending SolveTra widget start.
        /// </summary>
        private void CloseExecuteSolveTraPositionCalTimer()
        {
            if (_solvetraPlayEventHandler != null && _solvetraPlayDispatcherTimer != null)
            {
                _solvetraPlayDispatcherTimer.Tick -= _solvetraPlayEventHandler;
                _solvetraPlayDispatcherTimer.Stop();
                _solvetraPlayEventHandler = null;
            }
        }


        /// <summary>
        /// Records the size as PlayerApp.AppWindowSize. A message screen is stretched to that whole
        /// size with no widget work. A media viewer is sized to the channel target resolution
        /// worked out from the size, followed by the delayed position and widget step.
        /// </summary>
        private void UpdatePlayerViewSizeByTargetRes(System.Drawing.Size size, bool isWidgetToBeInitialized = true, int left = 0, int top = 0)
        {
            try
            {
                PlayerApp.Instance.AppWindowSize = size;

                if (_lastMediaViewControl != null && 
                    (_lastMediaViewControl is GarvevioServerNotConnected ||
                    _lastMediaViewControl is DownloadingContent ||
                    _lastMediaViewControl is DRMErrorScreen ||
                    _lastMediaViewControl is NoNetwork ||
                    _lastMediaViewControl is NoValidContent ||
                    _lastMediaViewControl is OutOfServiceHour))
                {
                    this.Width = size.Width;
                    this.Height = size.Height;
                }
                else
                {
                    Utility.SetPlayerWidthAndHeightViaChannelTargetRes(size);

                    this.Width = PlayerApp.Instance.PlayerWidthByChannelTargetRes;
                    this.Height = PlayerApp.Instance.PlayerHeightByChannelTargetRes;

                    // The position timer is always started with 0,0 here, so the recorded location
                    // comes from the layout offset alone.
                    ExecuteSolveTraPositionCalTimer(isWidgetToBeInitialized, 0, 0);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in setting SetPlayerWidthAndHeightViaChannelTargetRes: " + e.Message);
                LogManager.Instance.Log("Error in setting SetPlayerWidthAndHeightViaChannelTargetRes: " + e.Message, 1);
            }
        }

        /// <summary>
        /// A zero width or height means "unknown". The size then falls back to the device
        /// resolution, and is replaced by the window's actual size when both of its parts are
        /// positive. Example: with a 1920x1080 device and a 1280x720 window, the view is sized from
        /// 1280x720.
        /// </summary>
        private void SetPlayerMediaViewSizeByChannelTargetRes(System.Drawing.Size size=new System.Drawing.Size(), bool isWidgetToBeInitialized = true)
        {
            try
            {
                var appRoot = AppRootContainer.Instance.ApplicationWindow;                
                if (size.Width == 0 || size.Height == 0)
                {
                    size = Utility.GetDeviceResolution();
                    if (appRoot != null)
                    {
                        double width = appRoot.ActualWidth;
                        double height = appRoot.ActualHeight;
                        if (width > 0 && height > 0)
                        {
                            size = new System.Drawing.Size((int)width, (int)height);
                        }
                    }
                }

                // The bool argument selects the overload that takes isWidgetToBeInitialized, and
                // left and top stay 0.
                UpdatePlayerViewSizeByTargetRes(size, isWidgetToBeInitialized);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in setting SetPlayerMediaViewSizeByChannelTargetRes: " + e.Message);
                LogManager.Instance.Log("Error in setting SetPlayerMediaViewSizeByChannelTargetRes: " + e.Message, 1);
            }
        }


        /// <summary>
        /// Entry point for (re)starting playback. It returns while an item is playing or when there
        /// is no player config. Otherwise it either starts the next item or shows the
        /// no-valid-content screen, depending on the generated playlist and on whether any plan
        /// file exists locally.
        /// </summary>
        public void CheckMediaPlan(bool isClearMediaQueue = false)
        {
            Trace.WriteLine("checkMediaPlan");
            LogManager.Instance.Log("checkMediaPlan", 1);
            if (IsReallyPlaying())
            {
                Trace.WriteLine("Is playing...");
                LogManager.Instance.Log("Is playing...", 1);
                return;
            }

            PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
            if (playerConfig == null)
            {
                Trace.WriteLine("Player config not found.");
                LogManager.Instance.Log("Player config not found.", 1);
                return;
            }

            long mediaPlanSize = GetFilesCount();
            Trace.WriteLine("mediaPlanSize: " + mediaPlanSize + "   isClearMediaQueue:" + isClearMediaQueue);
            LogManager.Instance.Log("mediaPlanSize: " + mediaPlanSize + "   isClearMediaQueue:" + isClearMediaQueue, 1);
            if (mediaPlanSize > 0)
            {
                int playableMediaIndex = MachineLocalPreferenceManager.Instance.LastPlayedIndex;
                // Keeps the saved index inside the playlist: negative values become 0 and larger
                // ones wrap. Example: a saved index of 7 with 5 playlist items gives 2.
                playableMediaIndex = playableMediaIndex >= 0 ? (int)(playableMediaIndex % mediaPlanSize) : 0;
                MachineLocalPreferenceManager.Instance.LastPlayedIndex = playableMediaIndex;

                if (PlayerApp.Instance.MediaQueue.Count == 0)
                    PlayerApp.Instance.CurrentPlayIndex = playableMediaIndex; // for the first time, when the last played index is greater than the current list count

                // With isClearMediaQueue true the queue is rebuilt from scratch. Otherwise only
                // played items are trimmed and the queue is topped up.
                FillMediaQueue(isClearMediaQueue);
                // The local-file check runs on the raw plan, not the generated playlist. A single
                // local file anywhere in the plan is enough to try playing.
                if (!HasAtLeastOneFileInLocal())
                    ShowNoValidContentMessageScreen();
                else
                    PlayNextMedia(false);
            }
            else
            {                
                // With an empty playlist, ContentType "A" also raises
                // PlayerApp.AudioMediaPlanLoading before the no-valid-content screen is shown.
                if (playerConfig.ContentType == "A")
                {
                    PlayerApp.Instance.AudioMediaPlanLoading = true;
                }

                ShowNoValidContentMessageScreen();
            }
        }

        /// <summary>
        /// Stops at the first plan item that is flagged as local or whose local path exists on
        /// disk. A missing or empty plan gives false.
        /// </summary>
        private bool HasAtLeastOneFileInLocal()
        {
            bool isOneFileInLocal = false;
            List<MediaInfo> mediaPlanList = GetMediaPlan();
            if (mediaPlanList == null || mediaPlanList.Count == 0)
                return false;

            foreach(MediaInfo m in mediaPlanList)
            {
                if (m.IsExistsLocal || File.Exists(m.GetLocalPath()))
                {
                    isOneFileInLocal = true;
                    break;
                }
            }

            return isOneFileInLocal;
        }

        /// <summary>
        /// The result is _isPlaying for every media type, so callers depend on PlayNextMedia
        /// setting that flag and on the completion paths clearing it.
        /// </summary>
        private bool IsReallyPlaying()
        {
            return _mediaInfo != null && (_mediaInfo.GetMediaType() == MediaInfo.MediaType.TIDAL || _mediaInfo.GetMediaType() == MediaInfo.MediaType.FRY) ? _isPlaying : _isPlaying;
        }

        /// <summary>
        /// Stretches this control to the device resolution first. If a downloading screen is the
        /// current view, it is kept so that its progress display is not replaced.
        /// </summary>
        private void ShowNoValidContentMessageScreen()
        {
            System.Drawing.Size deviceResolution = Utility.GetDeviceResolution();
            this.Width = deviceResolution.Width;
            this.Height = deviceResolution.Height;

            if (MediaViewControl != null && MediaViewControl is DownloadingContent)
            {
                Trace.WriteLine("Media is being downloaded");
                LogManager.Instance.Log("Media is being downloaded", 1);
                return;
            }

            AddMediaFrameToPlayerContainer(new NoValidContent());
        }

        /// <summary>
        /// Adds a downloading screen only when one is not already current and nothing is playing. A
        /// playing item is never covered by it.
        /// </summary>
        public void ShowDownloadingMessageScreen()
        {
            System.Drawing.Size deviceResolution = Utility.GetDeviceResolution();
            this.Width = deviceResolution.Width;
            this.Height = deviceResolution.Height;

            if ((MediaViewControl == null || !(MediaViewControl is DownloadingContent)) && !IsReallyPlaying())
                AddMediaFrameToPlayerContainer(new DownloadingContent());
        }

        /// <summary>
        /// Clearing _mediaInfo makes RefreshWidgets and ReInitializeWidgets skip their work until
        /// the next item starts. Ordinary widgets and SolveTra widgets are removed before the
        /// screen is shown.
        /// </summary>
        public void ShowOutOfServiceHourMessageScreen()
        {
            _mediaInfo = null;
            ClearWidgets();
            SolveTraWidgetManager.Instance.DismissAllSolveTraWidgetPlaying(true);

            Utility.SaveMachineAttribute((int)MachineAttribute.MachineOfflineContentStatus, "1");

            System.Drawing.Size deviceResolution = Utility.GetDeviceResolution();
            this.Width = deviceResolution.Width;
            this.Height = deviceResolution.Height;

            AddMediaFrameToPlayerContainer(new OutOfServiceHour());
        }

        /// <summary>
        /// Forwards a download start only while a message screen is the current view. A
        /// no-valid-content screen is first swapped for a downloading screen. With a media viewer
        /// current, or no view at all, nothing happens.
        /// </summary>
        public void ShowDownloadingProgress(MediaInfo mediaInfo)
        {
            if (MediaViewControl != null)
            {
                if (MediaViewControl is DownloadingContent)
                {
                    ((this.MediaViewControl as DownloadingContent)).OnDownloadStarted(mediaInfo);
                }
                else if (MediaViewControl is NoValidContent)
                {
                    ShowDownloadingMessageScreen();
                    ((this.MediaViewControl as DownloadingContent)).OnDownloadStarted(mediaInfo);
                }
            }
        }

        /// <summary>
        /// Same routing as the download-start overload, but it passes on progress from a WebClient
        /// DownloadProgressChanged event.
        /// </summary>
        public void ShowDownloadingProgress(DownloadProgressChangedEventArgs currentProgress, MediaInfo mediaInfo)
        {            
            if (MediaViewControl != null)
            {
                if (MediaViewControl is DownloadingContent)
                {
                    (this.MediaViewControl as DownloadingContent).OnDownloadProgress(currentProgress, mediaInfo);
                }
                else if (MediaViewControl is NoValidContent)
                {
                    ShowDownloadingMessageScreen();
                    (this.MediaViewControl as DownloadingContent).OnDownloadProgress(currentProgress, mediaInfo);
                }
            }
        }

        /// <summary>
        /// Counts the generated playlist rather than the raw plan, so this is the number
        /// PlayNextMedia and CheckMediaPlan compare against. A missing plan counts as 0.
        /// </summary>
        private long GetFilesCount()
        {
            List<MediaInfo> mediaPlan = FileUtils.Instance.GetMediaPlan();                
            if (mediaPlan == null)
                return 0;

            return MediaPlanUtils.GeneratePlayList(mediaPlan, this._mOffsets).Count;
        }

        /// <summary>
        /// Returns the stored plan, or null when none is stored.
        /// </summary>
        private List<MediaInfo> GetMediaPlan()
        {
            List<MediaInfo> mediaPlan = FileUtils.Instance.GetMediaPlan();
            if (mediaPlan == null)
                return null;
            
            return mediaPlan;
        }

        /// <summary>
        /// Trims or clears the shared queue and tops it up from the plan. The lock is on the queue
        /// object and is re-entrant, so PlayNextMedia can call this while already holding it.
        /// Exceptions are logged and leave the queue as it was at the point of failure.
        /// </summary>
        private void FillMediaQueue(bool isClearOldMediaQueue, int playblockID = 0)
        {
            Trace.WriteLine(string.Format("fillMediaQueue (before), size: {0}, index:{1}", PlayerApp.Instance.MediaQueue.Count, PlayerApp.Instance.CurrentPlayIndex));
            LogManager.Instance.Log(string.Format("fillMediaQueue (before), size: {0}, index:{1}", PlayerApp.Instance.MediaQueue.Count, PlayerApp.Instance.CurrentPlayIndex), 1);
            try
            {
                PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
                if (playerConfig != null && playerConfig.ContentType != null &&
                    playerConfig.ContentType == "A" 
                    && playerConfig.IsAllowStreaming == false && _isRefreshList == true)
                {
                    isClearOldMediaQueue = true;
                    _isRefreshList = false;
                }                
                
                lock (PlayerApp.Instance.MediaQueue)
                {
                    if (isClearOldMediaQueue)
                    {
                        Trace.WriteLine("Media queue is being cleared: Current playing index: " + PlayerApp.Instance.CurrentPlayIndex);
                        LogManager.Instance.Log("Media queue is being cleared: Current playing index: " + PlayerApp.Instance.CurrentPlayIndex, 1);
                        PlayerApp.Instance.MediaQueue.Clear();
                    }
                    else
                    {
                        // Drops already-played items from the head, moving the play index down by
                        // one per item, until the index reaches 0. Example: index 25 with 40
                        // queued meets the 35-item threshold, so 25 items go, leaving 15 at index
                        // 0.
                        if ((PlayerApp.Instance.IsChannelTouchType() && PlayerApp.Instance.IsSelectedPBFromTouchMenuUIPlaying) ||
                            (PlayerApp.Instance.CurrentPlayIndex > 20 && PlayerApp.Instance.MediaQueue.Count >= PlayerApp.Instance.CurrentPlayIndex + 10))
                        {
                            while (PlayerApp.Instance.CurrentPlayIndex > 0)
                            {
                                PlayerApp.Instance.MediaQueue.RemoveAt(0);
                                _ = PlayerApp.Instance.DecrementAndGetPlayIndex;
                            }
                        }
                       

                        // Returns without adding while a selected touch-menu playblock plays, or
                        // while more than 10 items are still ahead. In the example above, 15 > 0 +
                        // 10, so nothing is added.
                        if ((PlayerApp.Instance.IsChannelTouchType() && PlayerApp.Instance.IsSelectedPBFromTouchMenuUIPlaying)
                            || PlayerApp.Instance.MediaQueue.Count > PlayerApp.Instance.CurrentPlayIndex + 10)
                        {                            
                            Trace.WriteLine("return: Media queue has enough tracks to play OR select from touch menu playblock is playing (no need to fill queue because it is to be played once in loop)");
                            LogManager.Instance.Log("return: Media queue has enough tracks to play", 1);
                            return;
                        }
                    }
                    
                    List<MediaInfo> mediaPlan = FileUtils.Instance.GetMediaPlan();
                    if (mediaPlan == null || mediaPlan.Count == 0)
                    {
                        Trace.WriteLine("return: Media plan is empty");
                        LogManager.Instance.Log("return: Media plan is empty", 1);
                        return;
                    }

                    List<MediaInfo> playList;
                    if (PlayerApp.Instance.IsChannelTouchType())
                    {
                        // A selected playblock is appended once and the method returns, so it
                        // bypasses the repeat loop below.
                        if (playblockID > 0 && PlayerApp.Instance.IsSelectedPBFromTouchMenuUIPlaying)
                        {
                            // to be played on selection only
                            PlayerApp.Instance.MediaQueue.AddRange(MediaInfo.GetMediaInfosByPBID(mediaPlan, playblockID));
                            return;
                        }
                        else
                        {
                            if (PlayerApp.Instance.IsShowReelStartedPlaying) // to be used by automatic 60 sec monitor
                            {
                                playList = MediaInfo.GetMediaInfosByPBID(mediaPlan,
                                    MediaInfo.GetPlayblockIDByAvailability(mediaPlan, MediaInfo.AvailabilityType.SHOW_REEL));
                            }
                            else
                            {
                                // to be played every time a switch of play block happens
                                playList = MediaInfo.GetMediaInfosByPBID(mediaPlan,
                                    MediaInfo.GetPlayblockIDByAvailability(mediaPlan, MediaInfo.AvailabilityType.TOUCH_MENU));
                            }
                        }
                    }
                    else
                    {
                        // Channels that are not touch type use the full playlist generated from
                        // the plan.
                        playList = MediaPlanUtils.GeneratePlayList(mediaPlan, this._mOffsets);
                    }
                 
                    // Appends the whole playlist again until the queue holds at least 10 items. An
                    // empty playlist is appended once. Example: a 3-item playlist on an empty
                    // queue gives 3, 6, 9, then 12 items.
                    do
                    {
                        PlayerApp.Instance.MediaQueue.AddRange(playList);
                    }
                    while (playList.Count > 0 && PlayerApp.Instance.MediaQueue.Count < 10);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception in fillMediaQueue : " + e.Message);
                LogManager.Instance.Log("Exception in fillMediaQueue : " + e.Message, 1);
            }
            finally
            {
                Trace.WriteLine(string.Format("fillMediaQueue (after), size: {0}, index: {1}", PlayerApp.Instance.MediaQueue.Count, PlayerApp.Instance.CurrentPlayIndex));
                LogManager.Instance.Log(string.Format("fillMediaQueue (after), size: {0}, index: {1}", PlayerApp.Instance.MediaQueue.Count, PlayerApp.Instance.CurrentPlayIndex), 1);
            }
        }

        /// <summary>
        /// Schedules a single PlayNextMedia call after the delay and replaces any retry still
        /// pending.
        /// </summary>
        private void PlayNextMediaAfter(TimeSpan delay)
        {
            ClosePlayNextMediaHandler();
            _playNextMediaDispatcherTimer.Interval = delay;
            _playNextMediaEventHandler = new EventHandler(PlayNextMediaHandler);
            _playNextMediaDispatcherTimer.Tick += _playNextMediaEventHandler;
            _playNextMediaDispatcherTimer.Start();
        }

        /// <summary>
        /// Unsubscribes before playing, so the retry fires only once even though the timer is
        /// reused.
        /// </summary>
        private void PlayNextMediaHandler(object sender, object e)
        {
            ClosePlayNextMediaHandler();
            PlayNextMedia(false);
        }

        private void ClosePlayNextMediaHandler()
        {
            if (_playNextMediaEventHandler != null)
            {
                _playNextMediaDispatcherTimer.Tick -= _playNextMediaEventHandler;
                _playNextMediaDispatcherTimer.Stop();
                _playNextMediaEventHandler = null;
            }
        }

        /// <summary>
        /// Picks and starts the next queued item. It stops the observer, refills the queue and
        /// checks service hours and item validity. Each skipped item schedules another attempt in
        /// 100 ms until the attempt counter exceeds the playlist size. A valid item gets a fresh
        /// viewer of its type, which is subscribed, prepared and played.
        /// </summary>
        private void PlayNextMedia(bool isClearOldMediaQueue = false)
        {
            try
            {
                StopMediaAvailableToPlayObserver();
                // Once player disposal has started, nothing is refilled or scheduled, which ends
                // the retry loop.
                if (ScreenSaverManager.Instance.IsPlayerDisposingStarted)
                {
                    Trace.WriteLine("Player is being disposed, stop anthing to do");
                    LogManager.Instance.Log("Player is being disposed, stop anthing to do", 1);
                    return;
                }

                PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
                if (playerConfig == null)
                {
                    Trace.WriteLine("Player config not found.");
                    LogManager.Instance.Log("Player config not found.", 1);
                    return;
                }

                FillMediaQueue(isClearOldMediaQueue);

                // For ContentType "A", the first queued item marks the channel as FRY audio when
                // it is a FRY item. The flag is only ever set here, never cleared.
                if (playerConfig.ContentType == "A" && PlayerApp.Instance.MediaQueue.Count > 0)
                {
                    if (PlayerApp.Instance.MediaQueue.ElementAt(0).GetMediaType() == MediaInfo.MediaType.FRY)
                        PlayerApp.Instance.IsFryAudioChannel = true;
                }

                lock (PlayerApp.Instance.MediaQueue)
                {
                    // An empty queue resets the attempt counter and shows the no-valid-content
                    // screen without scheduling a retry. Only the observer or an outside call
                    // restarts playback after that.
                    if (PlayerApp.Instance.MediaQueue.Count == 0)
                    {                        
                        Trace.WriteLine("Media queue is empty | No file available to play.");                       
                        LogManager.Instance.Log("Media queue is empty | No file available to play.", 1);
                        this._playNextMediaCounter = 0;
                        ShowNoValidContentMessageScreen();
                        return;
                    }

                    // Stored whenever the queue is non-empty, before the service-hours check, so
                    // it is updated even when the out-of-service screen follows.
                    MachineLocalPreferenceManager.Instance.LastValidDatetime = DateUtils.Timestamp(DateTime.Now);

                    LocationServiceHours hours = FileUtils.Instance.GetLocationServiceHour();
                    if (hours != null)
                    {
                        // Outside service hours, the out-of-service screen replaces playback and
                        // no retry is scheduled.
                        if (!DateUtils.IsWithinServiceHours(hours))
                        {
                            PlayerApp.Instance.IsPlayingAudio = false;
                            Trace.WriteLine("Out of service hours");
                            LogManager.Instance.Log("Out of service hours", 1);
                            ShowOutOfServiceHourMessageScreen();
                            return;
                        }
                    }

                    long mediaPlanSize = GetFilesCount();
                    Trace.WriteLine("_playNextMediaCounter: " + _playNextMediaCounter + ", mediaPlanSize: " + mediaPlanSize);
                    LogManager.Instance.Log("_playNextMediaCounter: " + _playNextMediaCounter + ", mediaPlanSize: " + mediaPlanSize, 1);

                    // Compares before incrementing. Example: with 3 playlist items, attempts made
                    // with counter 0 to 3 go ahead and the fifth consecutive attempt (counter 4)
                    // shows the no-valid-content screen.
                    if (_playNextMediaCounter++ > mediaPlanSize){
                        Trace.WriteLine("No file available to play");
                        LogManager.Instance.Log("No file available to play", 1);
                        ShowNoValidContentMessageScreen();
                        _playNextMediaCounter = 0;
                        return;
                    }

                    Trace.WriteLine("Index:before " + PlayerApp.Instance.CurrentPlayIndex);
                    LogManager.Instance.Log("Index:before " + PlayerApp.Instance.CurrentPlayIndex, 1);
                    int currentIndex = PlayerApp.Instance.GetAndIncrementPlayIndex;
                    Trace.WriteLine("Index: After " + PlayerApp.Instance.CurrentPlayIndex);
                    LogManager.Instance.Log("Index: After " + PlayerApp.Instance.CurrentPlayIndex, 1);

                    // An index of -1 or past the end of the queue triggers a refill, a reset to
                    // index 0 and another attempt 100 ms later.
                    if (currentIndex >= PlayerApp.Instance.MediaQueue.Count || currentIndex == -1)
                    {
                        FillMediaQueue(false);
                        PlayerApp.Instance.CurrentPlayIndex = 0;
                        PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));
                        return;
                    }

                    _mediaInfo = PlayerApp.Instance.MediaQueue.ElementAt(currentIndex);
                    Trace.WriteLine("Media duration: " + _mediaInfo.Duration);
                    LogManager.Instance.Log("Media duration: " + _mediaInfo.Duration, 1);

                    if (_mediaInfo == null)
                    {
                        Trace.WriteLine("Media info is null");
                        LogManager.Instance.Log("Media info is null", 1);
                        PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));        // Job not Found - Schedule next file !
                        return;
                    }

                    // An item that GetValidMediaToBePlayed turns down is skipped with a 100 ms
                    // retry. The retry adds to _playNextMediaCounter, which limits how long a run
                    // of rejected items can loop.
                    if (_mediaInfo == null || MediaInfo.GetValidMediaToBePlayed(_mediaInfo, false, PlayerApp.Instance.IsLiveOverride, playerConfig, 
                        MediaInfo.HasExclusive(PlayerApp.Instance.MediaQueue)) == null)
                    {
                        Trace.WriteLine("Media info is null");
                        LogManager.Instance.Log("Media info is null", 1);
                        PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));        // Job not Found - Schedule next file !
                        return;
                    }
                }

                // Past the lock, _mediaInfo holds the item that was picked and checked above.
                MediaInfo.MediaType mediaType = _mediaInfo.GetMediaType();

                Trace.WriteLine("fileName: " + _mediaInfo.FileName + ", mediaType: " + mediaType + ", local: " + _mediaInfo.IsExistsLocal);
                LogManager.Instance.Log("fileName: " + _mediaInfo.FileName + ", mediaType: " + mediaType + ", local: " + _mediaInfo.IsExistsLocal, 1);

                PlayerApp.Instance.CurrentMediaInfo = _mediaInfo;

                // Passes the stored window size. A zero in either part makes the callee use the
                // screen or window size. Widgets are not rebuilt here, because
                // OnContentRenderComplete rebuilds them once the new view has rendered.
                SetPlayerMediaViewSizeByChannelTargetRes(PlayerApp.Instance.AppWindowSize, false);

                // Each case builds a fresh viewer. VIDEO and FLV share VLCVideo, and the three
                // network stream types share NetworkStream. Nothing here adds the viewer to
                // PlayerContainer; OnContentRenderComplete does that with MediaViewControl.
                switch (mediaType)
                {
                    case MediaInfo.MediaType.VIDEO:
                    {
                        MediaViewControl = new VLCVideo();
                        _iMediaPlayer = MediaViewControl as IMediaPlayer;
                        break;
                    }
                    case MediaInfo.MediaType.FLV:
                        {
                            MediaViewControl = new VLCVideo();
                            _iMediaPlayer = MediaViewControl as IMediaPlayer;
                            break;
                        }
                    case MediaInfo.MediaType.RTSP:
                    case MediaInfo.MediaType.UDP:
                    case MediaInfo.MediaType.RTMP:
                        {
                            MediaViewControl = new NetworkStream();
                            _iMediaPlayer = MediaViewControl as IMediaPlayer;
                            break;
                        }
                    case MediaInfo.MediaType.ISM:
                    case MediaInfo.MediaType.DB_ISM:
                    case MediaInfo.MediaType.DB_BROADCAST:
                        {
                            MediaViewControl = new VideoStream();
                            _iMediaPlayer = MediaViewControl as IMediaPlayer;
                            break;
                        }
                    case MediaInfo.MediaType.IMAGE:
                        {
                            MediaViewControl = new ImageView();
                            _iMediaPlayer = MediaViewControl as IMediaPlayer;
                            break;
                        }
                    case MediaInfo.MediaType.YOUTUBE:
                        {
                            MediaViewControl = new Youtube();
                            _iMediaPlayer = MediaViewControl as IMediaPlayer;
                            break;
                        }
                    case MediaInfo.MediaType.LINK:
                        {
                            MediaViewControl = new Web();
                            _iMediaPlayer = MediaViewControl as IMediaPlayer; 
                            break;
                        }
                    case MediaInfo.MediaType.TIDAL:
                        {
                            MediaViewControl = new Tidal();
                            _iMediaPlayer = MediaViewControl as IMediaPlayer;
                            break;
                        }
                    case MediaInfo.MediaType.FRY:
                        {
                            MediaViewControl = new Fry();
                            _iMediaPlayer = MediaViewControl as IMediaPlayer;
                            break;
                        }
                    case MediaInfo.MediaType.PDF:
                        {
                            MediaViewControl = new PDF();
                            _iMediaPlayer = MediaViewControl as IMediaPlayer;
                            break;
                        }
                    // Unknown types are skipped with a retry, and the attempt counter still rises,
                    // so a queue made only of such items ends at the no-valid-content screen.
                    case MediaInfo.MediaType.UNKNOWN:
                    default:
                        PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));
                        return;
                }

                PlayerApp.Instance.CurrentMediaInfo = _mediaInfo;

                // Both callback interfaces are subscribed before Prepare and Play, so any
                // completion or render report raised during those calls reaches this control.
                this._playNextMediaCounter = 0;
                _isPlaying = true;
                _iMediaPlayer.SubscribeIMediaPlayState(this);
                _iMediaPlayer.SubscribeIBaseMedia(this);
                _iMediaPlayer.Prepare(_mediaInfo);

                // The mute state is applied after Prepare and before Play.
                CheckPlayerAndMediaUseAudioAndSet(playerConfig);

                _iMediaPlayer.Play();
                if (_iCurrentMediaPlay != null)
                {
                    _iCurrentMediaPlay.OnMediaChange(_mediaInfo);
                }

                _solveTraWidgetManager = SolveTraWidgetManager.Instance;

                // Only the first item of the touch menu playblock starts the show-reel countdown.
                // Items of a selected or show-reel playblock do not.
                if (_isTouchMenuPBFirstFile && PlayerApp.Instance.IsChannelTouchType() && 
                    !PlayerApp.Instance.IsSelectedPBFromTouchMenuUIPlaying && !PlayerApp.Instance.IsShowReelStartedPlaying)
                {
                    _isTouchMenuPBFirstFile = false;
                    ScheduleShowReelPlayblock();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in playing media:: playnext " + e.Message);
                LogManager.Instance.Log("Error in playing media:: playnext " + e.Message, 1);
                // Any exception, including one thrown by a viewer's Prepare or Play, leads to
                // another attempt after 100 ms.
                PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));
            }
        }

        /// <summary>
        /// Checks whether this player and the current playing media uses the audio.
        /// In the case of not using audio, then set the mute to true, to optimize the cpu usage
        /// </summary>
        /// <param name="playerConfig"></param>
        private void CheckPlayerAndMediaUseAudioAndSet(PlayerConfig playerConfig)
        {
            // ContentType "A", compared case-insensitively, leaves the mute state to the viewer.
            if (playerConfig != null && playerConfig.ContentType != null &&
                    playerConfig.ContentType.ToUpper() != "A")
            {
                // check whether the audio is enabled
                if (playerConfig.AudioDevice == "1")
                {
                    _iMediaPlayer.SetMute(!_mediaInfo.UseAudio);
                }
                else
                {
                    _iMediaPlayer.SetMute(true);
                }
            }
        }

        /// <summary>
        /// Rebuilds widget designs for the current playblock, or only the SolveTra widgets. It does
        /// nothing while a message screen is up or no item is playing. Without the force flag, it
        /// acts only when PlayerContainer holds just the media child, meaning no widget layer is
        /// present yet.
        /// </summary>
        public void RefreshWidgets(bool isForceWidgetRefresh = false, bool isOnlySolveTraWidgetRefreshed = false)
        {
            try
            {
                if (PlayerContainer.Children != null && PlayerContainer.Children.Count > 0 &&
                    (PlayerContainer.Children[0] is NoValidContent || PlayerContainer.Children[0] is DownloadingContent))
                {
                    Trace.WriteLine("No valid or Downloading screen is being displayed, no need to display widgets now");
                    LogManager.Instance.Log("No valid or Downloading screen is being displayed, no need to display widgets now", 1);
                    return;
                }

                if (_mediaInfo != null && IsReallyPlaying())
                {
                    Trace.WriteLine("RefreshWidgets:: Refreshing widget...isForceWidgetRefresh:" + isForceWidgetRefresh);
                    LogManager.Instance.Log("RefreshWidgets:: Refreshing widget...isForceWidgetRefresh:" + isForceWidgetRefresh, 1);
                    if (isForceWidgetRefresh || (Instance != null && Instance.PlayerRootContainer != null && 
                        Instance.PlayerRootContainer.Children != null && Instance.PlayerRootContainer.Children.Count == 1))
                    {
                        if (isOnlySolveTraWidgetRefreshed)
                        {
                            InitializeSolveTra(isForceWidgetRefresh);
                            return;
                        }

                        Widget.Instance.UpdateDesigns(_mediaInfo.PlayBlockId, true);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in refreshing the widgets: RefreshWidgets " + e.Message);
                LogManager.Instance.Log("Error in refreshing the widgets: RefreshWidgets " + e.Message, 1);
            }
        }

        /// <summary>
        /// A forced reset with a viewer present stops the current item and plays on from a cleared
        /// queue. The unforced path calls CheckMediaPlan(true), which does nothing while an item is
        /// playing.
        /// </summary>
        public void RefreshMediaQueue(bool isForceReset = false)
        {
            Trace.WriteLine("Refreshing media queue...");
            LogManager.Instance.Log("Refreshing media queue...", 1);

            if (isForceReset == true && _iMediaPlayer != null)
            {
                Trace.WriteLine("Refreshing media queue with isForceReset...");
                LogManager.Instance.Log("Refreshing media queue with isForceReset...", 1);
                // Unsubscribed first, so a completion the viewer reports while being disposed
                // does not advance playback a second time.
                _iMediaPlayer.UnSubscribeIMediaPlayState();
                _iMediaPlayer.Dispose();

                // To stop playing media and refresh the queue
                OnComplete(true);

                // The urgent-change flag is cleared only on the forced path.
                PlayerApp.Instance.IsMediaPlanUrgentChange = false;
            }
            else
            {                
                Trace.WriteLine("Refreshing media queue without isForceReset...");
                LogManager.Instance.Log("Refreshing media queue without isForceReset...", 1);
                CheckMediaPlan(true);
            }
        }

        /// <summary>
        /// Places the rendered viewer into slot 0 and, unless a message screen is showing, shows
        /// the widget designs for the item's playblock and starts SolveTra widgets if their set has
        /// changed.
        /// </summary>
        public void OnContentRenderComplete()
        {
            AddMediaFrameToPlayerContainer(MediaViewControl);

            if (PlayerContainer.Children != null && PlayerContainer.Children.Count > 0 &&
                (PlayerContainer.Children[0] is NoValidContent || PlayerContainer.Children[0] is DownloadingContent))
            {
                Trace.WriteLine("No valid or Downloading screen is being displayed, no need to display widgets now");
                LogManager.Instance.Log("No valid or Downloading screen is being displayed, no need to display widgets now", 1);
                return;
            }

            Widget.Instance.UpdateDesigns(_mediaInfo.PlayBlockId, false);            
            InitializeSolveTra();
        }

        /// <summary>
        /// Inserts the new control at index 0 and then removes the previous occupant, which has
        /// moved to index 1, so a widget layer at index 1 keeps its place. Example: [old, widgets]
        /// becomes [new, old, widgets] and then [new, widgets]. The removed control is not disposed
        /// here.
        /// </summary>
        public void AddMediaFrameToPlayerContainer(UserControl userControl)
        {
            MediaViewControl = userControl;

            if (PlayerContainer.Children.Count == 0)
            {
                PlayerContainer.Children.Add(userControl);
            }
            else
            {
                PlayerContainer.Children.Insert(0, userControl);
                PlayerContainer.Children.RemoveAt(1);
            }

            _lastMediaViewControl = MediaViewControl;
        }

        /// <summary>
        /// Viewer callback for a finished item. It unsubscribes the viewer so it cannot report
        /// again, records a play status when the item finished without error, and then starts the
        /// next item or switches playblock. During a Dispose the call only clears the closing flag.
        /// </summary>
        public void OnComplete(DateTime startTime, DateTime endTime, MediaInfo mediaInfo, bool isError = false)
        {
            if (_iMediaPlayer != null)
            {
                _iMediaPlayer.UnSubscribeIMediaPlayState();
                _iMediaPlayer.UnSubscribeIBaseMedia();
            }

            if (_isPlayerGoingToBeClosed)
            {
                Trace.WriteLine("Player is closed, do not need to play next.");
                LogManager.Instance.Log("Player is closed, do not need to play next.", 1);
                _isPlayerGoingToBeClosed = false;
                return;
            }

            _lastPlayActivity = DateTime.Now;
            // A null item advances playback at once, without logging or recording anything.
            if (mediaInfo == null)
            {
                _isPlaying = false;
                PlayNextMedia(false);
            }
            else
            {
                string str = string.Format("onCompletion: startTime: {0}, endTime: {1}, {2}",
                    startTime.ToString("dd-MM-yyyy HH:mm:ss"),
                    endTime.ToString("dd-MM-yyyy HH:mm:ss"),
                    "[" + mediaInfo.FileName + ", " + mediaInfo.PlayBlockTitle + ", " + PlayerApp.Instance.PlayerChannel
                    + "]");
                Trace.WriteLine(str);
                LogManager.Instance.Log(str, 1);

                if (!isError)
                {
                    PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();

                    // TIDAL and FRY items are not added to the played-status list.
                    if (mediaInfo.MediaTypeID != MediaInfo.TIDAL_MEDIATYPEID && mediaInfo.MediaTypeID != MediaInfo.FRY_MEDIATYPEID)
                    {
                        List<MediaFileStatus> lastMediaPlayedStatusList =
                            PlayerApp.Instance.LastMediaPlayedStatusList;
                        MediaFileStatus status = new MediaFileStatus {
                            IsLocal = mediaInfo.IsExistsLocal,
                            ChannelID = playerConfig.ChannelId,
                            IsPlayIncrement = true,
                            LastPlayed = endTime,
                            StartTime = startTime,
                            MachineApplicationID = playerConfig.MachineApplicationId,
                            MediaBlockID = mediaInfo.MediaBlockId,
                            MediaID = mediaInfo.MediaID,
                            PlayblockID = mediaInfo.PlayBlockId
                        };
                        lastMediaPlayedStatusList.Add(status);

                        // The list is assigned back after the add, so the PlayerApp setter runs
                        // with the updated list.
                        PlayerApp.Instance.LastMediaPlayedStatusList = lastMediaPlayedStatusList;
                    }
                }

                _isPlaying = false;

                // On a touch channel, the end of a selected playblock whose queue is down to at
                // most one item returns to the touch menu playblock and clears both playblock
                // flags.
                if (PlayerApp.Instance.IsChannelTouchType() && PlayerApp.Instance.IsSelectedPBFromTouchMenuUIPlaying && PlayerApp.Instance.MediaQueue.Count <= 1)
                {
                    PlayerApp.Instance.IsSelectedPBFromTouchMenuUIPlaying = false;
                    PlayerApp.Instance.IsShowReelStartedPlaying = false;
                    _isTouchMenuPBFirstFile = true;
                    ClearCurrentPBQueueAndStartNextPB();
                }
                else
                {                    
                    PlayNextMedia(false);
                }                
            }            
        }

        /// <summary>
        /// This will be called when an urgent refresh message from the server is received.
        /// </summary>
        /// <param name="isClearOldMediaQueue"></param>
        public void OnComplete(bool isClearOldMediaQueue=false)
        {
            // The current viewer is neither unsubscribed nor disposed here; RefreshMediaQueue does
            // both before it calls this.
            this._isPlaying = false;
            PlayNextMedia(isClearOldMediaQueue);
        }

        /// <summary>
        /// Records activity time and logs the start along with the duration the viewer reported.
        /// </summary>
        public void OnStarted(DateTime startTime, double mediaDuration, MediaInfo mediaInfo)
        {
            _lastPlayActivity = DateTime.Now;
            String str = string.Format("onStarted: startTime: {0} durationGot: {1}, duration: {2}, {3}", startTime.ToString("dd-MM-yyyy HH:mm:ss"), mediaDuration, mediaInfo.Duration,
                "[" + mediaInfo.FileName + ", " + mediaInfo.PlayBlockTitle + ", " + PlayerApp.Instance.PlayerChannel +
                ", " + mediaInfo.MediaTitle + "]");
            Trace.WriteLine(str);
            LogManager.Instance.Log(str, 1);
        }

        public void OnProgress(long currentPosition, double mediaDuration, MediaInfo mediaInfo)
        {
            _lastPlayActivity = DateTime.Now;
        }

        /// <summary>
        /// Removes only the widget layer at index 1 and disposes the Widget singleton. The media
        /// view at index 0 stays.
        /// </summary>
        public void ClearWidgets()
        {
            if (_instance.PlayerRootContainer.Children.Count > 1) // to exclude the media container from removal
            {
                if (Widget.Instance.CurrentScreenDesignsByPB != null)
                {
                    Widget.Instance.CurrentScreenDesignsByPB = null;
                }
                Widget.Instance.Dispose();
                _instance.PlayerRootContainer.Children.RemoveAt(1);
            }
        }

        /// <summary>
        /// Called from the delayed position step. With an item playing it rebuilds the widget
        /// designs, recalculates SolveTra positions for the size, and restarts SolveTra widgets
        /// only if their set has changed.
        /// </summary>
        public void ReInitializeWidgets(System.Drawing.Size size)
        {
            if (_mediaInfo != null)
            {
                Widget.Instance.UpdateDesigns(_mediaInfo.PlayBlockId, true);

                SolveTraWidgetManager.Instance.ReCalculateSolveTraPlayerPosAndDimen(size);
                InitializeSolveTra(false);
            }                
        }        

        /// <summary>
        /// Runs synchronously on the application dispatcher, because the container and the timers
        /// belong to the UI thread. It tears down the viewer, the retry and observer timers, the
        /// shared queue, the SolveTra widgets and the show-reel countdown.
        /// </summary>
        public void Dispose()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (PlayerContainer.Children.Count > 0)
                    {
                        if (_iMediaPlayer != null)
                        {
                            // Set before the viewer is disposed, so a completion it reports while
                            // shutting down is ignored instead of starting another item.
                            _isPlayerGoingToBeClosed = true;
                            _iMediaPlayer.Dispose();
                        }
                        PlayerContainer.Children.Clear();
                    }

                    ClosePlayNextMediaHandler();
                    StopMediaAvailableToPlayObserver();
                    PlayerApp.Instance.MediaQueue.Clear();
                    SolveTraWidgetManager.Instance.DismissAllSolveTraWidgetPlaying(true);

                    CloseShowReelDispatcherIfAny();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Error in disposing player activity: " + e.Message);
                    LogManager.Instance.Log("Error in displosing activity: " + e.Message, 1);
                }
            });
        }
        
        /// <summary>
        /// Works out the SolveTra widgets for the current playblock. When the set changes, or a
        /// reload is forced, it dismisses the running ones and starts the new set after 2 s. An
        /// empty set dismisses all of them. Nothing happens while disposal or a resize is under
        /// way.
        /// </summary>
        private void InitializeSolveTra(bool isForceWidgetReload = false)
        {
            if (ScreenSaverManager.Instance.IsPlayerDisposingStarted || AppRootContainer.Instance.IsBeingResized)
            {
                Trace.WriteLine("Player is being disposed or resized, stop anthing to do");
                LogManager.Instance.Log("Player is being disposed or resized, stop anthing to do", 1);
                return;
            }

            if (_solveTraWidgetManager == null) _solveTraWidgetManager = SolveTraWidgetManager.Instance;
            List<SolveTraWidgetSettings> solveTraWidgetSettings = SolveTraWidgetManager.Instance.SolveTraWidgetsSettings;
            List<SolveTraWidgetSettings> allCurrentRunningSolveTraWidgetSettings = SolveTraWidgetManager.Instance.AllCurrentRunningSolveTraWidgetSettings;
            if (solveTraWidgetSettings != null && solveTraWidgetSettings.Count > 0)
            {
                List<SolveTraWidgetSettings> filteredSolveTraWidgetSettings = GetSolveTraFilteredScreenDesignsByPlayblock(solveTraWidgetSettings, _mediaInfo);
                if (filteredSolveTraWidgetSettings.Count > 0)
                {
                    if (isForceWidgetReload || SolveTraWidgetManager.Instance.HasSolveTraPlayersChanged(allCurrentRunningSolveTraWidgetSettings, 
                        filteredSolveTraWidgetSettings))
                    {
                        _solveTraWidgetManager.DismissAllSolveTraWidgetPlaying(true);

                        SolveTraWidgetManager.Instance.AllCurrentRunningSolveTraWidgetSettings = filteredSolveTraWidgetSettings;

                        Trace.WriteLine("No of solvetra widgets: " + filteredSolveTraWidgetSettings.Count);
                        LogManager.Instance.Log("No of solvetra widgets: " + filteredSolveTraWidgetSettings.Count, 1);

                        // Shares _solvetraPlayDispatcherTimer with the position timer, so any pending
                        // tick from either path is dropped first.
                        StopSolveTraPlayDispatcher();
                        _solvetraPlayEventHandler = new EventHandler((sender, e) => {
                            StopSolveTraPlayDispatcher();

                            // Resizing is checked again at the tick, since a resize may begin
                            // during the 2 s wait.
                            if (!AppRootContainer.Instance.IsBeingResized)
                                _solveTraWidgetManager.InitializeSolveTraWidgets(filteredSolveTraWidgetSettings);
                        });
                        _solvetraPlayDispatcherTimer.Tick += _solvetraPlayEventHandler;
                        _solvetraPlayDispatcherTimer.Interval = TimeSpan.FromSeconds(2);
                        _solvetraPlayDispatcherTimer.Start();
                    }
                }
                else
                {
                    _solveTraWidgetManager.DismissAllSolveTraWidgetPlaying(true);
                }
            }
            else
            {
                _solveTraWidgetManager.DismissAllSolveTraWidgetPlaying(true);
            }
        }

        /// <summary>
        /// Same teardown as CloseExecuteSolveTraPositionCalTimer, acting on the shared timer and
        /// handler.
        /// </summary>
        private void StopSolveTraPlayDispatcher()
        {
            if (_solvetraPlayEventHandler != null)
            {
                _solvetraPlayDispatcherTimer.Tick -= _solvetraPlayEventHandler;
                _solvetraPlayDispatcherTimer.Stop();
                _solvetraPlayEventHandler = null;
            }
        }

        /// <summary>
        /// Keeps the settings whose WidgetPlayblockID matches the item's playblock and skips null
        /// entries. A null item or a playblock id of 0 or below gives an empty list, which makes
        /// InitializeSolveTra dismiss all widgets.
        /// </summary>
        private List<SolveTraWidgetSettings> GetSolveTraFilteredScreenDesignsByPlayblock(List<SolveTraWidgetSettings> solveTraWidgetSettings, MediaInfo mediaInfo)
        {
            List<SolveTraWidgetSettings> solveTraList = new List<SolveTraWidgetSettings>();
            if (mediaInfo == null || mediaInfo.PlayBlockId <= 0)
                return solveTraList;
            
            foreach (SolveTraWidgetSettings solvetra in solveTraWidgetSettings)
            {
                if (solvetra != null && solvetra.WidgetPlayblockID == mediaInfo.PlayBlockId)
                {
                    solveTraList.Add(solvetra);
                }
            }

            return solveTraList;
        }

        /// <summary>
        /// Arms the observer with the next back-off interval.
        /// </summary>
        private void StartMediaAvailableToPlayObserver()
        {
            StopMediaAvailableToPlayObserver();
            _mediaAvailableToPlayObserverEventHandler = new EventHandler((sender, e) => {
                // After all five intervals have been used, the index wraps, so the waits run 5,
                // 10, 20, 30, 60, 5, ... seconds.
                if (_counterIndex >= _counterTimes.Length)
                {
                    _counterIndex = 0;
                }
                // The timer is re-armed before CheckMediaPlan, so if PlayNextMedia is reached it
                // stops the timer just armed instead of leaving one running.
                StartMediaAvailableToPlayObserver();
                CheckMediaPlan();
            });
            _mediaAvailableToPlayObserver.Tick += _mediaAvailableToPlayObserverEventHandler;
            // Post-increment: the current interval is used and the index moves on to the next one.
            _mediaAvailableToPlayObserver.Interval = TimeSpan.FromSeconds(_counterTimes[_counterIndex++]);
            _mediaAvailableToPlayObserver.Start();
        }


        private void StopMediaAvailableToPlayObserver()
        {
            if (_mediaAvailableToPlayObserverEventHandler != null && _mediaAvailableToPlayObserver != null)
            {
                _mediaAvailableToPlayObserver.Tick -= _mediaAvailableToPlayObserverEventHandler;
                _mediaAvailableToPlayObserver.Stop();
                _mediaAvailableToPlayObserverEventHandler = null;
            }
        }

        public void SubscribeICurrentMediaPlay(ICurrentMediaPlay currentMediaPlay)
        {
            _iCurrentMediaPlay = currentMediaPlay;
        }

        /// <summary>
        /// Completes an item after its duration on a timer, for viewers that do not report their
        /// own end. It waits _mediaInfo.Duration seconds, or 5 s when isError is set. On the tick
        /// it disposes the given browser and reports completion of _mediaInfo with the given start
        /// time and the current time.
        /// </summary>
        public void SchedulePlayNextMediaToPlay(
            IMediaPlayState mediaPlayState, 
            MediaInfo mediaInfo, 
            DateTime mediaPlayStartTime, 
            ChromiumWebBrowser chromiumWebBrowser = null,
            bool isError = false)
        {
            try
            {
                // Only one completion may be pending; a new schedule cancels the previous one.
                CloseCurrentMediaDispatcherIfAny();
                _completedMediaEventHandler = new EventHandler((sender, e) => {
                    CloseCurrentMediaDispatcherIfAny();
                    if (mediaPlayState != null)
                    {
                        // BeginInvoke queues the browser disposal and OnComplete to run after the
                        // tick handler has returned.
                        Dispatcher.BeginInvoke((Action)(() => {
                            if (chromiumWebBrowser != null)
                            {
                                chromiumWebBrowser.Dispose();
                                chromiumWebBrowser = null;
                            }

                            mediaPlayState.OnComplete(mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
                        }));
                    }
                });
                // Rebuilt here because CloseCurrentMediaDispatcherIfAny leaves the field null.
                if (_completedMediaDispatcherTimer == null)
                {
                    _completedMediaDispatcherTimer = new DispatcherTimer();
                }
                _completedMediaDispatcherTimer.Tick += _completedMediaEventHandler;
                // Example: a Duration of 30 completes the item 30 s after scheduling. A Duration
                // that cannot be converted throws, is logged, and nothing is scheduled.
                _completedMediaDispatcherTimer.Interval = TimeSpan.FromSeconds(isError ? 5 : Convert.ToDouble(_mediaInfo.Duration));
                _completedMediaDispatcherTimer.Start();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in scheduling next media to play: " + e.Message);
                LogManager.Instance.Log("Error in scheduling next media to play: " + e.Message, 1);
            }            
        }

        /// <summary>
        /// Stops and drops the completion timer and its handler, so no pending completion fires.
        /// </summary>
        public void CloseCurrentMediaDispatcherIfAny()
        {
            try
            {
                if (_completedMediaDispatcherTimer != null)
                {
                    _completedMediaDispatcherTimer.Tick -= _completedMediaEventHandler;
                    _completedMediaDispatcherTimer.Stop();
                    _completedMediaDispatcherTimer = null;
                }

                if (_completedMediaEventHandler != null)
                {
                    _completedMediaEventHandler = null;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in closing current media timer to play: " + e.Message);
                LogManager.Instance.Log("Error in closing current media timer to play: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Called when user interaction is recorded on touch menu. Schedules the show reel queue to be played after the screensaver timeout
        /// </summary>        
        public void OnUserInteraction()
        {
            try
            {
                if (PlayerApp.Instance.IsChannelTouchType())
                {
                    Trace.WriteLine("on user interaction on showreel, stop it and play touch menu playblock");

                    // User input during the show reel ends it and returns to the touch menu
                    // playblock.
                    if (PlayerApp.Instance.IsShowReelStartedPlaying)    // check whether the showreel playblock is playing
                    {
                        PlayerApp.Instance.IsShowReelStartedPlaying = false;
                        _isTouchMenuPBFirstFile = true;

                        Trace.WriteLine("clear the current playing showreel playblock queue and start touch menu PB");

                        ClearCurrentPBQueueAndStartNextPB();
                    }
                    else if (PlayerApp.Instance.IsSelectedPBFromTouchMenuUIPlaying)
                    {
                        // Movement that right after a play-button click is ignored, so the
                        // selected playblock keeps playing.
                        if (PlayerApp.Instance.IsPlayblockPlayButtonJustClicked) // if play button just clicked, process mouse movement detected after this
                        {
                            Trace.WriteLine("Mouse is still moving after clicking playblock play button");
                            return;
                        }

                        Trace.WriteLine("on user interaction on selected PB from touch menu UI");

                        PlayerApp.Instance.IsSelectedPBFromTouchMenuUIPlaying = false;
                        _isTouchMenuPBFirstFile = true;

                        Trace.WriteLine("clear the current playing selected from widget touch menu UI playblock queue and start touch menu PB");

                        ClearCurrentPBQueueAndStartNextPB();
                    }
                    else
                    {
                        // With the touch menu playblock on screen, each interaction restarts the
                        // show-reel countdown.
                        ScheduleShowReelPlayblock();
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in switching the playblock: " + e.Message);
                LogManager.Instance.Log("Error in switching the playblock: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Clearing _isPlaying lets CheckMediaPlan pass its guard. The queue is then rebuilt from
        /// scratch from the playblock chosen by the current playblock flags.
        /// </summary>
        private void ClearCurrentPBQueueAndStartNextPB()
        {
            _isPlaying = false;
            CheckMediaPlan(true);
        }

        /// <summary>
        /// Restarts the show-reel countdown; errors are logged and otherwise ignored.
        /// </summary>
        private void ScheduleShowReelPlayblock()
        {
            try
            {
                Trace.WriteLine("on every user interaction, remove all previous scheduled callbacks from the showReelHandler and schedule new one");
                PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
                ScheduleShowReelDispatcherTimer();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in scheduling showreel playblock: " + e.Message);
                LogManager.Instance.Log("Error in scheduling showreel playblock: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Cancels any running countdown and starts a new one lasting ScreensaverTimeout seconds,
        /// or 60 s without a config. When it fires it sets the show-reel flag, and the rebuilt
        /// queue then comes from the SHOW_REEL playblock.
        /// </summary>
        private void ScheduleShowReelDispatcherTimer()
        {
            try
            {
                CloseShowReelDispatcherIfAny();

                PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
                _showReelEventHandler = new EventHandler((sender, e) => {
                    CloseShowReelDispatcherIfAny();
                    PlayerApp.Instance.IsShowReelStartedPlaying = true;
                    ClearCurrentPBQueueAndStartNextPB();
                });
                // CloseShowReelDispatcherIfAny has just set the timer to null, so this branch runs
                // on every call.
                if (_showReelDispatcherTimer == null)
                {
                    _showReelDispatcherTimer = new DispatcherTimer();
                    _showReelDispatcherTimer.Tick += _showReelEventHandler;
                    _showReelDispatcherTimer.Interval = TimeSpan.FromSeconds(playerConfig == null ? 60 : playerConfig.ScreensaverTimeout);
                    _showReelDispatcherTimer.Start();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in scheduling show reel dispatcher timer: " + e.Message);
                LogManager.Instance.Log("Error in scheduling show reel dispatcher timer: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Unsubscribes, stops and drops the show-reel timer. Failures are only traced.
        /// </summary>
        private void CloseShowReelDispatcherIfAny()
        {
            try
            {
                if (_showReelDispatcherTimer != null)
                {
                    _showReelDispatcherTimer.Tick -= _showReelEventHandler;
                    _showReelDispatcherTimer.Stop();
                    _showReelEventHandler = null;
                    _showReelDispatcherTimer = null;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in stopping show reel dispatcher: " + e.Message);
            }
        }
    }
}
