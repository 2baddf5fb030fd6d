/*
 * Plays one local video file at a time in a WPF MediaElement and reports its lifecycle to a single
 * IMediaPlayState listener. Prepare builds a fresh element for a MediaInfo and puts it in the
 * container. Play reports the start, arms a fallback timer of Duration plus five seconds, and
 * starts playback. The element's end event, its failure event or the timer closes the element,
 * stops the timer and reports completion to the listener. The timer, its handler and the start
 * time are shared by every item played on the instance.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;

namespace DorreZo.SolveTraPlayer.UI.MediaView
{
    /// <summary>
    /// Interaction logic for Video.xaml
    /// </summary>
    public sealed partial class Video : UserControl, IMediaPlayer
    {
        private MediaInfo _mediaInfo;
        private MediaElement _mediaPlayerElement;
        private IMediaPlayState _iMediaPlayState;
        private IBaseMedia _iBaseMedia;

        /// <summary>
        /// Fallback timer that ends the item if no end or failure event arrives first. It is kept
        /// when closed, so every item on this instance reuses it.
        /// </summary>
        private DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Tick handler of the current schedule, kept so it can be detached again; null means no
        /// fallback is pending, and then closing does nothing.
        /// </summary>
        private EventHandler _playNextMediaEventHandler;
        /// <summary>
        /// Set by Play and passed as the start of OnStarted and of every OnComplete for the item,
        /// whichever path reports it.
        /// </summary>
        DateTime _mediaPlayStartTime;
        private static Video _instance = null;

        /// <summary>
        /// Created lazily on first read; later reads return the same view, so callers share its
        /// element, timer and listener. The public constructor can still make other instances.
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

        public Video()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order is fixed: OnStarted with the item's duration, then the fallback timer, then
        /// OnContentRenderComplete, and only then playback. Prepare must have run, because the
        /// duration is read from _mediaInfo; without an element only the playback step is skipped.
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
            _mediaPlayerElement?.Play();
        }

        public void Pause()
        {
            _mediaPlayerElement?.Pause();
        }

        public void SetMute(bool isMute)
        {
            // Both branches assign the flag as given, so IsMuted simply follows isMute; before
            // Prepare the call is ignored.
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
        /// Releases the current item without telling the listener; OnMediaEnded and OnMediaFailed
        /// report completion themselves after calling this.
        /// </summary>
        public void Dispose()
        {
            // Stop and Close are skipped in one case only: the state from MediaPlayerUtil is Play
            // and the element is also buffering. Paused, stopped, or playing without buffering all
            // close it.
            if (_mediaPlayerElement != null && (
                MediaPlayerUtil.Instance.GetMediaState(_mediaPlayerElement) != MediaState.Play || _mediaPlayerElement.IsBuffering == false))
            {
                _mediaPlayerElement.Stop();
                _mediaPlayerElement.Close();
            }
            ClosePlayNextMediaToPlayDispatcherIfAny();
        }

        /// <summary>
        /// Must come before Play: it stores the item whose Duration and FileName the other methods
        /// read, then builds a new element.
        /// </summary>
        public void Prepare(MediaInfo mediaInfo)
        {
            _mediaInfo = mediaInfo;
            PreparePlayer();
        }

        #region Private methods

        #region Start of related to Play next media

        private void SchedulePlayNextMediaToPlay()
        {
            // Clearing first keeps at most one handler on the shared timer, so a repeated Play
            // cannot make one tick report completion twice.
            ClosePlayNextMediaToPlayDispatcherIfAny();
            _playNextMediaEventHandler = (e, f) =>
            {
                if (_mediaPlayerElement != null && (
                        MediaPlayerUtil.Instance.GetMediaState(_mediaPlayerElement) != MediaState.Play || _mediaPlayerElement.IsBuffering == false))
                {
                    _mediaPlayerElement.Stop();
                    _mediaPlayerElement.Close();
                }
                // The timer is closed before the listener hears OnComplete, so if the listener
                // starts the next item on this view from that call, its new schedule is not
                // detached here.
                ClosePlayNextMediaToPlayDispatcherIfAny();
                if (_iMediaPlayState != null)
                {
                    _iMediaPlayState.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
                }
            };
            if (_playNextMediaDispatcherTimer != null)
            {
                _playNextMediaDispatcherTimer.Tick += _playNextMediaEventHandler;
                // Duration is read as seconds with five seconds of slack: a 30 second item falls
                // back after 35 seconds unless an end or failure event closed the timer first.
                _playNextMediaDispatcherTimer.Interval = TimeSpan.FromSeconds(Convert.ToDouble(_mediaInfo.Duration) + 5);
                _playNextMediaDispatcherTimer.Start();
            }
        }


        private void ClosePlayNextMediaToPlayDispatcherIfAny()
        {
            if (_playNextMediaEventHandler != null)
            {
                // Detaching the handler as well as stopping keeps the reused timer from carrying
                // an old handler into the next schedule.
                _playNextMediaDispatcherTimer.Tick -= _playNextMediaEventHandler;
                _playNextMediaDispatcherTimer.Stop();
                _playNextMediaEventHandler = null;
            }
        }
        #endregion End


        /// <summary>
        /// Holds one listener; a later call replaces the earlier one. Without a listener the view
        /// still plays but reports nothing.
        /// </summary>
        public void SubscribeIMediaPlayState(IMediaPlayState mediaPlayState)
        {
            _iMediaPlayState = mediaPlayState;
        }


        private void PreparePlayer()
        {
            // The file is resolved under the local media folder by its file name; a new element is
            // created for each Prepare and replaces the previous item's element.
            _mediaPlayerElement = new MediaElement
            {
                Source = new Uri(DorreZo.Utils.PlayerApp.MEDIA_GARVEVIO_FOLDER_PATH + "\\" + _mediaInfo.FileName, UriKind.Absolute)
            };
            _mediaPlayerElement.MediaEnded += OnMediaEnded;
            _mediaPlayerElement.MediaFailed += OnMediaFailed;
            // With Manual behaviour the element does not start when it enters the tree; only the
            // calls in Play, Pause and Dispose drive it.
            _mediaPlayerElement.LoadedBehavior = System.Windows.Controls.MediaState.Manual;
            _mediaPlayerElement.UnloadedBehavior = System.Windows.Controls.MediaState.Manual;
            // UniformToFill keeps the aspect ratio and fills the container, cropping what
            // overflows.
            _mediaPlayerElement.Stretch = System.Windows.Media.Stretch.UniformToFill;
            VideoContainer.Children.Clear();
            VideoContainer.Children.Add(_mediaPlayerElement);
        }

        private void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            // Dispose runs before OnComplete, so the timer is already closed when the listener
            // moves to the next item.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Dispose();
                if (_iMediaPlayState != null)
                {
                    _iMediaPlayState.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
                }
            });
        }

        private void OnMediaFailed(object sender, ExceptionRoutedEventArgs args)
        {
            // The null-conditionals make a missing exception log a null message instead of
            // throwing before Dispose runs.
            Trace.WriteLine(args?.ErrorException?.Message);
            LogManager.Instance.Log(args?.ErrorException?.Message);
            Application.Current.Dispatcher.Invoke(() =>
            {
                Dispose();
                if (_iMediaPlayState != null)
                {
                    _iMediaPlayState.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
                }
            });
        }

        #endregion End of Private methods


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
