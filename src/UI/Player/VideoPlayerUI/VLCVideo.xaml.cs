/*
 * Plays one local video file through libvlc inside this control's VideoContainer and tells a
 * subscribed IMediaPlayState when playback starts and ends. Prepare builds a VlcControl and its
 * player, hooks the end, error, opening and log events and sets the file as media. Play then
 * records the start time, reports the start and arms a backup timer before starting VLC. Playback
 * ends by the VLC end event, the VLC error event or the timer tick; each disarms the timer and
 * calls Dispose, which queues the completion report and releases the player and control on a
 * worker thread. Prepare must run before Play, since Play reads the duration from the stored media
 * info.
 */
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Vlc.DotNet.Core;
using Vlc.DotNet.Wpf;

namespace DorreZo.UI.Player.VideoPlayerUI
{
    /// <summary>
    /// Interaction logic for VLCVideo.xaml
    /// </summary>
    public partial class VLCVideo : UserControl, IMediaPlayer
    {
        /// <summary>
        /// Backup end for each clip, armed in Play for the clip duration plus five seconds and
        /// disarmed whenever playback ends by another route; the one timer is reused for every
        /// clip.
        /// </summary>
        private DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// Set by Prepare; Play reads its duration, and the completion report reads it when that
        /// report runs.
        /// </summary>
        private MediaInfo _mediaInfo;

        /// <summary>
        /// The control hosting the video, added to VideoContainer by PrepareVLCPlayer and set to
        /// null once released.
        /// </summary>
        private VlcControl _mediaVLCPlayerElement;

        /// <summary>
        /// The libvlc player owned by the control above; null before Prepare and after release, and
        /// every call on it is skipped then.
        /// </summary>
        private VlcMediaPlayer _vlcMediaPlayer;

        /// <summary>
        /// Listener for start, render and completion; each call checks it for null, so with no
        /// listener nothing is reported.
        /// </summary>
        private IMediaPlayState _iMediaPlayState;

        private IBaseMedia _iBaseMedia;

        /// <summary>
        /// Tick handler of the armed backup end, kept so it can be detached; null when none is
        /// armed.
        /// </summary>
        private EventHandler _playNextMediaEventHandler;

        private static VLCVideo _instance;
        /// <summary>
        /// Creates one shared control on first read and returns it afterwards; the public
        /// constructor still allows separate instances.
        /// </summary>
        public static VLCVideo Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VLCVideo();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Set at each Play and sent as the start of play in both the start and the completion
        /// reports.
        /// </summary>
        private DateTime _mediaPlayStartTime;

        public VLCVideo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order is start report, backup timer, render report, then VLC Play, so the timer is
        /// armed even if VLC never raises an end event. Without Prepare, reading the duration
        /// throws; the error is only logged, nothing plays and no timer is armed.
        /// </summary>
        public void Play()
        {
            try
            {
                _mediaPlayStartTime = DateTime.Now;
                if (_iMediaPlayState != null)
                {
                    _iMediaPlayState.OnStarted(_mediaPlayStartTime, Convert.ToDouble(_mediaInfo.Duration), _mediaInfo);
                }
                SchedulePlayNextMediaToPlay();
                if (_iMediaPlayState != null)
                {
                    _iMediaPlayState.OnContentRenderComplete();
                }
                // With no player this does nothing, and the armed timer later runs the release
                // route, which reports completion.
                _vlcMediaPlayer?.Play();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Error in playing media:- {ex.Message}");
                LogManager.Instance.Log($"Error in playing media:- {ex.Message}");
            }
        }

        public void Pause()
        {
            // Does nothing without a player; the backup timer keeps counting while paused, so the
            // clip still ends at its tick.
            _vlcMediaPlayer?.Pause();
        }

        public void SetMute(bool isMute)
        {
            if (_vlcMediaPlayer != null)
            {
                _vlcMediaPlayer.Audio.IsMute = isMute;
            }
        }

        /// <summary>
        /// Tick route: detaches the timer first so it does not tick again, then runs the common
        /// release.
        /// </summary>
        private void DisposeAndRemoveNextPlayIfScheduled()
        {
            ClosePlayNextMediaToPlayDispatcherIfAny();
            Dispose();
        }

