/*
 * Shows a still image for a media item's Duration in seconds, then reports the item complete to
 * the subscribed play-state listener. Prepare loads the bitmap into an Image that is not yet on
 * screen. Play records the start, arms the timer and swaps the image into the container. The timer
 * tick or a load or decode failure reports completion. One shared view and one reused timer carry
 * the state from item to item, so each Prepare overwrites the previous item's data.
 */
using System;
using System.Windows.Controls;

using DorreZo.Listener;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Threading;
using DorreZo.Manager;

namespace DorreZo.SolveTraPlayer.UI.MediaView
{
    /// <summary>
    /// Interaction logic for ImageView.xaml
    /// </summary>
    public sealed partial class ImageView : UserControl, IMediaPlayer, IDisposable
    {
        private static ImageView _instance;
        private MediaInfo _mediaInfo;
        private Image _imageView;
        private IMediaPlayState _iMediaPlayState;
        private IBaseMedia _iBaseMedia;
        private DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();
        private EventHandler _playNextMediaEventHandler;
        private DateTime _mediaPlayStartTime;

        /// <summary>
        /// Created on first read and reused after that; the getter takes no lock.
        /// </summary>
        public static ImageView Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ImageView();
                }
                return _instance;
            }
        }

        public ImageView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must run before Play, which reads the Duration and the image built here.
        /// </summary>
        public void Prepare(MediaInfo mediaInfo)
        {
            _mediaInfo = mediaInfo;
            InitView();
        }

        public void Dispose()
        {
            ClosePlayNextMediaToBePlayedDispatcherIfAny();
        }

        public void Play()
        {
            _mediaPlayStartTime = DateTime.Now;
            _iMediaPlayState?.OnStarted(_mediaPlayStartTime, Convert.ToDouble(_mediaInfo.Duration), _mediaInfo);
            SchedulePlayNextMediaToPlay();
            // The image joins the tree only when Play runs, so Prepare can load it ahead of time
            // without showing it; the previous item's image leaves the tree first.
            ImageViewContainer.Children.Clear();
            ImageViewContainer.Children.Add(_imageView);
            _iMediaPlayState?.OnContentRenderComplete();
        }
        /// <summary>
        /// An image has nothing to pause or mute, so both calls do nothing and the advance timer
        /// keeps counting.
        /// </summary>
        public void Pause()
        {

        }
        public void SetMute(bool isMute)
        {

        }

        /// <summary>
        /// Clearing first keeps a single Tick handler on the reused timer, and the handler stops
        /// the timer, so it fires once. For a Duration of 10, the image is reported complete 10
        /// seconds after Play.
        /// </summary>
        private void SchedulePlayNextMediaToPlay()
        {
            ClosePlayNextMediaToBePlayedDispatcherIfAny();
            _playNextMediaEventHandler = (o, e) =>
            {
                ClosePlayNextMediaToBePlayedDispatcherIfAny();
                _iMediaPlayState?.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
            };
            if (_playNextMediaDispatcherTimer != null)
            {
                _playNextMediaDispatcherTimer.Tick += _playNextMediaEventHandler;
                _playNextMediaDispatcherTimer.Interval = TimeSpan.FromSeconds(Convert.ToDouble(_mediaInfo.Duration));
                _playNextMediaDispatcherTimer.Start();
            }
        }

        /// <summary>
        /// Does nothing when no handler is registered, so it can be called before any Play or twice
        /// in a row.
        /// </summary>
        private void ClosePlayNextMediaToBePlayedDispatcherIfAny()
        {
            if (_playNextMediaEventHandler != null)
            {
                _playNextMediaDispatcherTimer.Tick -= _playNextMediaEventHandler;
                _playNextMediaDispatcherTimer.Stop();
                _playNextMediaEventHandler = null;
            }
        }


        private void InitView()
        {
            _imageView = new Image();
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            // The file path is the media folder, a backslash and the item's FileName, so FileName
            // is taken relative to that folder.
            bitmap.UriSource = new Uri(PlayerApp.MEDIA_GARVEVIO_FOLDER_PATH + "\\" + _mediaInfo.FileName, UriKind.Absolute);
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            bitmap.DownloadFailed += BitmapDownloadFailed;
            bitmap.DecodeFailed += BitmapDownloadFailed;
            bitmap.EndInit();
            _imageView.Source = bitmap;
            _imageView.Stretch = Stretch.Fill;
        }

        /// <summary>
        /// Serves both DownloadFailed and DecodeFailed, so a bad file ends the item the same way
        /// the timer does. The timer is stopped first so the tick cannot report the item again.
        /// </summary>
        private void BitmapDownloadFailed(object o, EventArgs e)
        {
            ClosePlayNextMediaToBePlayedDispatcherIfAny();
            _iMediaPlayState?.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
        }

        public void SubscribeIMediaPlayState(IMediaPlayState mediaPlayState)
        {
            _iMediaPlayState = mediaPlayState;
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
