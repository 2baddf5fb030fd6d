/*
 * Shows one still image for a media item and reports its progress to a subscribed play-state
 * listener. Prepare stores the MediaInfo and builds an Image element whose bitmap is loaded from
 * the media folder by file name. Play then records the start time, reports the start, asks the
 * subscribed IBaseMedia object to schedule the next item, swaps the image into the container and
 * reports that rendering is complete. Advancing to the next item is left entirely to the
 * IBaseMedia subscriber; with none subscribed, nothing schedules it. Prepare must run before Play,
 * because Play reads the MediaInfo and the image element that Prepare sets.
 */
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DorreZo.UI.Player.VideoPlayerUI
{
    /// <summary>
    /// class to play the image content
    /// </summary>
    public sealed partial class ImageView : IMediaPlayer, IDisposable
    {
        private static ImageView _instance;
        /// <summary>
        /// Created on first read and reused after that; the public constructor still allows
        /// separate instances.
        /// </summary>
        public static ImageView Instance
        {
            get
            {
                if (_instance is null)
                {
                    _instance = new ImageView();
                }

                return _instance;
            }
        }

        private MediaInfo _mediaInfo;
        // using sync dispatche timer to not to create new thread
        private System.Windows.Threading.DispatcherTimer _playNextMediaDispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        private System.Windows.Controls.Image _imageView;
        private IMediaPlayState _iMediaPlayState;
        private IBaseMedia _iBaseMedia;
        private EventHandler _playNextMediaEventHandler;
        private DateTime _mediaPlayStartTime;
        public ImageView()
        {
            InitializeComponent();
        }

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
            // The same start time goes to the listener and to the scheduler, so both measure from
            // one moment.
            _mediaPlayStartTime = DateTime.Now;
            if (_iMediaPlayState is not null)
            {
                _iMediaPlayState.OnStarted(_mediaPlayStartTime, Convert.ToDouble(_mediaInfo.Duration), _mediaInfo);
            }
            SchedulePlayNextMediaToPlay();
            // The container holds only the image being played.
            ImageViewContainer.Children.Clear();
            ImageViewContainer.Children.Add(_imageView);
            if (_iMediaPlayState is not null)
            {
                _iMediaPlayState.OnContentRenderComplete();
            }
        }

        public void Pause()
        {
        }

        public void SetMute(bool isMute)
        {
        }

        private void SchedulePlayNextMediaToPlay()
        {
            if (_iBaseMedia is not null)
                _iBaseMedia.SchedulePlayNextMediaToPlay(_iMediaPlayState, _mediaInfo, _mediaPlayStartTime, null, false);
        }

        private void ClosePlayNextMediaToBePlayedDispatcherIfAny()
        {
            if (_iBaseMedia is not null)
                _iBaseMedia.CloseCurrentMediaDispatcherIfAny();
        }

        /// <summary>
        /// Function to init the image element
        /// </summary>
        private void InitView()
        {
            try
            {
                _imageView = new System.Windows.Controls.Image();
                var GarveviosSuperImageSource = new BitmapImage();
                GarveviosSuperImageSource.BeginInit();
                // Joins the media folder and the file name into an absolute path; a malformed
                // result makes the Uri constructor throw, which the catch below handles.
                GarveviosSuperImageSource.UriSource = new Uri($"{PlayerApp.MEDIA_GARVEVIO_FOLDER_PATH}\\{_mediaInfo.FileName}", UriKind.Absolute);
                // Embedded color profiles are ignored when the bitmap is decoded.
                GarveviosSuperImageSource.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                // Download and decode failures both go to the same handler, which ends the item at
                // once.
                GarveviosSuperImageSource.DownloadFailed += BitmapDownloadFailed;
                GarveviosSuperImageSource.DecodeFailed += BitmapDownloadFailed;
                GarveviosSuperImageSource.EndInit();
                _imageView.Source = GarveviosSuperImageSource;
                _imageView.Stretch = Stretch.Fill;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Dispose::Error in Init image view:: + " + ex.Message);
                LogManager.Instance.Log("Dispose::Error in Init image view:: + " + ex.Message);
                // The next item is still scheduled after a setup failure, so playback moves on
                // even though this image cannot be shown.
                SchedulePlayNextMediaToPlay();
            }
        }

        /// <summary>
        /// The pending schedule is closed first, so the next item is not also triggered by the
        /// scheduler; completion is then reported with the current time as the end.
        /// </summary>
        private void BitmapDownloadFailed(object o, EventArgs e)
        {
            ClosePlayNextMediaToBePlayedDispatcherIfAny();
            if(_iMediaPlayState is not null)
            {
                _iMediaPlayState.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo);
            }
        }

        /// <summary>
        /// subscribes for a IMediaPlayState player
        /// </summary>
        /// <param name="mediaPlayState">Callback to pass back play status</param>
        public void SubscribeIMediaPlayState(IMediaPlayState mediaPlayState)
        {
            _iMediaPlayState = mediaPlayState;
        }

        /// <summary>
        /// unsubscribes for IMediaPlayState event(will be used when the app is going to be closed)
        /// </summary>
        public void UnSubscribeIMediaPlayState()
        {
            _iMediaPlayState = null;
        }

        /// <summary>
        /// Does the same as SubscribeIMediaPlayState; the later call of either one replaces the
        /// earlier listener.
        /// </summary>
        public void Subscribe(IMediaPlayState mediaPlayState)
        {
            _iMediaPlayState = mediaPlayState;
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
