/*
 * Plays the stream named by a MediaInfo's ISMFileName through a libvlc player hosted in a
 * Vlc.DotNet WPF control, and reports its lifecycle to one IMediaPlayState listener. Prepare loads
 * the native library for the process's bitness, creates the control and player, wires their events
 * and sets the media. Play reports the start, arms a fallback timer of Duration plus five seconds,
 * and starts the player. The end event, a player error and the timer all lead to Dispose, which
 * reports completion when a player is still held and releases player and control on a background
 * task. The two interface Dispose calls differ only in whether completion is reported.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using Vlc.DotNet.Core;

namespace DorreZo.SolveTraPlayer.UI.MediaView
{
    /// <summary>
    /// Interaction logic for VideoStream.xaml
    /// </summary>
    public partial class VideoStream : UserControl, IMediaPlayer, ICICMediaPlayer
    {
        private MediaInfo _mediaInfo;
        private Vlc.DotNet.Wpf.VlcControl _mediaVLCPlayerElement;
        /// <summary>
        /// Owned by the source provider of _mediaVLCPlayerElement; both fields are set together in
        /// Prepare and cleared together in Dispose.
        /// </summary>
        private VlcMediaPlayer _vlcMediaPlayer;
        private IMediaPlayState _iMediaPlayState;
        private IBaseMedia _iBaseMedia;

        private DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();
        private EventHandler _playNextMediaEventHandler;
        /// <summary>
        /// Set by Play; read by OnComplete when its queued callback runs.
        /// </summary>
        DateTime _mediaPlayStartTime;
        private static VideoStream _instance = null;

        /// <summary>
        /// Created lazily on first read; later reads return the same view, shared timer and
        /// listener included.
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

        public VideoStream()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Same order as the other views: OnStarted, fallback timer, OnContentRenderComplete, then
        /// playback. An exception is logged and not rethrown; if it comes after the timer is armed,
        /// the timer still ends the item.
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
                // Without a player, as after a failed Prepare or a finished release, only playback
                // is skipped; the listener has already heard OnStarted.
                _vlcMediaPlayer?.Play();

            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in playing media:- " + ex.Message);
                LogManager.Instance.Log("Error in playing media:- " + ex.Message);
            }
        }

        public void Pause()
        {
            _vlcMediaPlayer?.Pause();
        }

        public void SetMute(bool isMute)
        {
            if (_vlcMediaPlayer != null)
            {
                // Ignored before Prepare and once Dispose has cleared the player.
                _vlcMediaPlayer.Audio.IsMute = isMute;
            }
        }

        /// <summary>
        /// Timer path: the handler is detached first, then Dispose reports completion because its
        /// flag defaults to true.
        /// </summary>
        private void DisposeAndRemoveNextPlayIfScheduled()
        {
            ClosePlayNextMediaToPlayDispatcherIfAny();
            Dispose();
        }

        /// <summary>
        /// The listener is notified only when isNextMediaToBePlayed is true;
        /// ICICMediaPlayer.Dispose passes false to release without reporting completion. The
        /// player is released in whatever state it is in; the fields are cleared at once, so a
        /// second call does nothing.
        /// </summary>
        private async void Dispose(bool isNextMediaToBePlayed = true)
        {
            try
            {
                if (_vlcMediaPlayer != null)
                {
                    // Completion is only queued here and reaches the listener later on the
                    // dispatcher, possibly while the old player is still being released.
                    OnComplete(isNextMediaToBePlayed);
                    // The release works on its own references, so a player that the next item
                    // prepares on this view meanwhile is left alone.
                    VlcMediaPlayer vlcMediaPlayer = _vlcMediaPlayer;
                    Vlc.DotNet.Wpf.VlcControl mediaVLCPlayerElement = _mediaVLCPlayerElement;
                    // From here on SetMute, Pause and Play find no player, so they no longer reach
                    // this item while its release runs.
                    _vlcMediaPlayer = null;
                    _mediaVLCPlayerElement = null;
                    // This async void method returns to its caller at this await, so no caller can
                    // wait for the release or see its errors.
                    await Task.Run(() =>
                    {
                        try
                        {
                            // All four handlers come off before Stop, so nothing the old player
                            // raises while stopping reaches PlayCompleted again.
                            vlcMediaPlayer.EndReached -= OnMediaEnded;
                            vlcMediaPlayer.EncounteredError -= OnMediaFailed;
                            vlcMediaPlayer.Opening -= OnMediaOpening;
                            vlcMediaPlayer.Log -= OnLog;
                            vlcMediaPlayer.Stop();
                            // The media set in Prepare is disposed before the player holding it,
                            // then the control's source provider and the control itself.
                            vlcMediaPlayer.GetMedia()?.Dispose();
                            vlcMediaPlayer.Dispose();

                            if (mediaVLCPlayerElement != null)
                            {
                                mediaVLCPlayerElement.SourceProvider.Dispose();
                                mediaVLCPlayerElement.Dispose();
                            }

                            // Removing the control changes the visual tree, so it goes back to the
                            // dispatcher.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (VideoContainer != null && VideoContainer.Children != null && VideoContainer.Children.Count > 0)
                                    VideoContainer.Children.Remove(mediaVLCPlayerElement);
                            });
                        }
                        catch (Exception ex)
                        {
                            // A failure at any step is logged and ends the release there; later
                            // steps are skipped.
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
        /// Queued to the thread pool and invoked from there on the dispatcher, so the listener runs
        /// on the UI thread but never inside the Dispose call that queued it. _mediaInfo and
        /// _mediaPlayStartTime are read when the callback runs, not when it is queued.
        /// </summary>
        private void OnComplete(bool isNextMediaToBePlayed)
        {
            if (isNextMediaToBePlayed)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (_iMediaPlayState != null)
                        {
                            _iMediaPlayState.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
                        }
                    }));
            }
        }


        /// <summary>
        /// Each call creates a new control and player; an earlier one is released only by Dispose.
        /// </summary>
        public void Prepare(MediaInfo mediaInfo)
        {
            _mediaInfo = mediaInfo;
            PrepareVLCPlayer();
        }


        private void SchedulePlayNextMediaToPlay()
        {
            ClosePlayNextMediaToPlayDispatcherIfAny();
            _playNextMediaEventHandler = (e, f) =>
            {
                DisposeAndRemoveNextPlayIfScheduled();
            };
            if (_playNextMediaDispatcherTimer != null)
            {
                _playNextMediaDispatcherTimer.Tick += _playNextMediaEventHandler;
                // A 60 second item falls back after 65 seconds.
                _playNextMediaDispatcherTimer.Interval = TimeSpan.FromSeconds(Convert.ToDouble(_mediaInfo.Duration) + 5);
                _playNextMediaDispatcherTimer.Start();
            }
        }

        /// <summary>
        /// The timer is kept, so a later Play on the singleton can reuse it.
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
                // Native libraries are looked up beside the entry assembly: a 32-bit process
                // (IntPtr.Size 4) uses libvlc\win-x86, any other uses libvlc\win-x64.
                var assembly = Assembly.GetEntryAssembly();
                var executingDir = new FileInfo(assembly.Location).DirectoryName;
                var libDirectory = new DirectoryInfo(Path.Combine(executingDir, "libvlc", IntPtr.Size == 4 ? "win-x86" : "win-x64"));

                // The same option array is passed when the player is created and again when the
                // media is set.
                var options = new[] {
                    "avcodec-hw=any", //VideoLan HW accleration
                };

                _mediaVLCPlayerElement = new Vlc.DotNet.Wpf.VlcControl();
                _mediaVLCPlayerElement.SourceProvider.CreatePlayer(libDirectory, options);

                _vlcMediaPlayer = _mediaVLCPlayerElement.SourceProvider.MediaPlayer;
                // Dispose detaches each of these four handlers before stopping the player.
                _vlcMediaPlayer.EndReached += OnMediaEnded;
                _vlcMediaPlayer.EncounteredError += OnMediaFailed;
                _vlcMediaPlayer.Log += OnLog;
                _vlcMediaPlayer.Opening += OnMediaOpening;
                // ISMFileName must be an absolute URI; a relative one makes the Uri constructor
                // throw, and the catch then ends the item through Dispose, since the player
                // already exists.
                _vlcMediaPlayer.SetMedia(new Uri(_mediaInfo.ISMFileName, UriKind.Absolute), options);
                // Added without clearing the container; an earlier control leaves it only when its
                // own release removes it.
                VideoContainer.Children.Add(_mediaVLCPlayerElement);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                LogManager.Instance.Log(ex.Message);
                // If setup fails, completion goes through Dispose, which releases a created
                // player; without a player there is nothing to release, so it is reported here.
                if (_vlcMediaPlayer == null)
                {
                    OnComplete(true);
                }
                // Either way the item ends here, before Play, so the listener can get OnComplete
                // with no matching OnStarted.
                PlayCompleted();
            }
        }

        private void OnMediaEnded(object sender, VlcMediaPlayerEndReachedEventArgs args)
        {
            PlayCompleted();
        }

        /// <summary>
        /// Shared by the end, error and setup-failure paths. Invoke blocks the raising thread until
        /// the timer is closed and Dispose has handed the release to its task.
        /// </summary>
        private void PlayCompleted()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ClosePlayNextMediaToPlayDispatcherIfAny();
                Dispose();
            });
        }

        private void OnLog(object sender, VlcMediaPlayerLogEventArgs args)
        {
        }

        private void OnMediaOpening(object sender, VlcMediaPlayerOpeningEventArgs args)
        {
            Trace.WriteLine("Media in opening");
            LogManager.Instance.Log("Media in opening");
        }

        private void OnMediaFailed(object sender, Vlc.DotNet.Core.VlcMediaPlayerEncounteredErrorEventArgs args)
        {
            PlayCompleted();
        }

        /// <summary>
        /// Reports completion, because the flag defaults to true; unlike the timer and event paths
        /// it does not touch the fallback timer.
        /// </summary>
        void IMediaPlayer.Dispose()
        {
            Dispose();
        }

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

        /// <summary>
        /// Releases the player without reporting completion.
        /// </summary>
        void ICICMediaPlayer.Dispose()
        {
            Dispose(false);
        }
    }
}
