/*
 * Plays a YouTube item inside a WPF MediaElement and reports its lifecycle to a subscribed
 * IMediaPlayState. Prepare stores the MediaInfo and starts an async setup that resolves a stream
 * URI from the video id, builds a MediaElement and puts it in YTContainer in place of the previous
 * one. When the media opens, a fallback timer of duration plus 5 seconds is armed and the element
 * starts playing. An end, a failure, a setup error or that timer's tick each stop the element and
 * call OnComplete. Play itself never starts the element: it only stamps the start time and raises
 * OnStarted and OnContentRenderComplete.
 */
using MyToolkit.Multimedia;
using DorreZo.Listener;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DorreZo.Utils;
using DorreZo.Models.ResponseData;
using DorreZo.Manager;

namespace DorreZo.SolveTraPlayer.UI.MediaView
{
    /// <summary>
    /// Interaction logic for Youtube.xaml
    /// </summary>
    public partial class Youtube : UserControl, IDisposable, IMediaPlayer
    {
        /// <summary>
        /// Set by Prepare and read by Play, the timer and every completion callback, so Prepare
        /// must run first.
        /// </summary>
        private MediaInfo _mediaInfo;

        /// <summary>
        /// Rebuilt for each item by PreparePlayer; it stays null until the first one is built,
        /// which Dispose and SetMute check for.
        /// </summary>
        private MediaElement _mediaPlayerElement;

        private IMediaPlayState _iMediaPlayState;

        private IBaseMedia _iBaseMedia;

        /// <summary>
        /// One timer is reused across items; the handler field below records whether a tick handler
        /// is currently attached.
        /// </summary>
        private readonly DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();

        private EventHandler _playNextMediaEventHandler;

        /// <summary>
        /// Stamped by Play and passed as the start time to every OnComplete call.
        /// </summary>
        private DateTime _mediaPlayStartTime;

        private static Youtube _instance;

