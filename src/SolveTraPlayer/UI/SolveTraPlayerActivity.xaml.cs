/*
 * Plays a looping queue of media items, built from a media plan held in shared settings, inside a
 * WPF control. The constructor calls CheckMediaPlan, which fills the queue and calls
 * PlayNextMedia. PlayNextMedia picks the item at the play index, builds a view for its media type,
 * registers itself for the view's callbacks, and then prepares and plays the item. Each OnComplete
 * call leads back into PlayNextMedia, so playback runs as a chain of callbacks. Items that cannot
 * be used are retried after 100 ms on a one-shot DispatcherTimer. The settings' MediaQueue is both
 * shared data and the lock object, and Dispose sets a flag so that the next completion callback
 * does not start another item.
 */
using DorreZo.Listener;
using DorreZo.Logging;
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.ScreenSaver;
using DorreZo.UI.Player;
using DorreZo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace DorreZo.SolveTraPlayer.UI
{
    /// <summary>
    /// Interaction logic for SolveTraPlayerActivity.xaml
    /// </summary>
    public partial class SolveTraPlayerActivity : UserControl, IMediaPlayState, IBaseMedia, IDisposable
    {

        /// <summary>
        /// The view for the current item. PlayNextMedia replaces it with a new control, and
        /// AddMediaFrameToPlayerContainer sets it again when the view reports that its content has
        /// rendered.
        /// </summary>
        private UserControl _mediaViewControl = null;
        private UserControl _lastMediaViewControl = null;

        // Flag states if need to clear media queue
        private bool _isRefreshList = false;
        /// <summary>
        /// The item last chosen by PlayNextMedia. It is assigned before the item is validated, so
        /// it may hold an item that was then skipped; for that reason IsReallyPlaying also checks
        /// _isPlaying.
        /// </summary>
        private MediaInfo _mediaInfo = null;

        /// <summary>
        /// Set just before the view is prepared and played, and cleared by both OnComplete
        /// overloads. While it is true and _mediaInfo is set, CheckMediaPlan only records a clear
        /// request.
        /// </summary>
        private bool _isPlaying = false;

        /// <summary>
        /// Passed to MediaPlanUtils.GeneratePlayList on every fill. The same dictionary is reused,
        /// so whatever GeneratePlayList keeps in it carries over from one fill to the next.
        /// </summary>
        private Dictionary<long, int> _mOffsets = new Dictionary<long, int>();
        private DateTime _lastPlayActivity = DateTime.Now;

        /// <summary>
        /// Counts PlayNextMedia attempts that did not start an item, and is reset to 0 once an item
        /// starts. The check uses a post-increment, so with a plan of 3 the old values 0 to 3 pass
        /// and the fifth attempt, seeing 4 &gt; 3, stops the loop and resets the counter.
        /// </summary>
        private int _playNextMediaCounter = 0;
        /// <summary>
        /// One timer is reused for every delayed retry. PlayNextMediaAfter attaches a handler and
        /// PlayNextMediaHandler detaches it on the first tick, so each retry fires only once.
        /// </summary>
        private DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// The Tick handler currently attached, kept so that it can be removed later; null means no
        /// retry is pending.
        /// </summary>
        private EventHandler _playNextMediaEventHandler = null;

        /// <summary>
        /// Player interface of the current view. If it is null after the type switch, the item is
        /// skipped.
        /// </summary>
        private IMediaPlayer _iMediaPlayer = null;
        /// <summary>
        /// The current view when it also implements ICICMediaPlayer. Dispose uses it in preference
        /// to _iMediaPlayer.
        /// </summary>
        private ICICMediaPlayer _solvetraMediaPlayer = null;

        /// <summary>
        /// Holds the media plan, the queue, the play index and the current item. The queue object
        /// also serves as the lock for filling and reading the queue.
        /// </summary>
        private SolveTraPlayerSettings _solveTraPlayerSettings;
        /// <summary>
        /// Set by StopPlay and never cleared in this class, so every later PlayNextMedia call
        /// returns before filling or playing.
        /// </summary>
        private bool isStopPlay = false;

        public Grid PlayerRootContainer
        {
            get { return SolveTraPlayerContainer; }
        }

        public UserControl MediaViewControl
        {
            get { return _mediaViewControl; }
        }

        public SolveTraPlayerActivity()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts playback at once. The settings and their MediaPlan must be non-null, because
        /// CheckMediaPlan reads MediaPlan.Count straight away.
        /// </summary>
        public SolveTraPlayerActivity(SolveTraPlayerSettings solveTraPlayerSettings) : this()
        {
            this._solveTraPlayerSettings = solveTraPlayerSettings;
            CheckMediaPlan();
        }


        /// <summary>
        /// Entry point for a (re)start. Does nothing while an item is playing, so a refresh during
        /// playback waits for OnComplete; a clear asked for meanwhile is kept for the next fill.
        /// </summary>
        public void CheckMediaPlan(bool isClearMediaQueue=false)
        {
            Trace.WriteLine("SolveTra :: checkMediaPlan");

            // Checked before the config is read, so a running item is never interrupted from here.
            if (IsReallyPlaying())
            {
                Trace.WriteLine("SolveTra :: Is playing...");
                // The request is applied by FillMediaQueue on the next fill, which happens when
                // the current item completes and the next one is chosen.
                if (isClearMediaQueue)
                    _isRefreshList = true;
                return;
            }

                // Get player config settings
                PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
                // Without a player config nothing is filled or started, and the popup dismissal is
                // not called either.
                if (playerConfig is null)
                {
                    Trace.WriteLine("SolveTra :: Player config not found.");
                    LogManager.Instance.Log("SolveTra :: Player config not found.", Log.INFO);
                    return;
                }

            // This counts plan entries, not queued items.
            long mediaPlanSize = _solveTraPlayerSettings.MediaPlan.Count;

     
            Trace.WriteLine("SolveTra :: mediaPlanSize: " + mediaPlanSize + "   isClearMediaQueue:"+ isClearMediaQueue);
            LogManager.Instance.Log("SolveTra :: mediaPlanSize: " + mediaPlanSize + "   isClearMediaQueue:" + isClearMediaQueue, Log.INFO);
                if (mediaPlanSize > 0)
                {
                    // Filling first lets the local-file check below see the refreshed queue.
                    FillMediaQueue(isClearMediaQueue);
                // Nothing is started if no queued item is on disk or flagged as local, even if
                // streams or links could play.
                if (!HasAtLeastOneFileInLocal())
                {
                    DismissSolveTraPlayerPopupWindow();
                    return;
                }

                PlayNextMedia();
            }
            else
                {
                    DismissSolveTraPlayerPopupWindow();
                }
            
        }

 

        // Common methods
        private bool HasAtLeastOneFileInLocal()
        {
            bool hasLocal = false;
            List<MediaInfo> mediaQueue = GetMediaQueue();

            if (mediaQueue == null || mediaQueue.Count == 0)
                return false;

            foreach (MediaInfo mediaInfo in mediaQueue)
            {
                // An item counts as local when its flag is set or its local path exists on disk;
                // the first match ends the scan.
                if (mediaInfo.IsExistsLocal || System.IO.File.Exists(mediaInfo.GetLocalPath()))
                {
                    hasLocal = true;
                    break;
                }
            }
            return hasLocal;
        }

        private bool IsReallyPlaying()
        {
            // _mediaInfo alone is not enough, because it stays set after an item completes;
            // _isPlaying tells whether a play is actually under way.
            return (_mediaInfo != null && this._isPlaying);
        }

        private void DismissSolveTraPlayerPopupWindow()
        {



        }

        /// <summary>
        /// Returns the settings' queue as it is, including null.
        /// </summary>
        private List<MediaInfo> GetMediaQueue()
        {
            List<MediaInfo> mediaQueue = _solveTraPlayerSettings.MediaQueue;

            if (mediaQueue == null)
                return null;
            else
                return mediaQueue;
        }

        internal void Pause()
        {
 
        }

        internal void Hide()
        {
      
        }

        /// <summary>
        /// Keeps the shared queue at least about ten items ahead of the play index. It trims played
        /// items from the front, appends generated play lists, or clears and refills the queue.
        /// Clearing does not reset CurrentPlayIndex; PlayNextMedia handles an index past the end by
        /// refilling and resetting it to 0.
        /// </summary>
        private void FillMediaQueue(bool isClearOldMediaQueue)
        {
            Trace.WriteLine(string.Format("fillMediaQueue (before), size: {0}, index:{1}", _solveTraPlayerSettings.MediaQueue.Count, _solveTraPlayerSettings.CurrentPlayIndex));
            LogManager.Instance.Log(string.Format("fillMediaQueue (before), size: {0}, index:{1}", _solveTraPlayerSettings.MediaQueue.Count, _solveTraPlayerSettings.CurrentPlayIndex), Log.INFO);

            try
            {
                // A clear requested during playback is applied once here, overriding the caller's
                // argument, and then the flag is dropped.
                if (_isRefreshList)
                {
                    isClearOldMediaQueue = true;
                    _isRefreshList = false;
                }

                // PlayNextMedia locks the same queue object while it reads the queue. Monitor
                // locks are reentrant, so a nested call on the same thread does not block.
                lock (_solveTraPlayerSettings.MediaQueue)
                {
                    if (isClearOldMediaQueue) // isClearOldMediaQueue will be false for next filling
                        _solveTraPlayerSettings.MediaQueue.Clear();
                    else
                    {
                        // Trimming happens only past index 20 and only when at least ten unplayed
                        // items remain. For example, with count 35 and index 22, 22 items are
                        // removed one at a time and the index walks down to 0, leaving 13 items.
                        if(_solveTraPlayerSettings.CurrentPlayIndex > 20) // Avoid overflow
                        {
                            if ((_solveTraPlayerSettings.MediaQueue.Count - _solveTraPlayerSettings.CurrentPlayIndex) >= 10)
                            {
                                while (_solveTraPlayerSettings.CurrentPlayIndex > 0)
                                {
                                    _solveTraPlayerSettings.MediaQueue.RemoveAt(0); // Already played, remove first item
                                    // The discard evaluates the property only for its effect of
                                    // lowering the index by one, which keeps the index on the same
                                    // item after each removal at the front.
                                    _ = _solveTraPlayerSettings.DecrementAndGetPlayIndex; // MediaQueue.Count changed, so index need to be changed for next play
                                }
                            }
                        }

                        // With count 13 and index 0, 13 > 10, so nothing is appended. With count
                        // 30 and index 22, 30 > 32 fails and a new play list is appended.
                        if (_solveTraPlayerSettings.MediaQueue.Count > (_solveTraPlayerSettings.CurrentPlayIndex + 10)) // Started playing
                            return; // No need to fill
                    }
                      

                    List<MediaInfo> mediaPlanList = _solveTraPlayerSettings.MediaPlan;

                    if (mediaPlanList == null || mediaPlanList.Count == 0)
                    {
                        Trace.WriteLine("SolveTra :: return: Media plan is empty");
                        LogManager.Instance.Log("SolveTra :: return: Media plan is empty", Log.INFO);
                        return;
                    }

                    // Builds one pass of the play list from the plan and the shared offsets.
                    List<MediaInfo> mediaPlayList = MediaPlanUtils.GeneratePlayList(mediaPlanList, _mOffsets);

                    // The same generated list is appended repeatedly until the queue holds at
                    // least ten items. For example, a 3-item list added to an empty queue gives 12
                    // items.
                    do
                    {
                        _solveTraPlayerSettings.MediaQueue.AddRange(mediaPlayList);

                    } while (_solveTraPlayerSettings.MediaQueue.Count < 10);
					
                }


            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so callers continue with whatever the
                // queue holds at that point.
                Trace.WriteLine("SolveTra :: Exception in fillMediaQueue : " + e.Message);
                LogManager.Instance.Log("SolveTra :: Exception in fillMediaQueue : " + e.Message, Log.INFO);
            }
            finally
            {
                // Logs size and index on every exit path, including the early returns inside the
                // lock.
                Trace.WriteLine(string.Format("fillMediaQueue (after), size: {0}, index: {1}", _solveTraPlayerSettings.MediaQueue.Count, _solveTraPlayerSettings.CurrentPlayIndex));
                LogManager.Instance.Log(string.Format("fillMediaQueue (after), size: {0}, index: {1}", _solveTraPlayerSettings.MediaQueue.Count, _solveTraPlayerSettings.CurrentPlayIndex), Log.INFO);
            }
        }

        private void PlayNextMediaAfter(TimeSpan delay)
        {
            // Any pending retry is removed first, so only one Tick handler is ever attached and
            // the delay starts again from zero.
            this.ClosePlayNextMediaHandler();
            this._playNextMediaDispatcherTimer.Interval = delay;
            this._playNextMediaEventHandler = new EventHandler(PlayNextMediaHandler);
            this._playNextMediaDispatcherTimer.Tick += this._playNextMediaEventHandler;
            this._playNextMediaDispatcherTimer.Start();
        }

        private void PlayNextMediaHandler(object sender, EventArgs e)
        {
            // Unhooking before playing makes the tick fire once; PlayNextMedia may then schedule a
            // fresh retry.
            this.ClosePlayNextMediaHandler();
            this.PlayNextMedia();
        }

        private void ClosePlayNextMediaHandler()
        {
            // Does nothing when no retry is pending; otherwise it detaches the handler and stops
            // the timer.
            if (this._playNextMediaEventHandler != null)
            {
                this._playNextMediaDispatcherTimer.Tick -= this._playNextMediaEventHandler;
                this._playNextMediaDispatcherTimer.Stop();
                this._playNextMediaEventHandler = null;
            }
        }

        /// <summary>
        /// Chooses the item at the play index, builds a view for its type and starts it. Any item
        /// that cannot be used leads to a retry 100 ms later through the timer, and the attempt
        /// counter ends the loop once it passes the plan size.
        /// </summary>
        private void PlayNextMedia(bool isClearOldMediaQueue = false)
        {
            // Checked first so that nothing new starts while the player is being disposed.
            if (ScreenSaverManager.Instance.IsPlayerDisposingStarted)
            {
                Trace.WriteLine("Player is being disposed, stop anthing to do");
                LogManager.Instance.Log("Player is being disposed, stop anthing to do", Log.INFO);
                return;
            }

            PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
            if (playerConfig is null)
            {
                Trace.WriteLine("SolveTra :: Player config not found.");
                LogManager.Instance.Log("SolveTra :: Player config not found.", Log.INFO);
                return;
            }

            // After StopPlay, every later call ends here, including those made by completion
            // callbacks and timer retries.
            if (isStopPlay == true)
            {
                Trace.WriteLine("Play is interrupted");
                LogManager.Instance.Log("Play is interrupted", Log.INFO);
                return;
            }

            // Tops up, or clears and refills, the queue before the index is read.
            FillMediaQueue(isClearOldMediaQueue);

            
            MediaInfo.MediaType mediaType;
            lock (_solveTraPlayerSettings.MediaQueue)
            {
                // Reached, for example, when the plan is empty or filling threw. CheckMediaPlan
                // runs while the lock is held, and its own fill can take the same lock again on
                // this thread.
                if (_solveTraPlayerSettings.MediaQueue.Count == 0)
                {
                    Trace.WriteLine("SolveTra :: Media queue is empty.");
                    LogManager.Instance.Log("SolveTra :: Media queue is empty.", Log.INFO);
                    CheckMediaPlan();

                    return;
                }

                long mediaPlanSize = _solveTraPlayerSettings.MediaPlan.Count;

                Trace.WriteLine("SolveTra :: _playNextMediaCounter: " + _playNextMediaCounter +", mediaPlanSize: "+ mediaPlanSize);
                LogManager.Instance.Log("SolveTra :: _playNextMediaCounter: " + _playNextMediaCounter + ", mediaPlanSize: " + mediaPlanSize, Log.INFO);
                if (_playNextMediaCounter++ > mediaPlanSize)
                {
                    Trace.WriteLine("SolveTra :: No file available to play");
                    LogManager.Instance.Log("SolveTra :: No file available to play", Log.INFO);
                    DismissSolveTraPlayerPopupWindow();
                    _playNextMediaCounter = 0;
                    return;
                }

                Trace.WriteLine("SolveTra :: Index:before " + _solveTraPlayerSettings.CurrentPlayIndex);
                LogManager.Instance.Log("SolveTra :: Index:before " + _solveTraPlayerSettings.CurrentPlayIndex, Log.INFO);
                // The logs around this property read show the play index before and after it; the
                // value returned is the index used below.
                int index = _solveTraPlayerSettings.GetAndIncrementPlayIndex;
                Trace.WriteLine("SolveTra :: Index: After " + _solveTraPlayerSettings.CurrentPlayIndex);
                LogManager.Instance.Log("SolveTra :: Index: After " + _solveTraPlayerSettings.CurrentPlayIndex, Log.INFO);

                // An index past the end, or -1, means the queue has been used up. The queue is
                // refilled without clearing, the index is set to 0 and the next attempt runs after
                // 100 ms. For example, a 12-item queue read at index 12 takes this path.
                if (index >= _solveTraPlayerSettings.MediaQueue.Count || index == -1)
                {
                    FillMediaQueue(false);
                    _solveTraPlayerSettings.CurrentPlayIndex = 0;
                    PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));
                    return;
                }

                _mediaInfo = _solveTraPlayerSettings.MediaQueue.ElementAt(index);

                if (_mediaInfo == null)
                {
                    Trace.WriteLine("SolveTra :: Media info is null");
                    LogManager.Instance.Log("SolveTra :: Media info is null", Log.INFO);
                    PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));
                    return;
                }

                // Get valid media info, already fetched data is not valid due to time limit
                if (_mediaInfo == null || MediaInfo.GetValidMediaToBePlayed(_mediaInfo, false, PlayerApp.Instance.IsLiveOverride,
 					playerConfig, MediaInfo.HasExclusive(_solveTraPlayerSettings.MediaQueue)) == null)
                {
                    // The item is also skipped when GetValidMediaToBePlayed returns null. That
                    // check uses the live-override flag, the config and whether the queue holds an
                    // exclusive item, and its non-null result is not used further.
                    Trace.WriteLine("SolveTra :: Media info is null");
                    LogManager.Instance.Log("SolveTra :: Media info is null", Log.INFO);
                    PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));
                    return;
                }

            }

            // Read outside the lock from the field set above.
            mediaType = _mediaInfo.GetMediaType();

            Trace.WriteLine("SolveTra :: fileName: " + _mediaInfo.FileName + ", mediaType: " + mediaType + ", local: "
                    + _mediaInfo.IsExistsLocal);
            LogManager.Instance.Log("SolveTra :: fileName: " + _mediaInfo.FileName + ", mediaType: " + mediaType + ", local: "
                    + _mediaInfo.IsExistsLocal, Log.INFO);
            
            // Published to the settings before the view is built, and set again once a player
            // exists.
            _solveTraPlayerSettings.CurrentMediaInfo = _mediaInfo;

            // Only the video, network-stream and ISM/DB views are an ICICMediaPlayer; for the other
            // types _solvetraMediaPlayer is cleared after the switch, and Dispose relies on that
            // field.
            switch (mediaType)
            {
                case MediaInfo.MediaType.VIDEO:
                case MediaInfo.MediaType.FLV:
                    this._mediaViewControl = new MediaView.VLCVideo();
                    this._iMediaPlayer = this._mediaViewControl as IMediaPlayer;
                    this._solvetraMediaPlayer = this._mediaViewControl as ICICMediaPlayer;
                    break;
                case MediaInfo.MediaType.RTSP:
                case MediaInfo.MediaType.UDP:
                case MediaInfo.MediaType.RTMP:
					{
					_mediaViewControl = new MediaView.NetworkStream();	
					this._iMediaPlayer = this._mediaViewControl as IMediaPlayer;
					this._solvetraMediaPlayer = this._mediaViewControl as ICICMediaPlayer;
					}
                    break;
                case MediaInfo.MediaType.ISM:
                case MediaInfo.MediaType.DB_ISM:
                case MediaInfo.MediaType.DB_BROADCAST:
                    this._mediaViewControl = new MediaView.VideoStream();
                    this._iMediaPlayer = this._mediaViewControl as IMediaPlayer;
                    this._solvetraMediaPlayer = this._mediaViewControl as ICICMediaPlayer;
                    break;
                case MediaInfo.MediaType.IMAGE:
                    this._mediaViewControl = new MediaView.ImageView();
                    this._iMediaPlayer = this._mediaViewControl as IMediaPlayer;
                    break;
                case MediaInfo.MediaType.YOUTUBE:
                    this._mediaViewControl = new MediaView.Youtube();
                    this._iMediaPlayer = this._mediaViewControl as IMediaPlayer;
                    break;
                case MediaInfo.MediaType.LINK:
                    this._mediaViewControl = new MediaView.Web();
                    this._iMediaPlayer = this._mediaViewControl as IMediaPlayer;
                    break;

                case MediaInfo.MediaType.DRM:
                case MediaInfo.MediaType.DB_DRM:
                    {
                        this._mediaViewControl = new MediaView.DRM();
                        this._iMediaPlayer = this._mediaViewControl as IMediaPlayer;
                        break;
                    }
                case MediaInfo.MediaType.PDF:
                    this._mediaViewControl = new MediaView.PDF();
                    this._iMediaPlayer = this._mediaViewControl as IMediaPlayer;
                    break;
                default:
                    {
                        // Unknown types return without touching the view fields, so _iMediaPlayer
                        // still refers to the previous item's player until the retry runs.
                        PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));
                    }
                    return;
            }
            // The DRM and PDF views cannot play an item, so it is skipped like an unknown type.
            if (this._iMediaPlayer == null)
            {
                PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));
                return;
            }
            _solveTraPlayerSettings.CurrentMediaInfo = _mediaInfo;
            this._solvetraMediaPlayer = this._mediaViewControl as ICICMediaPlayer;
            // A started item ends the run of failed attempts.
            _playNextMediaCounter = 0;

            // Set before subscribing and playing, so a CheckMediaPlan call that arrives during
            // Prepare or Play only records a clear request.
            this._isPlaying = true;
            // Registers this control for the view's callbacks, including OnComplete, which drives
            // the next item.
            this._iMediaPlayer.SubscribeIMediaPlayState(this);
            this._iMediaPlayer.SubscribeIBaseMedia(this);
            this._iMediaPlayer.Prepare(this._mediaInfo);

            // Mute is set after Prepare and before Play.
            CheckPlayerAndMediaUseAudioAndSet(playerConfig);

            _iMediaPlayer.Play(); 
        }

        private void CheckPlayerAndMediaUseAudioAndSet(PlayerConfig playerConfig)
        {
            // Audio rules apply only when ContentType is present and is not "A" in any case;
            // otherwise the view keeps its own mute state. With AudioDevice "1" and UseAudio true
            // the view is unmuted; any other AudioDevice value mutes it.
            if (playerConfig != null && playerConfig.ContentType != null && playerConfig.ContentType.ToUpper() != "A")
            {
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

        public void RefreshMediaQueue(bool isForceReset=false)
        {
            // A forced refresh with a current player disposes that player, continues at once with
            // a cleared queue through OnComplete(true), and then clears the urgent-change flag.
            // Otherwise CheckMediaPlan is asked for a clear, which is deferred while an item is
            // playing.
            if (isForceReset && _iMediaPlayer != null) // Not from BasePlayer, from other
            {
                _iMediaPlayer.Dispose();

                OnComplete(true);
                PlayerApp.Instance.IsMediaPlanUrgentChange = false;
            }
            else
            {
                CheckMediaPlan(true);
            }
        }

   

        public void OnContentRenderComplete()
        {
            // The new view is placed in the container only once it has rendered, so the previous
            // view stays visible until then.
            AddMediaFrameToPlayerContainer(this._mediaViewControl);
        }

        public void AddMediaFrameToPlayerContainer(UserControl userControl)
        {
            this._mediaViewControl = userControl;

            // Keeps a single view in the container by replacing the child at index 0 instead of
            // adding beside it.
            if(SolveTraPlayerContainer.Children.Count == 0)
            {
                SolveTraPlayerContainer.Children.Add(userControl);
            }
            else
            {
                SolveTraPlayerContainer.Children.RemoveAt(0);
                SolveTraPlayerContainer.Children.Add(userControl);
            }



            _lastMediaViewControl = _mediaViewControl;
        }

        public void OnComplete(DateTime startTime, DateTime endTime, MediaInfo mediaInfo, bool isError = false)
        {
            
            // Unsubscribes the finished view before deciding whether to move on.
            if (this._iMediaPlayer != null)
            {
                this._iMediaPlayer.UnSubscribeIMediaPlayState();
                this._iMediaPlayer.UnSubscribeIBaseMedia();
            }


            // Dispose sets this flag before disposing the player. This branch absorbs one
            // completion and resets the flag, so a disposed control does not start another item.
            if (_isSolveTraPlayerGoingToBeClosed)
            {
                Trace.WriteLine("SolveTra Player is closed, do not need to play next.");
                LogManager.Instance.Log("SolveTra Player is closed, do not need to play next.", Log.INFO);
                _isSolveTraPlayerGoingToBeClosed = false;
            }
            else if (mediaInfo == null)
            {
                // A completion without an item moves on in the same way, just without the
                // completion log.
                this._isPlaying = false;
                this.PlayNextMedia();
            }
            else
            {

                Trace.WriteLine(string.Format("SolveTra:: onCompletion: startTime: {0}, endTime: {1}, {2}",
            startTime.ToString("dd-MM-yyyy HH:mm:ss"), endTime.ToString("dd-MM-yyyy HH:mm:ss"),
                  "[" + mediaInfo.FileName + ", " + mediaInfo.PlayBlockTitle + "] ______________________________________________________"));
                LogManager.Instance.Log(string.Format("SolveTra:: onCompletion: startTime: {0}, endTime: {1}, {2}",
            startTime.ToString("dd-MM-yyyy HH:mm:ss"), endTime.ToString("dd-MM-yyyy HH:mm:ss"),
                  "[" + mediaInfo.FileName + ", " + mediaInfo.PlayBlockTitle + "]"), Log.INFO);

                this._isPlaying = false;
                this.PlayNextMedia();

            }
        }

        /// <summary>
        /// Used for forced restarts: clears the playing state and moves on with the requested clear
        /// flag. Unlike the other overload, it does not check the closing flag.
        /// </summary>
        public void OnComplete(bool isClearOldMediaQueue = false)
        {
            _isPlaying = false;
            Trace.WriteLine("SolveTra :: OnComplete invoking only with isClearOldMediaQueue..."+isClearOldMediaQueue);
            LogManager.Instance.Log("SolveTra :: OnComplete invoking only with isClearOldMediaQueue..." + isClearOldMediaQueue, Log.INFO);

            if (this._iMediaPlayer != null)
            {
                this._iMediaPlayer.UnSubscribeIMediaPlayState();
                this._iMediaPlayer.UnSubscribeIBaseMedia();
            }

            PlayNextMedia(isClearOldMediaQueue);
        }

        public void OnStarted(DateTime startTime, double mediaDuration, DorreZo.Models.ResponseData.MediaInfo mediaInfo)
        {
            // Only logs. mediaInfo is dereferenced here, so it must not be null.
            Trace.WriteLine(string.Format("SolveTra :: onStarted: startTime: {0} durationGot: {1}, duration: {2}, {3}",
                startTime.ToString("dd-MM-yyyy HH:mm:ss"), mediaDuration, mediaInfo.Duration,
                 "[" + mediaInfo.FileName + ", " + mediaInfo.PlayBlockTitle + "] ++++++++++++++++++++++++++++++++++++++++++++++++++++++++"));

            LogManager.Instance.Log(string.Format("SolveTra :: onStarted: startTime: {0} durationGot: {1}, duration: {2}, {3}",
                 startTime.ToString("dd-MM-yyyy HH:mm:ss"), mediaDuration, mediaInfo.Duration,
                  "[" + mediaInfo.FileName + ", " + mediaInfo.PlayBlockTitle + "] "), Log.INFO);

        }

       
        public void OnProgress(long currentPosition, double mediaDuration, DorreZo.Models.ResponseData.MediaInfo mediaInfo)
        {

        }

        /// <summary>
        /// Set by Dispose, then read and reset by the completion callback that carries start and
        /// end times.
        /// </summary>
        private bool _isSolveTraPlayerGoingToBeClosed = false;

         public void StopPlay()
        {
            // Stops future items only; the current item keeps playing, and PlayNextMedia returns
            // early after it completes.
            isStopPlay = true;

        }

        public void Dispose()
        {
            // The player is disposed only when a view is in the container, preferring the
            // ICICMediaPlayer reference, and the closing flag is set just before that. A player
            // whose view has not yet been added is not disposed here.
            if (SolveTraPlayerContainer.Children.Count > 0)
            {
                if (_solvetraMediaPlayer != null)
                {
                    _isSolveTraPlayerGoingToBeClosed = true;
                    _solvetraMediaPlayer.Dispose();
                }
                else if (_iMediaPlayer != null)
                {
                    _isSolveTraPlayerGoingToBeClosed = true;
                    _iMediaPlayer.Dispose();
                }

                SolveTraPlayerContainer.Children.Clear();
            }

            // Cancels a pending retry so that the timer cannot call PlayNextMedia after disposal.
            ClosePlayNextMediaHandler();
        }

        public void SchedulePlayNextMediaToPlay(IMediaPlayState mediaPlayState, MediaInfo mediaInfo, DateTime mediaPlayStartTime, CefSharp.Wpf.ChromiumWebBrowser chromiumWebBrowser = null, bool isError = false)
        {
        }

        public void CloseCurrentMediaDispatcherIfAny()
        {
 
        }
    }
}
