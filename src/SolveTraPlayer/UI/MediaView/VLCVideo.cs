/*
 * Plays one video file from the media folder through an embedded libVLC player, with full screen
 * turned on, and tells the subscribed play-state listener when the item starts and ends. Prepare
 * creates the control and player and queues the file. Play reports the start, sets a fallback
 * timer of Duration plus five seconds and starts libVLC. The end event, an error event, a setup
 * failure or the timer all route to Dispose, which drops the player references, optionally reports
 * completion and frees libVLC on a pool thread. The view and its timer are shared by all items.
 */
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Vlc.DotNet.Core;
using Vlc.DotNet.Wpf;

namespace DorreZo.SolveTraPlayer.UI.MediaView
{
    /// <summary>
    /// Interaction logic for VLCVideo.xaml
    /// </summary>
    public partial class VLCVideo : UserControl, IMediaPlayer, ICICMediaPlayer
    {

        private MediaInfo _mediaInfo;
        /// <summary>
        /// The control hosting the video and the player it exposes; each item gets a fresh pair,
        /// and a null player marks that teardown has already begun.
        /// </summary>
        private VlcControl _mediaVLCPlayerElement;
        private VlcMediaPlayer _vlcMediaPlayer;
        private IMediaPlayState _iMediaPlayState;
        private IBaseMedia _iBaseMedia;
        private DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Holds the lambda currently attached to the shared timer so it can be detached; null
        /// means no timer is armed.
        /// </summary>
        private EventHandler _playNextMediaEventHandler;
        private DateTime _mediaPlayStartTime;
        private static VLCVideo _instance;
        /// <summary>
        /// One view, built on first access without locking and reused for every item.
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

        public VLCVideo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Expects Prepare to have set the media item, because Duration is read at once.
        /// </summary>
        public void Play()
        {
            try
            {
                _mediaPlayStartTime = DateTime.Now;
                _iMediaPlayState?.OnStarted(_mediaPlayStartTime, Convert.ToDouble(_mediaInfo.Duration), _mediaInfo);
                SchedulePlayNextMediaToPlay();
                _iMediaPlayState?.OnContentRenderComplete();
                // If setup failed, the player is already null and this call is skipped, leaving
                // only the start report and the timer.
                _vlcMediaPlayer?.Play();
            }
            catch (Exception e)
            {
                // Exceptions stop here and are only logged.
                Trace.WriteLine("Error in playing media:- " + e.Message);
                LogManager.Instance.Log("Error in playing media:- " + e.Message, 1);
            }
        }
        public void Pause()
        {
            _vlcMediaPlayer?.Pause();
        }

        /// <summary>
        /// Affects only the current player; nothing remembers the setting for the next one.
        /// </summary>
        public void SetMute(bool isMute)
        {
            if (_vlcMediaPlayer != null)
            {
                _vlcMediaPlayer.Audio.IsMute = isMute;
            }

        }

        /// <summary>
        /// Called by the timer tick once the fallback time is up; completion is reported.
        /// </summary>
        private void DisposeAndRemoveNextPlayIfScheduled()
        {

            ClosePlayNextMediaToPlayDispatcherIfAny();
            Dispose(true);
        }

        /// <summary>
        /// Tears down the player in whatever state it is in; the fields are cleared at once, so a
        /// second call does nothing.
        /// </summary>
        private async void Dispose(bool isNextMediaToBePlayed = true)
        {
            // Runs on the UI thread up to the await; the pool task catches its own errors, so this
            // outer catch sees only failures raised before it.
            try
            {
                if (_vlcMediaPlayer != null)
                {
                    // The completion report is queued before teardown starts, and only when the
                    // flag is true.
                    OnComplete(isNextMediaToBePlayed);
                    // The teardown works on its own references, so a player that the next item
                    // prepares on this view meanwhile is left alone.
                    VlcMediaPlayer vlcMediaPlayer = _vlcMediaPlayer;
                    VlcControl mediaVLCPlayerElement = _mediaVLCPlayerElement;
                    _vlcMediaPlayer = null;
                    _mediaVLCPlayerElement = null;
                    // The await hands control back to the caller, so libVLC's stop and release do
                    // not hold up the UI thread.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            // Detaching first means events fired during Stop are not handled by
                            // this view.
                            vlcMediaPlayer.EndReached -= OnMediaEnded;
                            vlcMediaPlayer.EncounteredError -= OnMediaFailed;
                            vlcMediaPlayer.Opening -= OnMediaOpening;
                            vlcMediaPlayer.Log -= OnLog;
                            vlcMediaPlayer.Stop();
                            // The media object is freed first, then the player, then the control
                            // and its source provider.
                            vlcMediaPlayer.GetMedia()?.Dispose();
                            vlcMediaPlayer.Dispose();
                            if (mediaVLCPlayerElement != null)
                            {
                                mediaVLCPlayerElement.SourceProvider.Dispose();
                                mediaVLCPlayerElement.Dispose();
                            }
                            // The child control lives in the visual tree, so removing it from the
                            // container has to go back through the dispatcher.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Removal is skipped when the container is already empty.
                                if (VideoContainer != null &&
                                    VideoContainer.Children != null &&
                                    VideoContainer.Children.Count > 0)
                                    VideoContainer.Children.Remove(mediaVLCPlayerElement);
                            });

                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("Release VLC object: step 12 >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>" + e.Message);
                            LogManager.Instance.Log("Release VLC object: step 12" + e.Message, 1);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Dispose::Error in disposing vlc player:: + " + e.Message);
                LogManager.Instance.Log("Dispose::Error in disposing vlc player:: + " + e.Message, 1);
            }
        }