        /// <summary>
        /// Creates one shared instance on first read; the public constructor still lets other code
        /// make separate instances.
        /// </summary>
        public static Youtube Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Youtube();
                }
                return _instance;
            }
        }

        public Youtube()
        {
            InitializeComponent();
        }

        #region IMediaPlayer

        public void Play()
        {
            _mediaPlayStartTime = DateTime.Now;

            _iMediaPlayState?.OnStarted(_mediaPlayStartTime, Convert.ToDouble(_mediaInfo.Duration), _mediaInfo);

            _iMediaPlayState?.OnContentRenderComplete();
        }

        public void Pause()
        {
        }

        /// <summary>
        /// Sets IsMuted to the given value when an element exists; before PreparePlayer has built
        /// one, the call has no effect.
        /// </summary>
        public void SetMute(bool isMute)
        {
            if (_mediaPlayerElement != null)
            {
                if (isMute)
                {
                    _mediaPlayerElement.IsMuted = isMute;
                }
                else
                {
                    _mediaPlayerElement.IsMuted = isMute;
                }
            }
        }

        public void Dispose()
        {
            //// Ensure that you call dispose when past users hit exit  via any action (softkey, window close etc) 
            //// So user will not hear any audio once they are logged in.
            if (_mediaPlayerElement != null)
            {
                // Stops and closes the element unless it is both in the Play state and buffering;
                // in either case the fallback timer is cleared afterwards.
                if (MediaPlayerUtil.Instance.GetMediaState(_mediaPlayerElement) != MediaState.Play || !_mediaPlayerElement.IsBuffering)
                {
                    _mediaPlayerElement.Stop();
                    _mediaPlayerElement.Close();
                }
            }
            ClosePlayNextMediaToPlayDispatcherIfAny();
        }

        public void Prepare(MediaInfo mediaInfo)
        {
            _mediaInfo = mediaInfo;
            PreparePlayer();
        }

        /// <summary>
        /// Arms a one-shot completion for media that never raises MediaEnded. Any earlier handler
        /// is detached first, so a tick left over from a previous item can't complete this one.
        /// </summary>
        private void SchedulePlayNextMediaToPlay()
        {
            ClosePlayNextMediaToPlayDispatcherIfAny();

            _playNextMediaEventHandler = new EventHandler(delegate (object e, EventArgs f)
            {
                //// Ensure that you call dispose when past users hit exit  via any action (softkey, window close etc) 
                //// So user will not hear any audio once they are logged in.
                if (_mediaPlayerElement != null)
                {
                    if (MediaPlayerUtil.Instance.GetMediaState(_mediaPlayerElement) != MediaState.Play || !_mediaPlayerElement.IsBuffering)
                    {
                        _mediaPlayerElement.Stop();
                        _mediaPlayerElement.Close();
                    }
                }

                // Detaching inside the tick makes the timer fire only once; without it, OnComplete
                // would repeat on every interval.
                ClosePlayNextMediaToPlayDispatcherIfAny();

                _iMediaPlayState?.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo);
            });

            _playNextMediaDispatcherTimer.Tick += _playNextMediaEventHandler;
            // The interval is the item's duration plus a 5 second margin; for example, a Duration
            // of 30 gives a tick 35 s after the media opened.
            _playNextMediaDispatcherTimer.Interval = TimeSpan.FromSeconds(Convert.ToDouble(_mediaInfo.Duration) + 5);

            _playNextMediaDispatcherTimer.Start();
        }

        private void ClosePlayNextMediaToPlayDispatcherIfAny()
        {
            // The null check makes repeated calls harmless, which matters because Dispose, the
            // tick handler and SchedulePlayNextMediaToPlay all call this method.
            if (_playNextMediaEventHandler != null)
            {
                _playNextMediaDispatcherTimer.Tick -= _playNextMediaEventHandler;
                _playNextMediaDispatcherTimer.Stop();
                _playNextMediaEventHandler = null;
            }
        }
        #endregion IMediaPlayer

        public void SubscribeIMediaPlayState(IMediaPlayState mediaPlayState)
        {
            _iMediaPlayState = mediaPlayState;
        }

        /// <summary>
        /// Declared async void, so Prepare returns before the element exists; exceptions during
        /// setup are handled in the catch instead of reaching the caller.
        /// </summary>
        private async void PreparePlayer()
        {
            try
            {
                // The URI is awaited before the new element is created, so if the lookup fails,
                // _mediaPlayerElement still holds the previous element when the catch calls
                // Dispose.
                _mediaPlayerElement = new MediaElement { Source = await GetYoutubeUri(_mediaInfo.GetYouTubeVideoId()) };
                _mediaPlayerElement.MediaEnded += OnMediaEnded;
                _mediaPlayerElement.MediaFailed += OnMediaFailed;
                _mediaPlayerElement.MediaOpened += OnMediaOpened;
                _mediaPlayerElement.Stretch = System.Windows.Media.Stretch.UniformToFill;

                //// Add control, in place of the previous item's
                YTContainer.Children.Clear();
                YTContainer.Children.Add(_mediaPlayerElement);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Error in preparing the youtube media player:: {ex.Message}");
                DorreZo.Manager.LogManager.Instance.Log($"Error in preparing the youtube media player:: {ex.Message}", 1);
                // A setup failure becomes an ordinary completion on the UI dispatcher, so the
                // listener receives OnComplete just as it would for a finished item.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Dispose();
                    _iMediaPlayState?.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
                });
            }
        }

        /// <summary>
        /// Asks for a stream between low and high quality; because PreparePlayer awaits this inside
        /// its try, any failure here ends up in its catch.
        /// </summary>
        private async Task<Uri> GetYoutubeUri(string videoID)
        {
            //// https://www.codeproject.com/Articles/879380/WPF-Multimedia-with-Wpf-MediaElement-and-YouTube-D
            var uri = await YouTube.GetVideoUriAsync(videoID, YouTubeQuality.QualityLow, YouTubeQuality.QualityHigh);
            return uri.Uri;
        }

        private void OnMediaEnded(object sender, RoutedEventArgs e)
        {

            // Dispose runs before OnComplete, so the element is stopped and the timer detached
            // before the listener reacts.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Dispose();
                _iMediaPlayState?.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, isError: false);
            });
        }

        /// <summary>
        /// Logs the error message, then completes exactly as OnMediaEnded does, passing isError as
        /// false.
        /// </summary>
        private void OnMediaFailed(object sender, ExceptionRoutedEventArgs args)
        {
            System.Diagnostics.Trace.WriteLine(args?.ErrorException?.Message);
            DorreZo.Manager.LogManager.Instance.Log(args?.ErrorException?.Message, 1);
            Application.Current.Dispatcher.Invoke(() =>
            {
                Dispose();
                _iMediaPlayState?.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, isError: false);
            });
        }

        /// <summary>
        /// The timer is armed on the UI dispatcher before playback begins, so the fallback counts
        /// from when the media opened, not from Prepare or Play.
        /// </summary>
        private void OnMediaOpened(object sender, RoutedEventArgs er)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                SchedulePlayNextMediaToPlay();
            });
            (sender as MediaElement).Play();
        }

        /// <summary>
        /// After this call, the callbacks still run but notify no listener, because every call goes
        /// through a null-conditional check.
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
