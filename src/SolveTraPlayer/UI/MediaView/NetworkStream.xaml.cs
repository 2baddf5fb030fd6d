/*
 * Plays one network media item through an embedded libVLC player and reports its start and
 * completion to the subscribed play-state listener. Prepare builds a new player, using the item's
 * FileName as the full source URI, and adds its control to the container. Play reports the start,
 * arms a fallback timer and starts playback. End of stream, a player error, a failed setup or the
 * timer each lead into Dispose. Dispose clears the player fields, reports completion unless called
 * through ICICMediaPlayer, and releases the player in the background.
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
    /// Interaction logic for NetworkStream.xaml
    /// </summary>
    public sealed partial class NetworkStream : UserControl, IMediaPlayer, ICICMediaPlayer
    {
        private MediaInfo _mediaInfo;
        /// <summary>
        /// Set by Prepare and cleared by Dispose; a null player means there is nothing left to
        /// release, and Dispose then returns without reporting.
        /// </summary>
        private VlcControl _mediaVLCPlayerElement;
        private VlcMediaPlayer _vlcMediaPlayer;
        private IMediaPlayState _iMediaPlayState;
        private IBaseMedia _iBaseMedia;
        /// <summary>
        /// One timer is reused for every item; the handler field holds its current Tick
        /// subscription so it can be removed.
        /// </summary>
        private DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();
        private EventHandler _playNextMediaEventHandler;
        private DateTime _mediaPlayStartTime;
        private static NetworkStream _instance;
        /// <summary>
        /// Lazily created on first read and shared after that; the getter takes no lock.
        /// </summary>
        public static NetworkStream Instance
        {
            get
            {
                if (_instance == null)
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
                _iMediaPlayState?.OnStarted(_mediaPlayStartTime, Convert.ToDouble(_mediaInfo.Duration), _mediaInfo);
                SchedulePlayNextMediaToPlay();
                _iMediaPlayState?.OnContentRenderComplete();
                // Playback starts last, so the listener hears that rendering is complete before
                // libVLC begins playing.
                _vlcMediaPlayer?.Play();
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed; if the timer was already armed, it still ends
                // the item.
                Trace.WriteLine("Error in playing media:- " + e.Message);
                LogManager.Instance.Log("Error in playing media:- " + e.Message, 1);
            }
        }

        public void Pause()
        {
            _vlcMediaPlayer?.Pause();
        }
        public void SetMute(bool isMute)
        {
            // The mute state is set on the current player only and is not stored, so a player
            // built by a later Prepare does not inherit it.
            if (_vlcMediaPlayer != null)
            {
                _vlcMediaPlayer.Audio.IsMute = isMute;
            }

        }

        /// <summary>
        /// Timer path: the tick stops the timer, then disposes with completion reported.
        /// </summary>
        private void DisposeAndRemoveNextPlayIfScheduled()
        {

            ClosePlayNextMediaToPlayDispatcherIfAny();
            Dispose(true);
        }

        private async void Dispose(bool isNextMediaToBePlayed = true)
        {
            try
            {
                // The player is released in whatever state it is in; the fields are cleared at
                // once, so a second call does nothing and the release leaves alone a player that
                // the next item prepares on this view meanwhile.
                if (_vlcMediaPlayer != null)
                {
                    OnComplete(isNextMediaToBePlayed);
                    VlcMediaPlayer vlcMediaPlayer = _vlcMediaPlayer;
                    VlcControl mediaVLCPlayerElement = _mediaVLCPlayerElement;
                    _vlcMediaPlayer = null;
                    _mediaVLCPlayerElement = null;
                    // The await returns control to the caller, so stopping and freeing libVLC runs
                    // on a pool thread rather than the UI thread.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            // Handlers are removed before Stop so that events raised while the
                            // player shuts down no longer reach this view.
                            vlcMediaPlayer.EndReached -= OnMediaEnded;
                            vlcMediaPlayer.EncounteredError -= OnMediaFailed;
                            vlcMediaPlayer.Opening -= OnMediaOpening;
                            vlcMediaPlayer.Log -= OnLog;
                            vlcMediaPlayer.Stop();
                            // The media is released before the player that holds it.
                            vlcMediaPlayer.GetMedia()?.Dispose();
                            vlcMediaPlayer.Dispose();
                            if (mediaVLCPlayerElement != null)
                            {
                                mediaVLCPlayerElement.SourceProvider.Dispose();
                                mediaVLCPlayerElement.Dispose();
                            }
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // The container belongs to the UI thread, hence the dispatcher
                                // hop; the count check skips removal when the container is already
                                // empty.
                                if (VideoContainer != null &&
                                    VideoContainer.Children != null &&
                                    VideoContainer.Children.Count > 0)
                                    VideoContainer.Children.Remove(mediaVLCPlayerElement);
                            });

                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("Release VLC object: step 12 >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>" + e.Message);
                            LogManager.Instance.Log("Release VLC object:" + e.Message, 1);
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
        /// Queuing to the pool and then invoking on the dispatcher defers the listener call until
        /// the UI thread is free, so it does not run in the middle of the caller's work there. The
        /// start time and media item are read when the callback runs, not when it is queued.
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
        /// Prepare does not release an earlier player; the previous item's Dispose must have
        /// cleared it, or that player's control stays in the container.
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
                // The timer is a fallback five seconds past the stated length: for a Duration of
                // 30, it fires at 35 seconds if libVLC has not reported the end by then.
                _playNextMediaDispatcherTimer.Interval = TimeSpan.FromSeconds(Convert.ToDouble(_mediaInfo.Duration) + 5);
                _playNextMediaDispatcherTimer.Start();
            }
        }

        private void ClosePlayNextMediaToPlayDispatcherIfAny()
        {
            // Removing the handler keeps Tick subscriptions from piling up on the shared timer
            // across items; with no handler registered, this does nothing.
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
                // libVLC is loaded from a folder beside the entry assembly, chosen by process
                // bitness: a 4-byte pointer selects win-x86, otherwise win-x64.
                var libDirectory = new DirectoryInfo(Path.Combine(location, "libvlc", IntPtr.Size == 4 ? "win-x86" : "win-x64"));
                // The same option list is passed to the player and to the media.
                string[] arguments =
                {
                    "avcodec-hw=any"
                };
                _mediaVLCPlayerElement = new VlcControl();
                _mediaVLCPlayerElement.SourceProvider.CreatePlayer(libDirectory, arguments);
                _vlcMediaPlayer = _mediaVLCPlayerElement.SourceProvider.MediaPlayer;
                _vlcMediaPlayer.EndReached += OnMediaEnded;
                _vlcMediaPlayer.EncounteredError += OnMediaFailed;
                _vlcMediaPlayer.Log += OnLog;
                _vlcMediaPlayer.Opening += OnMediaOpening;
                // FileName must already be an absolute URI; a relative value makes the Uri
                // constructor throw, which lands in the catch and ends the item.
                _vlcMediaPlayer.SetMedia(new Uri(_mediaInfo.FileName,
                    UriKind.Absolute), arguments);
                VideoContainer.Children.Add(_mediaVLCPlayerElement);

            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                LogManager.Instance.Log(e.Message, 1);
                // A failure while building the player ends the item right away; without a player
                // Dispose has nothing to release, so completion is reported here.
                if (_vlcMediaPlayer == null)
                {
                    OnComplete(true);
                }
                PlayCompleted();
            }
        }

        /// <summary>
        /// libVLC raises this on its own thread; PlayCompleted moves the work onto the dispatcher.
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
        /// Invoke blocks the calling thread until the timer is stopped and Dispose has reached its
        /// first await.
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
        /// A playback error ends the item the same way as reaching the end.
        /// </summary>
        private void OnMediaFailed(object sender, VlcMediaPlayerEncounteredErrorEventArgs args)
        {
            PlayCompleted();
        }
        #endregion Private Methods


        /// <summary>
        /// Through IMediaPlayer, the teardown reports completion to the listener.
        /// </summary>
        void IMediaPlayer.Dispose()
        {
            Dispose();
        }

        /// <summary>
        /// Pending completion callbacks read this field when they run, so clearing it also silences
        /// one already queued.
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
        /// Through ICICMediaPlayer, the player is torn down without reporting completion.
        /// </summary>
        void ICICMediaPlayer.Dispose()
        {
            Dispose(false);
        }
    }
}