        /// <summary>
        /// async void, so callers such as the timer tick and PlayCompleted return while native
        /// release runs on a worker thread; errors there are logged, not passed back.
        /// </summary>
        private async void Dispose()
        {
            try
            {
                // Completion is posted to the dispatcher through the thread pool so the
                // scheduler hears of it without waiting on native release. It is reported also
                // when setup failed and there is no player.
                OnComplete();
                // The player is released in every state but Stopped, which only the release
                // below sets, so a release already under way is not run twice.
                if (_vlcMediaPlayer != null
                && _vlcMediaPlayer.State != Vlc.DotNet.Core.Interops.Signatures.MediaStates.Stopped)
                {
                    // Handlers are detached before Stop so events raised during teardown do not
                    // reach PlayCompleted; then the media, the player and the hosting control are
                    // freed in that order.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            _vlcMediaPlayer.EndReached -= OnMediaEnded;
                            _vlcMediaPlayer.EncounteredError -= OnMediaFailed;
                            _vlcMediaPlayer.Opening -= OnMediaOpening;
                            _vlcMediaPlayer.Log -= OnLog;
                            _vlcMediaPlayer.Stop();
                            _vlcMediaPlayer.GetMedia()?.Dispose();
                            _vlcMediaPlayer.Dispose();
                            _vlcMediaPlayer = null;
                            if (_mediaVLCPlayerElement != null)
                            {
                                _mediaVLCPlayerElement.SourceProvider.Dispose();
                                _mediaVLCPlayerElement.Dispose();
                                _mediaVLCPlayerElement = null;
                            }

                            // Invoke blocks this worker until the UI thread has changed the
                            // container, the only thread that may; Clear removes every child, not
                            // only this control.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                if (VideoContainer != null && VideoContainer.Children != null && VideoContainer.Children.Count > 0)
                                    VideoContainer.Children.Clear();
                            }));
                        }
                        catch (Exception ex)
                        {
                            // A failure at any step leaves the later steps undone and is only
                            // logged.
                            Trace.WriteLine("Release VLC object: step 12 >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>" + ex.Message);
                            LogManager.Instance.Log("Release VLC object: step 12 " + ex.Message);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Dispose::Error in disposing vlc player:: + " + ex.Message);
                LogManager.Instance.Log("Dispose::Error in disposing vlc player:: + " + ex.Message);
            }
        }

        /// <summary>
        /// Queues the report through the thread pool back onto the dispatcher, so Dispose goes on
        /// without waiting; listener, start time and media info are read when the action runs, not
        /// when it is queued.
        /// </summary>
        private void OnComplete()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(_ => Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (_iMediaPlayState != null)
                {
                    _iMediaPlayState.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
                }
            })));
        }

        /// <summary>
        /// Stores the media info first, since PrepareVLCPlayer builds the file path from it.
        /// </summary>
        public void Prepare(MediaInfo mediaInfo)
        {
            _mediaInfo = mediaInfo;
            PrepareVLCPlayer();
        }

        /// <summary>
        /// Detaches any earlier handler first so only one tick handler is attached. Example: a
        /// Duration of 30 gives an interval of 35 seconds from Play.
        /// </summary>
        private void SchedulePlayNextMediaToPlay()
        {
            ClosePlayNextMediaToPlayDispatcherIfAny();
            _playNextMediaEventHandler = (object e, EventArgs f) =>
            {
                DisposeAndRemoveNextPlayIfScheduled();
            };
            if (_playNextMediaDispatcherTimer != null)
            {
                _playNextMediaDispatcherTimer.Tick += _playNextMediaEventHandler;
                _playNextMediaDispatcherTimer.Interval = TimeSpan.FromSeconds(Convert.ToDouble(_mediaInfo.Duration) + 5);
                _playNextMediaDispatcherTimer.Start();
            }
        }

        /// <summary>
        /// Does nothing when no handler is armed, so every end route can call it unchecked.
        /// </summary>
        private void ClosePlayNextMediaToPlayDispatcherIfAny()
        {
            if (_playNextMediaEventHandler != null)
            {
                _playNextMediaDispatcherTimer.Tick -= _playNextMediaEventHandler;
                _playNextMediaDispatcherTimer.Stop();
                _playNextMediaEventHandler = null;
            }
        }

        public void SubscribeIMediaPlayState(IMediaPlayState mediaPlayState)
        {
            _iMediaPlayState = mediaPlayState;
        }

        private void PrepareVLCPlayer()
        {
            try
            {
                // get the directory where the libvlc wrappers are stored
                var currentAssembly = System.Reflection.Assembly.GetEntryAssembly();
                var currentDirectory = new System.IO.FileInfo(currentAssembly.Location).DirectoryName;
                // IntPtr.Size is 4 in a 32-bit process, giving libvlc\win-x86 beside the entry
                // assembly; any other size gives libvlc\win-x64.
                var libDirectory = new System.IO.DirectoryInfo(System.IO.Path.Combine(currentDirectory, @"libvlc", System.IntPtr.Size == 4
                                                                    ? "win-x86" : "win-x64"
                                                    ));

                // The same options go to player creation and to SetMedia.
                string[] options = { "avcodec-hw=any" };
                _mediaVLCPlayerElement = new VlcControl();
                _mediaVLCPlayerElement.SourceProvider.CreatePlayer(libDirectory, options);

                _vlcMediaPlayer = _mediaVLCPlayerElement.SourceProvider.MediaPlayer;
                _vlcMediaPlayer.Log += OnLog;
                _vlcMediaPlayer.Video.FullScreen = true;
                _vlcMediaPlayer.EndReached += OnMediaEnded;
                _vlcMediaPlayer.EncounteredError += OnMediaFailed;
                _vlcMediaPlayer.Opening += OnMediaOpening;
                // The path joins the media folder and the file name; a Uri that is not absolute
                // throws into the catch below.
                _vlcMediaPlayer.SetMedia(new Uri($"{PlayerApp.MEDIA_GARVEVIO_FOLDER_PATH}\\{_mediaInfo.FileName}", UriKind.Absolute), options);
                VideoContainer.Children.Add(_mediaVLCPlayerElement);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                LogManager.Instance.Log(ex.Message);
                // A failed setup still runs the end route, so the listener receives a completion
                // although nothing played.
                PlayCompleted();
            }
        }

        /// <summary>
        /// Release the player when the media has ended
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnMediaEnded(object sender, VlcMediaPlayerEndReachedEventArgs args)
        {
            PlayCompleted();
        }

        /// <summary>
        /// libvlc log messages are received here and discarded.
        /// </summary>
        private void OnLog(object sender, VlcMediaPlayerLogEventArgs args)
        {

        }

        private void OnMediaOpening(object sender, VlcMediaPlayerOpeningEventArgs args)
        {
            Trace.WriteLine("Media in opening");
            LogManager.Instance.Log("Media in opening");
        }

        /// <summary>
        /// Shared end route for the VLC events and a failed setup: on the UI thread it disarms the
        /// timer, then releases. Invoke waits for the UI thread and runs inline when already on it.
        /// </summary>
        private void PlayCompleted()
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ClosePlayNextMediaToPlayDispatcherIfAny();
                Dispose();
            }));
        }

        /// <summary>
        /// An error ends the clip exactly like a normal end, with the same report.
        /// </summary>
        private void OnMediaFailed(object sender, VlcMediaPlayerEncounteredErrorEventArgs args)
        {
            PlayCompleted();
        }

        /// <summary>
        /// Interface callers reach the private asynchronous release through this explicit
        /// implementation.
        /// </summary>
        void IMediaPlayer.Dispose()
        {
            Dispose();
        }

        /// <summary>
        /// Later reports are skipped, including a completion queued by OnComplete that has not yet
        /// run.
        /// </summary>
        public void UnSubscribeIMediaPlayState()
        {
            _iMediaPlayState = null;
        }

        /// <summary>
        /// Stores the reference, replacing any earlier one; UnSubscribeIBaseMedia clears it.
        /// </summary>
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
