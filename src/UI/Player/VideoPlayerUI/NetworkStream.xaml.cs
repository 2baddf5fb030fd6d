/*
 * Plays a media item from a URI through a libVLC player hosted in a VlcControl, and reports start
 * and completion to a subscribed play-state listener. Prepare stores the MediaInfo and builds the
 * player, attaching end, error, opening and log handlers and setting the media. Play reports the
 * start, arms a dispatcher timer for Duration plus five seconds, reports that rendering is
 * complete and starts playback. The item ends on whichever comes first: end reached, an error, a
 * setup failure or the timer. Each of these paths stops the timer and runs Dispose, which reports
 * completion and then tears down the player on a background task. One timer is shared by every
 * item, so any armed schedule is removed before a new one is added.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Vlc.DotNet.Wpf;
using Vlc.DotNet.Core;
using DorreZo.Manager;
using DorreZo.Listener;
using DorreZo.Models.ResponseData;
using System.Windows.Controls;
using DorreZo.Utils;
using Vlc.DotNet.Core.Interops.Signatures;
using System.Threading;

namespace DorreZo.UI.Player.VideoPlayerUI
{
    public sealed partial class NetworkStream : IMediaPlayer
    {
        private MediaInfo _mediaInfo;
        private VlcControl _mediaVLCPlayerElement;
        private VlcMediaPlayer _vlcMediaPlayer;
        private IMediaPlayState _iMediaPlayState;
        private IBaseMedia _iBaseMedia;
        private EventHandler _playNextMediaEventHandler;
        private DateTime _mediaPlayStartTime;

        //using sync dispatche timer to not to create new thread
        private System.Windows.Threading.DispatcherTimer _playNextMediaDispatcherTimer = new System.Windows.Threading.DispatcherTimer();

        private static NetworkStream _instance;
        /// <summary>
        /// Created on first read and reused after that; the public constructor still allows
        /// separate instances.
        /// </summary>
        public static NetworkStream Instance
        {
            get
            {
                if (_instance is null)
                {
                    _instance = new NetworkStream();
                }

                return _instance;
            }
        }
        public NetworkStream()
        {
            InitializeComponent();
        }
        public void Play()
        {
            try
            {
                _mediaPlayStartTime = DateTime.Now;
                if (_iMediaPlayState is not null)
                {
                    _iMediaPlayState.OnStarted(_mediaPlayStartTime, Convert.ToDouble(_mediaInfo.Duration), _mediaInfo);
                }
                // The fallback timer is armed before VLC starts, so its interval is counted from
                // the start time.
                SchedulePlayNextMediaToPlay();
                
                if (_iMediaPlayState is not null)
                {
                    _iMediaPlayState.OnContentRenderComplete();
                }
                // After a failed Prepare this field is null and playback is skipped.
                if (_vlcMediaPlayer is not null)
                    _vlcMediaPlayer.Play();
            }
            catch(Exception ex)
            {
                Trace.WriteLine("Error in playing media:- "+ex.Message);
                LogManager.Instance.Log("Error in playing media:- " + ex.Message);
            }
        }

        public void Pause()
        {
            if (_vlcMediaPlayer is not null)
                _vlcMediaPlayer.Pause();
        }

        public void SetMute(bool isMute)
        {
            if (_vlcMediaPlayer is not null)
            {
                _vlcMediaPlayer.Audio.IsMute = isMute;
            }
        }

        /// <summary>
        /// Stopping the timer first makes sure a timer tick cannot fire again while the teardown is
        /// running.
        /// </summary>
        private void DisposeAndRemoveNextPlayIfScheduled()
        {
            ClosePlayNextMediaToPlayDispatcherIfAny();
            Dispose();
        }
        /// <summary>
        /// Because this method is async void, callers cannot await it. It returns at the first
        /// await, before the player is released, and errors inside the background task are caught
        /// there.
        /// </summary>
        private async void Dispose()
        {
            try
            {
                // Completion is reported in every state, also when setup failed and there is no
                // player.
                OnComplete();
                if (_vlcMediaPlayer is not null)
                {
                    // Teardown runs in every state but Stopped, which only the teardown below
                    // sets, so a teardown already under way is not run twice.
                    if (_vlcMediaPlayer.State != MediaStates.Stopped)
                    {
                        // The blocking Stop and Dispose calls run on a pool thread, which keeps
                        // them off the UI thread.
                        await Task.Run(() =>
                        {
                            try
                            {
                                // The handlers are detached before Stop, so events raised while
                                // stopping do not reach PlayCompleted and start a second Dispose.
                                _vlcMediaPlayer.EndReached -= OnMediaEnded;
                                _vlcMediaPlayer.EncounteredError -= OnMediaFailed;
                                _vlcMediaPlayer.Opening -= OnMediaOpening;
                                _vlcMediaPlayer.Log -= OnLog;
                                _vlcMediaPlayer.Stop();
                                _vlcMediaPlayer.GetMedia()?.Dispose();
                                _vlcMediaPlayer.Dispose();
                                // Clearing the field makes Play, Pause and SetMute skip the
                                // player. It also makes a later Dispose skip the teardown.
                                _vlcMediaPlayer = null;
                                if (_mediaVLCPlayerElement is not null)
                                {
                                    _mediaVLCPlayerElement.SourceProvider.Dispose();
                                    _mediaVLCPlayerElement.Dispose();
                                    _mediaVLCPlayerElement = null;
                                }
                                // The container belongs to the UI thread, so clearing it is
                                // marshalled back to the dispatcher from the pool thread.
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (VideoContainer is not null && VideoContainer.Children is not null && VideoContainer.Children.Count > 0)
                                        VideoContainer.Children.Clear();
                                }));
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine("Release VLC object: step 12 >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>" + ex.Message);
                                LogManager.Instance.Log("Release VLC object: step 12" + ex.Message);
                            }
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine("Dispose::Error in disposing vlc player:: + " + ex.Message);
                LogManager.Instance.Log("Dispose::Error in disposing vlc player:: + " + ex.Message);
            }
        }

        /// <summary>
        /// The report is queued to the thread pool and then invoked on the dispatcher, so the
        /// listener is called later, not inside Dispose. It reads _mediaPlayStartTime and
        /// _mediaInfo at that later time.
        /// </summary>
        private void OnComplete()
        {
            ThreadPool.QueueUserWorkItem(delegate 
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_iMediaPlayState is not null)
                    {
                        _iMediaPlayState.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo);
                    }
                }));
            });
        }

        public void Prepare(MediaInfo mediaInfo)
        {
            _mediaInfo = mediaInfo;
            PrepareVLCPlayer();
        }

        private void SchedulePlayNextMediaToPlay()
        {
            ClosePlayNextMediaToPlayDispatcherIfAny();
            // The timer was created on the constructing thread, so Tick runs on that dispatcher;
            // the handler closes its own schedule, so it fires at most once per Play.
            _playNextMediaEventHandler = (e, f) =>
            {
                DisposeAndRemoveNextPlayIfScheduled();
            };
            if (_playNextMediaDispatcherTimer is not null)
            {
                _playNextMediaDispatcherTimer.Tick += _playNextMediaEventHandler;
                // With a Duration of 10, the interval is 15 seconds, so the timer only ends the
                // item after it overruns its expected end.
                _playNextMediaDispatcherTimer.Interval = TimeSpan.FromSeconds(Convert.ToDouble(_mediaInfo.Duration) + 5);
                _playNextMediaDispatcherTimer.Start();
            }
        }

        private void ClosePlayNextMediaToPlayDispatcherIfAny()
        {
            // The handler field also serves as the "armed" flag; clearing it makes repeated calls
            // do nothing.
            if (_playNextMediaEventHandler is not null)
            {
                _playNextMediaDispatcherTimer.Tick -= _playNextMediaEventHandler;
                _playNextMediaDispatcherTimer.Stop();
                _playNextMediaEventHandler = null;
            }
        }

        /// <summary>
        /// subscribes for a IMediaPlayState player
        /// </summary>
        /// <param name="mediaPlayState">Callback to pass back play status</param>
        public void SubscribeIMediaPlayState(IMediaPlayState mediaPlayState)
        {
            _iMediaPlayState = mediaPlayState;
        }

        /// <summary>
        /// Prepares and initalizes the vlc player for providing video/audio to the player
        /// </summary>
        private void PrepareVLCPlayer()
        {
            try
            {
                // Default installation path of VideoLAN.LibVLC.Windows
                var entryAssemblyDirectoryName = new FileInfo(Assembly.GetEntryAssembly().Location).DirectoryName;
                // The native library folder is chosen by pointer size: 4 bytes selects win-x86,
                // any other size selects win-x64.
                var libDirectory = new DirectoryInfo(System.IO.Path.Combine(entryAssemblyDirectoryName, "libvlc", IntPtr.Size == 4 ? "win-x86" : "win-x64"));
                // The same options are passed when the player is created and again with the media.
                var options = new[] { "avcodec-hw=any", "--no-drop-late-frames", "--no-skip-frames" };
                _mediaVLCPlayerElement = new VlcControl();
                _mediaVLCPlayerElement.SourceProvider.CreatePlayer(libDirectory, options);
                _vlcMediaPlayer = _mediaVLCPlayerElement.SourceProvider.MediaPlayer;
                _vlcMediaPlayer.EndReached += OnMediaEnded;
                _vlcMediaPlayer.EncounteredError += OnMediaFailed;
                //For debug purpose
                _vlcMediaPlayer.Log += OnLog;
                _vlcMediaPlayer.Opening += OnMediaOpening;
                // FileName is used directly as an absolute URI here, with no folder prefix.
                _vlcMediaPlayer.SetMedia(new Uri(_mediaInfo.FileName, UriKind.Absolute), options);
                // The control is added to the container here and removed again by the teardown in
                // Dispose.
                VideoContainer.Children.Add(_mediaVLCPlayerElement);

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                LogManager.Instance.Log("PrepareVLCPlayer: " + ex.Message);
                // A setup failure is routed through PlayCompleted, so completion is still reported
                // and the item ends.
                PlayCompleted();
            }
        }

        private void OnMediaEnded(object sender, VlcMediaPlayerEndReachedEventArgs args) => PlayCompleted();

        private void OnLog(object sender, VlcMediaPlayerLogEventArgs args)
        {
        }

        private void OnMediaOpening(object sender, VlcMediaPlayerOpeningEventArgs args)
        {
            Trace.WriteLine("Media in opening");
            LogManager.Instance.Log("Media in opening");
        }

        /// <summary>
        /// VLC events can arrive off the UI thread; Invoke runs the timer cleanup and Dispose on
        /// the dispatcher that owns the timer.
        /// </summary>
        private void PlayCompleted()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ClosePlayNextMediaToPlayDispatcherIfAny();
                Dispose();
            }));
        }

        private void OnMediaFailed(object sender, VlcMediaPlayerEncounteredErrorEventArgs args) => PlayCompleted();

        /// <summary>
        /// Callers that use the IMediaPlayer interface get the same completion report and teardown,
        /// and the call returns before the background release has finished.
        /// </summary>
        void IMediaPlayer.Dispose()
        {
            Dispose();
        }
        /// <summary>
        /// unsubscribes for IMediaPlayState event(will be used when the app is going to be closed)
        /// </summary>
        public void UnSubscribeIMediaPlayState()
        {
            _iMediaPlayState = null;
        }

        public void SubscribeIBaseMedia(IBaseMedia baseMedia)
        {
            _iBaseMedia = baseMedia;
        }

        public void UnSubscribeIBaseMedia()
        {
            _iBaseMedia = null;
        }
    }
}
