/*
 * Plays one local video file through a WPF MediaElement inside this control's VideoContainer and
 * tells a subscribed IMediaPlayState when playback starts and ends. Prepare builds the element for
 * the file, hooks its end and failure events and replaces whatever the container held. Play
 * records the start time, reports the start, arms a backup timer and starts the element. The clip
 * ends by MediaEnded, MediaFailed or the timer tick; each stops and closes the element unless it
 * is playing and buffering, disarms the timer and reports completion directly on the UI thread,
 * while Dispose alone releases without reporting.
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

namespace DorreZo.UI.Player.VideoPlayerUI
{
    /// <summary>
    /// Interaction logic for Video.xaml
    /// </summary>
    public partial class Video : UserControl, IMediaPlayer
    {
        /// <summary>
        /// The timer is created once per instance and kept; ClosePlayNextMediaToPlayDispatcherIfAny
        /// only stops it and detaches the handler, so every clip played by this instance gets a
        /// backup end.
        /// </summary>
        private DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// Set by Prepare; Play reads its duration and each completion report sends it back.
        /// </summary>
        private MediaInfo _mediaInfo;

        /// <summary>
        /// Created anew by each Prepare; it stays in the container after Dispose until the next
        /// Prepare clears it.
        /// </summary>
        private MediaElement _mediaPlayerElement;

        private IMediaPlayState _iMediaPlayState;

        private IBaseMedia _iBaseMedia;

        /// <summary>
        /// Tick handler of the armed backup end; null when none is armed.
        /// </summary>
        private EventHandler _playNextMediaEventHandler;

        private static Video _instance;
        /// <summary>
        /// Creates one shared control on first read; the public constructor still allows separate
        /// instances.
        /// </summary>
        public static Video Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Video();
                }
                return _instance;
            }
        }

        private DateTime _mediaPlayStartTime;

        public Video()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Order: start report, backup timer, render report, then element Play. Without Prepare,
        /// reading the duration throws to the caller, as no catch is here.
        /// </summary>
        public void Play()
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
            // With LoadedBehavior set to Manual, this call is what starts playback.
            _mediaPlayerElement?.Play();
        }

        public void Pause()
        {
            _mediaPlayerElement?.Pause();
        }

        public void SetMute(bool isMute)
        {
            // Ignored before Prepare has created the element.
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

        /// <summary>
        /// Stops and closes the element unless it is both playing and buffering: a paused element,
        /// or a playing one not buffering, is closed. The timer is disarmed in every case, and no
        /// completion is reported here.
        /// </summary>
        public void Dispose()
        {
            if (_mediaPlayerElement != null
                && (MediaPlayerUtil.Instance.GetMediaState(_mediaPlayerElement) != System.Windows.Controls.MediaState.Play
                || !_mediaPlayerElement.IsBuffering))
            {
                _mediaPlayerElement.Stop();
                _mediaPlayerElement.Close();
            }
            ClosePlayNextMediaToPlayDispatcherIfAny();
        }

        public void Prepare(MediaInfo mediaInfo)
        {
            _mediaInfo = mediaInfo;
            PreparePlayer();
        }

        /// <summary>
        /// The tick repeats the Dispose check and then reports completion itself, so a clip whose
        /// end event never comes is still reported. Example: a Duration of 12 gives a 17-second
        /// interval.
        /// </summary>
        private void SchedulePlayNextMediaToPlay()
        {
            ClosePlayNextMediaToPlayDispatcherIfAny();
            _playNextMediaEventHandler = (object e, EventArgs f) =>
            {
                if (_mediaPlayerElement != null
                && (MediaPlayerUtil.Instance.GetMediaState(_mediaPlayerElement) != System.Windows.Controls.MediaState.Play
                || !_mediaPlayerElement.IsBuffering))
                {
                    _mediaPlayerElement.Stop();
                    _mediaPlayerElement.Close();
                }
                ClosePlayNextMediaToPlayDispatcherIfAny();
                if (_iMediaPlayState != null)
                {
                    _iMediaPlayState.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
                }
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

        private void PreparePlayer()
        {
            // Prepare a MediaElement that will display the video
            _mediaPlayerElement = new MediaElement
            {
                Source = new Uri($"{PlayerApp.MEDIA_GARVEVIO_FOLDER_PATH}\\{_mediaInfo.FileName}", UriKind.Absolute),
            };
            _mediaPlayerElement.MediaEnded += OnMediaEnded;
            _mediaPlayerElement.MediaFailed += OnMediaFailed;
            // Play, Pause and Stop on a MediaElement need LoadedBehavior set to Manual; Manual
            // unload keeps the element from acting on its own when unloaded.
            _mediaPlayerElement.LoadedBehavior = System.Windows.Controls.MediaState.Manual;
            _mediaPlayerElement.UnloadedBehavior = System.Windows.Controls.MediaState.Manual;
            // Fills the container keeping the aspect ratio and crops what overflows.
            _mediaPlayerElement.Stretch = System.Windows.Media.Stretch.UniformToFill;
            // Clearing first leaves only the new element, removing the one kept after the last
            // Dispose.
            VideoContainer.Children.Clear();
            VideoContainer.Children.Add(_mediaPlayerElement);
        }

        /// <summary>
        /// Release the player and report the media as completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            // Invoke runs the release and then the report on the UI thread, so the listener hears
            // of completion after Dispose has run.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Dispose();
                if (_iMediaPlayState != null)
                {
                    _iMediaPlayState.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
                }
            }));
        }

        /// <summary>
        /// Logs the failure message, which may be null, then ends the clip exactly as a normal end
        /// does.
        /// </summary>
        private void OnMediaFailed(object sender, ExceptionRoutedEventArgs args)
        {
            Trace.WriteLine(args?.ErrorException?.Message);
            LogManager.Instance.Log(args?.ErrorException?.Message);
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                Dispose();
                if (_iMediaPlayState != null)
                {
                    _iMediaPlayState.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
                }
            }));
        }

        /// <summary>
        /// Later start and completion reports are skipped.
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
