/*
 * Plays one stream, given as an absolute URI in the media info, through libvlc inside this
 * control's VideoContainer and tells a subscribed IMediaPlayState when playback starts and ends.
 * Prepare builds a VlcControl and its player, hooks the events and sets the stream as media. Play
 * records the start time, reports the start, arms a backup timer and starts VLC. The VLC end
 * event, the VLC error event and the timer tick all disarm the timer and call Dispose, which, when
 * a player exists, queues the completion report, takes player and control off their fields and
 * releases them on a worker thread. A failed Prepare also reports one completion.
 */
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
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
    /// Interaction logic for VideoStream.xaml
    /// </summary>
    public partial class VideoStream : UserControl, IMediaPlayer
    {
        /// <summary>
        /// Backup end armed by Play for the duration plus five seconds; the one timer is reused for
        /// every stream.
        /// </summary>
        private DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();

        private MediaInfo _mediaInfo;

        /// <summary>
        /// Hosting control; Dispose takes it off this field before releasing it.
        /// </summary>
        private VlcControl _mediaVLCPlayerElement;

        /// <summary>
        /// The libvlc player; null before Prepare and once Dispose has begun, and every call on it
        /// is skipped then.
        /// </summary>
        private VlcMediaPlayer _vlcMediaPlayer;

        private IMediaPlayState _iMediaPlayState;

        private IBaseMedia _iBaseMedia;

        /// <summary>
        /// Tick handler of the armed backup end; null when none is armed.
        /// </summary>
        private EventHandler _playNextMediaEventHandler;

        private static VideoStream _instance;
        /// <summary>
        /// Creates one shared control on first read; the public constructor still allows separate
        /// instances.
        /// </summary>
        public static VideoStream Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VideoStream();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Start of the current play, sent in the start report and in every completion report.
        /// </summary>
        private DateTime _mediaPlayStartTime;

        public VideoStream()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Order: start report, backup timer, render report, then VLC Play. Any exception, such as
        /// reading the duration before Prepare, is only logged.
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
            // Does nothing without a player; the backup timer keeps counting while paused.
            _vlcMediaPlayer?.Pause();
        }

        public void SetMute(bool isMute)
        {
            // Ignored when no player exists.
            if (_vlcMediaPlayer != null)
            {
                if (isMute)
                {
                    _vlcMediaPlayer.Audio.IsMute = isMute;
                }
                else
                {
                    _vlcMediaPlayer.Audio.IsMute = isMute;
                }
            }
        }

        /// <summary>
        /// Tick route: disarms the timer so it does not tick again, then releases.
        /// </summary>
        private void DisposeAndRemoveNextPlayIfScheduled()
        {
            ClosePlayNextMediaToPlayDispatcherIfAny();
            Dispose();
        }

        /// <summary>
        /// async void: callers return once the worker task starts, and release errors are logged
        /// inside rather than thrown.
        /// </summary>
        private async void Dispose()
        {
            try
            {
                // The player is released and completion raised in whatever state it is in.
                if (_vlcMediaPlayer != null)
                {
                    // Completion is queued only here, when a player exists, so a Dispose with
                    // nothing to release reports nothing.
                    OnComplete();
                    // The old player and control are taken off the fields here on the UI thread,
                    // so a second Dispose call finds no player and does nothing, and the release
                    // below never touches a player prepared for the next stream meanwhile.
                    var vlcMediaPlayer = _vlcMediaPlayer;
                    var mediaVLCPlayerElement = _mediaVLCPlayerElement;
                    _vlcMediaPlayer = null;
                    _mediaVLCPlayerElement = null;
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            // Handlers are detached before Stop so events raised during teardown
                            // do not reach PlayCompleted.
                            vlcMediaPlayer.EndReached -= OnMediaEnded;
                            vlcMediaPlayer.EncounteredError -= OnMediaFailed;
                            vlcMediaPlayer.Opening -= OnMediaOpening;
                            vlcMediaPlayer.Log -= OnLog;
                            vlcMediaPlayer.Stop();
                            vlcMediaPlayer.GetMedia()?.Dispose();
                            vlcMediaPlayer.Dispose();
                            if (mediaVLCPlayerElement != null)
                            {
                                mediaVLCPlayerElement.SourceProvider.Dispose();
                                mediaVLCPlayerElement.Dispose();
                            }

                            // Children of the container can only be changed on the UI thread, so
                            // the removal of the old control is marshalled back.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                // Removes only the old control, so a control already added for the
                                // next stream stays.
                                if (VideoContainer != null && VideoContainer.Children != null && VideoContainer.Children.Count > 0)
                                    VideoContainer.Children.Remove(mediaVLCPlayerElement);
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
        /// Queues the report through the thread pool back onto the dispatcher, so the caller does
        /// not wait; listener, start time and media info are read when the action runs.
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
        /// Stores the media info first, since PrepareVLCPlayer takes the stream URI from it.
        /// </summary>
        public void Prepare(MediaInfo mediaInfo)
        {
            _mediaInfo = mediaInfo;
            PrepareVLCPlayer();
        }

        /// <summary>
        /// Detaches any earlier handler first so one tick handler is attached at a time. Example: a
        /// Duration of 60 gives a 65-second interval.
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

        /// <summary>
        /// Same setup as the file player, except that the media URI is ISMFileName itself, which
        /// must be absolute or the Uri constructor throws into the catch.
        /// </summary>
        private void PrepareVLCPlayer()
        {
            try
            {
                // get the directory where the libvlc wrappers are stored
                var currentAssembly = System.Reflection.Assembly.GetEntryAssembly();
                var currentDirectory = new System.IO.FileInfo(currentAssembly.Location).DirectoryName;
                // A 32-bit process, where IntPtr.Size is 4, loads libvlc\win-x86; any other loads
                // libvlc\win-x64, both beside the entry assembly.
                var libDirectory = new System.IO.DirectoryInfo(System.IO.Path.Combine(currentDirectory, @"libvlc", System.IntPtr.Size == 4
                                                                    ? "win-x86" : "win-x64"
                                                    ));

                // The same options go to player creation and to SetMedia.
                string[] options = { "avcodec-hw=any" };
                _mediaVLCPlayerElement = new VlcControl();
                _mediaVLCPlayerElement.SourceProvider.CreatePlayer(libDirectory, options);

                _vlcMediaPlayer = _mediaVLCPlayerElement.SourceProvider.MediaPlayer;

                _vlcMediaPlayer.EndReached += OnMediaEnded;
                _vlcMediaPlayer.EncounteredError += OnMediaFailed;
                _vlcMediaPlayer.Log += OnLog;
                _vlcMediaPlayer.Opening += OnMediaOpening;
                _vlcMediaPlayer.SetMedia(new Uri(_mediaInfo.ISMFileName, UriKind.Absolute), options);
                VideoContainer.Children.Add(_mediaVLCPlayerElement);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                LogManager.Instance.Log("PrepareVLCPlayer: " + ex.Message);
                // Without a player Dispose has nothing to release, so completion is reported here.
                if (_vlcMediaPlayer == null)
                    OnComplete();
                // When the player was created before the failure, the Dispose run by this route
                // reports completion instead, so a failed setup yields one report either way.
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
            // VLC end event; PlayCompleted moves the release onto the UI thread.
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
        /// Shared end route: on the UI thread it disarms the timer, then releases. Invoke waits for
        /// the UI thread and runs inline when already on it.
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
        /// An error ends the stream exactly like a normal end.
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
        /// Later reports are skipped, including a queued completion that has not yet run.
        /// </summary>
        public void UnSubscribeIMediaPlayState()
        {
            _iMediaPlayState = null;
        }

        /// <summary>
        /// Stores the reference; UnSubscribeIBaseMedia clears it.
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
