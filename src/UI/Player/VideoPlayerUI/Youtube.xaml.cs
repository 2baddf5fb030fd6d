/*
 * Plays a YouTube video through a WPF MediaElement, kept as one shared instance. Prepare looks up
 * a stream address asynchronously and places a new element in the container. When the media opens,
 * a fallback timer is set for the item's duration plus five seconds, and playback starts. The
 * media's end, a failure or the timer firing each stop the element, clear the timer and report
 * completion to the subscribed play state.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MyToolkit.Multimedia;
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;

namespace DorreZo.UI.Player.VideoPlayerUI
{
    /// <summary>
    /// Interaction logic for Youtube.xaml
    /// </summary>
    public partial class Youtube : UserControl, IDisposable, IMediaPlayer
    {
        private MediaInfo _mediaInfo;
        private MediaElement _mediaPlayerElement;

        private IMediaPlayState _iMediaPlayState;
        private IBaseMedia _iBaseMedia;
        private EventHandler _playNextMediaEventHandler;
        /// <summary>
        /// Created once per instance and kept; closing the timer only stops it and detaches the
        /// handler, so every schedule on this instance starts it again.
        /// </summary>
        private DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();

        private DateTime _mediaPlayStartTime;

        /// <summary>
        /// SetMute comes while the stream address is still being looked up, before the element
        /// exists, so the state is kept and given to the element when it is made.
        /// </summary>
        private bool _isMute;

        private static Youtube _instance;
        /// <summary>
        /// Created the first time Instance is read.
        /// </summary>
        public static Youtube Instance => _instance ?? (_instance = new Youtube());


        public Youtube()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Plays the YouTube media as overlay over the main player control
        /// </summary>
        public void Play()
        {
            // Playback itself begins in OnMediaOpened, which may run before or after this, because
            // the stream lookup in PreparePlayer is asynchronous.
            _mediaPlayStartTime = DateTime.Now;
            _iMediaPlayState?.OnStarted(_mediaPlayStartTime,
                Convert.ToDouble(_mediaInfo.Duration), _mediaInfo);
            _iMediaPlayState?.OnContentRenderComplete();
        }

        /// <summary>
        /// Pauses the YouTube media
        /// </summary>
        public void Pause()
        {
        }

        /// <summary>
        /// Sets mute
        /// </summary>
        /// <param name="isMute"></param>
        public void SetMute(bool isMute)
        {
            _isMute = isMute;
            if (_mediaPlayerElement == null) return;
            if (isMute)
            {
                _mediaPlayerElement.IsMuted = isMute;
            }
            else
            {
                _mediaPlayerElement.IsMuted = isMute;
            }
        }


        /// <summary>
        /// Dispose the YouTube content and stops the media player. This is a clean up function which will
        /// be called when need to close overlay YouTube instance.
        /// </summary>
        public void Dispose()
        {
            // The element is stopped and closed unless it is both in the Play state and buffering.
            // It stays in the field and the container afterwards.
            if (_mediaPlayerElement != null && (MediaPlayerUtil.Instance.GetMediaState(_mediaPlayerElement) !=
                                                MediaState.Play || !_mediaPlayerElement.IsBuffering))
            {
                _mediaPlayerElement.Stop();
                _mediaPlayerElement.Close();
            }

            // Also detaches the fallback timer, so it cannot report completion a second time after
            // an end or a failure.
            ClosePlayNextMediaToPlayDispatcherIfAny();
        }

        /// <summary>
        /// Prepare the youtube instance
        /// </summary>
        /// <param name="mediaInfo"></param>
        public void Prepare(MediaInfo mediaInfo)
        {
            // PreparePlayer is async void, so this returns at the stream lookup, before the
            // element exists. Its errors surface only through its own catch.
            _mediaInfo = mediaInfo;
            PreparePlayer();
        }

        private void SchedulePlayNextMediaToPlay()
        {
            // Any earlier handler is cleared first, so only one pending completion is attached to
            // the shared timer.
            ClosePlayNextMediaToPlayDispatcherIfAny();
            _playNextMediaEventHandler = (e, f) =>
            {
                // Uses the same stop condition as Dispose. The timer only fires if neither
                // MediaEnded nor MediaFailed has closed it first, and it reports a normal
                // completion.
                if (_mediaPlayerElement != null && (MediaPlayerUtil.Instance.GetMediaState(_mediaPlayerElement) !=
                                                    MediaState.Play || !_mediaPlayerElement.IsBuffering))
                {
                    _mediaPlayerElement.Stop();
                    _mediaPlayerElement.Close();
                }

                ClosePlayNextMediaToPlayDispatcherIfAny();
                _iMediaPlayState?.OnComplete(_mediaPlayStartTime, DateTime.Now,
                    _mediaInfo, false);
            };
            if (_playNextMediaDispatcherTimer != null)
            {
                _playNextMediaDispatcherTimer.Tick += _playNextMediaEventHandler;
                // The interval is the item's duration in seconds plus five, e.g. a Duration of 30
                // fires after 35 seconds, counted from when the media opened.
                _playNextMediaDispatcherTimer.Interval =
                    TimeSpan.FromSeconds(Convert.ToDouble(_mediaInfo.Duration) + 5);
                _playNextMediaDispatcherTimer.Start();
            }
        }

        private void ClosePlayNextMediaToPlayDispatcherIfAny()
        {
            // Does nothing when no handler is attached, so calling it again has no effect.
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

        private async void PreparePlayer()
        {
            try
            {
                // The video id comes from the item, and the stream is requested with low and high
                // quality as the bounds passed to the toolkit.
                _mediaPlayerElement = new MediaElement
                {
                    Source = await GetYoutubeUri(_mediaInfo.GetYouTubeVideoId()),
                    IsMuted = _isMute
                };
                _mediaPlayerElement.MediaEnded += OnMediaEnded;
                _mediaPlayerElement.MediaFailed += OnMediaFailed;
                _mediaPlayerElement.MediaOpened += OnMediaOpened;
                _mediaPlayerElement.Stretch = Stretch.UniformToFill;
                // Any earlier element is removed from the container before the new one is added.
                YTContainer.Children.Clear();
                YTContainer.Children.Add(_mediaPlayerElement);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in preparing the youtube media player:: " + e.Message);
                LogManager.Instance.Log("Error in preparing the youtube media player:: " + e.Message);
                //call Dispose
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Dispose();
                    _iMediaPlayState?.OnComplete(_mediaPlayStartTime, DateTime.Now,
                          _mediaInfo, false);
                });
            }
        }

        private async Task<Uri> GetYoutubeUri(string videoID)
        {
            var uri = await YouTube.GetVideoUriAsync(videoID, YouTubeQuality.QualityLow, YouTubeQuality.QualityHigh);
            return uri.Uri;
        }

        private void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            // Runs on the UI thread. Dispose here removes the fallback timer before completion is
            // reported.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Dispose();
                _iMediaPlayState?.OnComplete(_mediaPlayStartTime,
                    DateTime.Now, _mediaInfo, false);
            });
        }

        private void OnMediaFailed(object sender, ExceptionRoutedEventArgs args)
        {           
            // The failure message is logged, and the item then ends the same way as a normal end,
            // with the completion flag false.
            Trace.WriteLine(args?.ErrorException?.Message);
            LogManager.Instance.Log(args?.ErrorException?.Message);
            //call Dispose
            Application.Current.Dispatcher.Invoke(() =>
            {
                Dispose();
                _iMediaPlayState?.OnComplete(_mediaPlayStartTime, DateTime.Now,
                    _mediaInfo, false);
            });
        }

        private void OnMediaOpened(object sender, RoutedEventArgs er)
        {
            // The fallback timer is started on the UI thread before playback begins, so its
            // interval counts from the moment the media opened.
            Application.Current.Dispatcher.Invoke(SchedulePlayNextMediaToPlay);
            ((MediaElement) sender).Play();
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
    }
}