        /// <summary>
        /// The pool-thread hop makes the listener call wait its turn on the dispatcher instead of
        /// running inside Dispose; the start time and media item are read at that later moment.
        /// </summary>
        private void OnComplete(bool isNextMediaToBePlayed)
        {
            if (isNextMediaToBePlayed)
            {
                ThreadPool.QueueUserWorkItem(_ => Application.Current.Dispatcher.Invoke(() =>
                {
                    _iMediaPlayState?.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
                }));
            }
        }

        /// <summary>
        /// Does not clean up an earlier player; that player must already have been disposed,
        /// otherwise its control remains in the container next to the new one.
        /// </summary>
        public void Prepare(MediaInfo mediaInfo)
        {
            _mediaInfo = mediaInfo;
            PrepareVLCPlayer();
        }

        private void SchedulePlayNextMediaToPlay()
        {
            ClosePlayNextMediaToPlayDispatcherIfAny();
            _playNextMediaEventHandler = (o, e) =>
            {
                DisposeAndRemoveNextPlayIfScheduled();
            };
            if (_playNextMediaDispatcherTimer != null)
            {
                _playNextMediaDispatcherTimer.Tick += _playNextMediaEventHandler;
                // Example: a Duration of 20 sets a 25-second interval, giving libVLC five seconds
                // of slack before the item is forced to end.
                _playNextMediaDispatcherTimer.Interval = TimeSpan.FromSeconds(Convert.ToDouble(_mediaInfo.Duration) + 5);
                _playNextMediaDispatcherTimer.Start();
            }
        }

        /// <summary>
        /// Detaching keeps one handler on the reused timer across items; a call with nothing armed
        /// is a no-op.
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

        #region Private Methods 

        private void PrepareVLCPlayer()
        {

            try
            {
                var entryAssembly = Assembly.GetEntryAssembly();
                var location = new FileInfo(entryAssembly.Location).DirectoryName;
                // The native libraries sit in a libvlc folder next to the entry assembly: win-x86
                // for a 32-bit process and win-x64 for a 64-bit one.
                var libDirectory = new DirectoryInfo(Path.Combine(location, "libvlc", IntPtr.Size == 4 ? "win-x86" : "win-x64"));
                string[] arguments =
                {
                    "avcodec-hw=any"
                };

                _mediaVLCPlayerElement = new VlcControl();
                _mediaVLCPlayerElement.SourceProvider.CreatePlayer(libDirectory, arguments);
                _vlcMediaPlayer = _mediaVLCPlayerElement.SourceProvider.MediaPlayer;
                _vlcMediaPlayer.Video.FullScreen = true;
                _vlcMediaPlayer.EndReached += OnMediaEnded;
                _vlcMediaPlayer.EncounteredError += OnMediaFailed;
                _vlcMediaPlayer.Log += OnLog;
                _vlcMediaPlayer.Opening += OnMediaOpening;


                // The file is looked up in the media folder by FileName; a path that does not form
                // an absolute URI throws and is handled below.
                _vlcMediaPlayer.SetMedia(new Uri(PlayerApp.MEDIA_GARVEVIO_FOLDER_PATH + "\\" + _mediaInfo.FileName,
                    UriKind.Absolute), arguments);
                // Added to the container now so that the video surface is in the tree before Play.
                VideoContainer.Children.Add(_mediaVLCPlayerElement);

            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                LogManager.Instance.Log(e.Message, 1);
                // On a setup failure the item is ended at once so the schedule does not stall;
                // without a player Dispose has nothing to release, so completion is reported here.
                if (_vlcMediaPlayer == null)
                {
                    OnComplete(true);
                }
                PlayCompleted();
            }
        }

        /// <summary>
        /// Fires on a libVLC thread, hence the dispatcher hop in PlayCompleted.
        /// </summary>
        private void OnMediaEnded(object sender, VlcMediaPlayerEndReachedEventArgs args)
        {
            PlayCompleted();
        }

        private void OnLog(object sender, VlcMediaPlayerLogEventArgs args)
        {

        }

        private void OnMediaOpening(object sender, VlcMediaPlayerOpeningEventArgs args)
        {
            Trace.WriteLine("Media in opening");
            LogManager.Instance.Log("Media in opening", 1);
        }

        /// <summary>
        /// Shared by the end event, the error event and a failed setup; it stops the timer on the
        /// UI thread and then disposes with completion reported.
        /// </summary>
        private void PlayCompleted()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ClosePlayNextMediaToPlayDispatcherIfAny();
                Dispose();
            });
        }

        /// <summary>
        /// Errors are treated as the end of the item.
        /// </summary>
        private void OnMediaFailed(object sender, VlcMediaPlayerEncounteredErrorEventArgs args)
        {
            PlayCompleted();
        }
        #endregion Private Methods


        /// <summary>
        /// The IMediaPlayer route reports completion before teardown.
        /// </summary>
        void IMediaPlayer.Dispose()
        {
            Dispose();
        }

        /// <summary>
        /// A completion callback already queued finds no listener once this clears it.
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

        /// <summary>
        /// The ICICMediaPlayer route releases the player without telling the listener.
        /// </summary>
        void ICICMediaPlayer.Dispose()
        {
            Dispose(false);
        }
    }
}
