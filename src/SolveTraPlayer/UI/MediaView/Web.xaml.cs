/*
 * Shows the web page named by a MediaInfo's FileName in a CefSharp browser for a fixed time and
 * reports its lifecycle to one IMediaPlayState listener. Prepare creates a hidden browser that
 * becomes visible once loading stops. Play reports the start, puts the browser in the container
 * and reports the content as rendered. The fallback timer is armed each time the main frame
 * finishes loading, not by Play; when it fires after Duration seconds it closes itself and, if a
 * listener is set, disposes the browser and reports completion. Dispose releases browser and timer
 * without reporting.
 */
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CefSharp;

namespace DorreZo.SolveTraPlayer.UI.MediaView
{
    /// <summary>
    /// Interaction logic for Web.xaml
    /// </summary>
    public partial class Web : UserControl, IMediaPlayer
    {
        private static Web _instance = null;
        private MediaInfo _mediaInfo;
        /// <summary>
        /// Created by Prepare, added to the tree by Play, disposed and cleared by Dispose or by the
        /// timer.
        /// </summary>
        private CefSharp.Wpf.ChromiumWebBrowser _webPage;
        private IMediaPlayState _iMediaPlayState;
        private IBaseMedia _iBaseMedia;

        /// <summary>
        /// Fallback timer. It is kept once closed, so later schedules on this instance reuse it.
        /// </summary>
        private DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();
        private EventHandler _playNextMediaEventHandler;
        DateTime _mediaPlayStartTime;

        /// <summary>
        /// Created lazily on first read; later reads return the same view and its shared timer.
        /// </summary>
        public static Web Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Web();
                }
                return _instance;
            }
        }

        public Web()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must come before Play, which adds the browser created here; a browser left from an
        /// earlier item is replaced, not disposed, unless Dispose or the timer ran.
        /// </summary>
        public void Prepare(MediaInfo mediaInfo)
        {
            _mediaInfo = mediaInfo;
            InitView();
        }


        /// <summary>
        /// Closing the timer as well means a pending fallback cannot fire for a disposed page.
        /// </summary>
        public void Dispose()
        {
            if (_webPage != null)
            {
                _webPage.Dispose();
                _webPage = null;
            }
            ClosePlayNextMediaToBePlayedDispatcherIfAny();
        }


        public void Play()
        {
            _mediaPlayStartTime = DateTime.Now;
            if (_iMediaPlayState != null)
            {
                _iMediaPlayState.OnStarted(_mediaPlayStartTime, Convert.ToDouble(_mediaInfo.Duration), _mediaInfo);
            }
            // The browser is added only when Play is called, and Prepare must have run first; the
            // previous item's browser leaves the tree first. A null browser from a failed InitView
            // would be added as-is.
            WebviewContainer.Children.Clear();
            WebviewContainer.Children.Add(_webPage);
            if (_iMediaPlayState != null)
            {
                // Reported right after the browser enters the tree, not when the page has loaded.
                _iMediaPlayState.OnContentRenderComplete();
            }
        }

        /// <summary>
        /// Does nothing: the page keeps running and an armed timer keeps counting.
        /// </summary>
        public void Pause()
        {
        }

        #region Private methods

        #region Start of related to Play next media

        private void SchedulePlayNextMediaToPlay()
        {
            ClosePlayNextMediaToBePlayedDispatcherIfAny();
            _playNextMediaEventHandler = (e, f) =>
            {
                // The timer is closed before OnComplete, so a next item the listener starts from
                // that call keeps its own schedule.
                ClosePlayNextMediaToBePlayedDispatcherIfAny();
                // Without a listener the browser is neither disposed nor reported as complete; the
                // timer is still closed.
                if (_iMediaPlayState != null)
                {
                    if (_webPage != null)
                    {
                        _webPage.Dispose();
                        _webPage = null;
                    }
                    _iMediaPlayState.OnComplete(_mediaPlayStartTime, DateTime.Now, _mediaInfo, false);
                }
            };
            if (_playNextMediaDispatcherTimer != null)
            {
                _playNextMediaDispatcherTimer.Tick += _playNextMediaEventHandler;
                // No slack here, unlike the video views: a 20 second item completes 20 seconds
                // after its main frame finishes loading.
                _playNextMediaDispatcherTimer.Interval = TimeSpan.FromSeconds(Convert.ToDouble(_mediaInfo.Duration));
                _playNextMediaDispatcherTimer.Start();
            }
        }

        private void ClosePlayNextMediaToBePlayedDispatcherIfAny()
        {
            if (_playNextMediaEventHandler != null)
            {
                _playNextMediaDispatcherTimer.Tick -= _playNextMediaEventHandler;
                _playNextMediaDispatcherTimer.Stop();
                _playNextMediaEventHandler = null;
            }
        }

        #endregion End of Play next Media to be played

        private void InitView()
        {
            try
            {
                // Hidden until loading stops, so the page is not shown half loaded.
                _webPage = new CefSharp.Wpf.ChromiumWebBrowser { Address = _mediaInfo.FileName, Opacity = 1d, Visibility = Visibility.Hidden };
                _webPage.FrameLoadEnd += OnBrowserFrameLoadEnd;
                _webPage.LoadingStateChanged += (sender, args) =>
                {
                    //Wait for the Page to finish loading
                    if (args.IsLoading == false)
                    {
                        // CefSharp raises this event on its own thread, so the visibility change
                        // is marshalled to the dispatcher.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            _webPage.Visibility = Visibility.Visible;
                        });
                    }
                };
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in rendering web page:: + " + e.Message);
                LogManager.Instance.Log("Error in rendering web page:: + " + e.Message);
            }
        }

        private void OnBrowserFrameLoadEnd(object sender, FrameLoadEndEventArgs args)
        {
            // Only main-frame loads count; subframe loads neither hide scrollbars nor touch the
            // timer. Each main-frame load, a reload or navigation included, restarts the timer
            // from zero, because scheduling closes the previous one first.
            if (args.Frame.IsMain)
            {
                // Hides the page's scrollbars; the script is sent to the page without waiting for
                // a result.
                args.Browser.MainFrame.ExecuteJavaScriptAsync("document.body.style.overflow = 'hidden'");
                SchedulePlayNextMediaToPlay();
            }
        }
        #endregion End of Private methods

        public void SubscribeIMediaPlayState(IMediaPlayState mediaPlayState)
        {
            _iMediaPlayState = mediaPlayState;
        }

        public void SetMute(bool isMute)
        {
            // web view does not have audio playback mute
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
