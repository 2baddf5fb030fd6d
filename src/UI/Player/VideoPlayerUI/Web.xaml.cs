/*
 * Shows a web page as a media item in an embedded Chromium browser, kept as one shared instance.
 * Prepare stores the item and builds a hidden browser. Play adds the browser to the container and
 * reports start and render completion to the subscribed play state. The browser's load events show
 * the page, hide its scrollbars and ask the subscribed base media to schedule the next item. Load
 * errors and failures while playing schedule the next item with the error flag set.
 */
using CefSharp;
using CefSharp.Wpf;
using System;
using System.Windows.Controls;
using DorreZo.Listener;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using System.Windows;
using System.Diagnostics;
using DorreZo.Manager;

namespace DorreZo.UI.Player.VideoPlayerUI
{
    /// <summary>
    /// Interaction logic for Web.xaml
    /// </summary>
    public partial class Web : UserControl, IMediaPlayer
    {
        /// <summary>
        /// Filled by Instance, which creates the control the first time it is read.
        /// </summary>
        private static Web _instance;
        public static Web Instance => _instance ?? (_instance = new Web());
        private MediaInfo _mediaInfo;
        private IMediaPlayState _iMediaPlayState;
        private IBaseMedia _iBaseMedia;
        private DateTime _mediaPlayStartTime;
        /// <summary>
        /// Created fresh in each Prepare and released in Dispose; Play adds it to the container, so
        /// Prepare must run first. Prepare takes the last item's browser off the container.
        /// </summary>
        private ChromiumWebBrowser _webPage;
        /// <summary>
        /// Limits the forced reload to one per item, because the reload raises FrameLoadEnd
        /// again and would otherwise loop; Prepare resets it.
        /// </summary>
        private bool _isWebPageReLoaded;

        public Web()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Prepares the web page
        /// </summary>
        /// <param name="mediaInfo"></param>
        public void Prepare(MediaInfo mediaInfo)
        {
            try
            {
                _mediaInfo = mediaInfo;
                _isWebPageReLoaded = false;
                WebviewContainer.Children.Clear();
                // Exceptions inside InitView are caught there and schedule the next item. Only
                // errors before it, such as in clearing the container, are just logged here.
                InitView();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in preparing web media: " + e.Message);
                LogManager.Instance.Log("Error in preparing web media: " + e.Message);
            }
        }


        /// <summary>
        /// Disposes the web page
        /// </summary>
        public void Dispose()
        {
            // With no browser prepared, this only clears the field and closes any pending
            // next-item dispatcher through the base media.
            _webPage?.Dispose();
            _webPage = null;
            ClosePlayNextMediaToBePlayedDispatcherIfAny();
        }

        /// <summary>
        /// Displays the web page
        /// </summary>
        public void Play()
        {
            try
            {
                _mediaPlayStartTime = DateTime.Now;
                // With no play state subscriber, both reports are skipped but the browser is still
                // added.
                _iMediaPlayState?.OnStarted(_mediaPlayStartTime,
                    Convert.ToDouble(_mediaInfo.Duration), _mediaInfo);
                // The browser is still hidden here; the LoadingStateChanged handler makes it
                // visible once loading stops.
                WebviewContainer.Children.Add(_webPage);
                _iMediaPlayState?.OnContentRenderComplete();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in playing  web media: " + e.Message);
                LogManager.Instance.Log("Error in playing  web media: " + e.Message);
                // Any failure here, such as adding a null browser, moves on to the next item as an
                // error.
                SchedulePlayNextMediaToPlay(true);
            }
        }

        /// <summary>
        /// Pauses the web media
        /// </summary>
        public void Pause()
        {
        }

        /// <summary>
        /// Does nothing when no base media is subscribed. Otherwise it hands the play state, item,
        /// start time and browser to the base media's scheduling.
        /// </summary>
        private void SchedulePlayNextMediaToPlay(bool isError = false)
        {
            if (_iBaseMedia != null)
                _iBaseMedia.SchedulePlayNextMediaToPlay(_iMediaPlayState, _mediaInfo,
                    _mediaPlayStartTime, _webPage, isError);
        }

        private void ClosePlayNextMediaToBePlayedDispatcherIfAny()
        {
            _iBaseMedia?.CloseCurrentMediaDispatcherIfAny();
        }

        private void InitView()
        {
            try
            {
                // Setting Address starts loading the item's FileName. The browser stays hidden
                // until loading stops, so a partly loaded page is never shown.
                _webPage = new ChromiumWebBrowser()
                {
                    Address = _mediaInfo.FileName,
                    Opacity = 1,
                    Visibility = Visibility.Hidden
                };
                _webPage.FrameLoadEnd += OnBrowserFrameLoadEnd;
                _webPage.LoadError += OnBrowserFrameLoadError;
                _webPage.LoadingStateChanged += (sender, args) =>
                {
                    try
                    {
                        if (!args.IsLoading)
                        {
                            // The loading event is not raised on the WPF UI thread, so the
                            // visibility change goes through the dispatcher. It runs on every
                            // finished load, including the forced reload.
                            Application.Current.Dispatcher.Invoke(() => { _webPage.Visibility = Visibility.Visible; });
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("Error in rendering web page:: + " + e.Message);
                        LogManager.Instance.Log("Error in rendering web page:: + " + e.Message);
                        SchedulePlayNextMediaToPlay(true);
                    }
                };
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in rendering web page:: + " + e.Message);
                LogManager.Instance.Log("Error in rendering web page:: + " + e.Message);
                SchedulePlayNextMediaToPlay(true);
            }
        }

        private void OnBrowserFrameLoadEnd(object sender, FrameLoadEndEventArgs args)
        {
            try
            {
                // Sub-frame loads are ignored, so iframes finishing do not schedule the next item.
                if (args.Frame.IsMain)
                {
                    // Remove overflow across the page
                    args.Browser.MainFrame.ExecuteJavaScriptAsync("document.body.style.overflow = 'hidden'");
                    // Runs on every main-frame load end, so with a forced reload it runs a second
                    // time for the same item.
                    SchedulePlayNextMediaToPlay();

                    var playerConfig = FileUtils.Instance.GetPlayerConfig();
                    // With no player config, nothing is reloaded. With caching off, the page is
                    // reloaded once ignoring the cache: the first load end reloads, and the
                    // reload's load end finds the flag set and stops.
                    if (playerConfig != null)
                        if (!playerConfig.IsCache)
                        {
                            if (!_isWebPageReLoaded)
                            {
                                _webPage.Reload(true);
                                _isWebPageReLoaded = true;
                            }
                        }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in OnBrowserFrameLoadEnd web page:: + " + e.Message);
                LogManager.Instance.Log("Error in OnBrowserFrameLoadEnd web page:: + " + e.Message);
            }
        }

        private void OnBrowserFrameLoadError(object sender, LoadErrorEventArgs args)
        {
            try
            {
                // The error code is logged and the next item is scheduled with the error flag.
                if (args != null) Trace.WriteLine("Error in loading web page: " + args.ErrorCode);
                LogManager.Instance.Log("Error in loading web page: " + args.ErrorCode);
                SchedulePlayNextMediaToPlay(true);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in OnBrowserFrameLoadError web page:: + " + e.Message);
                LogManager.Instance.Log("Error in OnBrowserFrameLoadError web page:: + " + e.Message);
            }
        }

        public void SubscribeIMediaPlayState(IMediaPlayState mediaPlayState)
        {
            _iMediaPlayState = mediaPlayState;
        }

        public void UnSubscribeIMediaPlayState()
        {
            _iMediaPlayState = null;
        }

        public void SetMute(bool isMute)
        {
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
