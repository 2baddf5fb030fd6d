/*
 * Plays a looping background of videos and images behind the login screen. SetBackgroundPlayer
 * fetches the media plan for a channel chosen by screen orientation and keeps only the login-block
 * video, image and broadcast items. It then starts PlayNextMedia. That method tops up a rolling
 * queue built from those items, picks the item at the current index, and hands it to a video or
 * image view inside the container's PlayerView. A single DispatcherTimer, holding at most one Tick
 * handler at a time, advances playback in two ways: as a short retry delay, or as a fallback set
 * to the item's duration plus five seconds. Media end, media failure and image failure all advance
 * to the next item too.
 */
using DorreZo.Service;
using DorreZo.UI.Login;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System;
using System.Diagnostics;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using Image = System.Windows.Controls.Image;
using System.Windows.Media;

namespace DorreZo.Manager
{
    public class LoginBackgroundPlayerManager
    {
        #region Private Members
        /// <summary>
        /// Container whose PlayerView hosts the current video or image; set by SetBackgroundPlayer
        /// and required before any media is shown.
        /// </summary>
        private LoginContainer _loginContainer = null;

        /// <summary>
        /// Filtered login items from the plan; appended to on each plan load and used as the source
        /// for every queue refill.
        /// </summary>
        readonly List<MediaInfo> _mediaList = new List<MediaInfo>();
        /// <summary>
        /// Rolling playlist built from _mediaList; FillMediaQueue appends new rounds and trims
        /// already-played items from the front.
        /// </summary>
        readonly List<MediaInfo> _mediaQueue = new List<MediaInfo>();
        /// <summary>
        /// Position in _mediaQueue of the next item to play; PlayNextMedia advances it after
        /// reading it, and FillMediaQueue shifts it down when trimming.
        /// </summary>
        private int _currentPlayingIndex = 0;

        /// <summary>
        /// Handed to MediaPlanUtils.GeneratePlayList on every refill and kept for the life of the
        /// instance; this class never reads or writes it directly.
        /// </summary>
        readonly Dictionary<long, int> _mOffsets = new Dictionary<long, int>();

        /// <summary>
        /// The one Tick handler currently attached to the shared timer, or null; every scheduling
        /// path removes the old handler before adding a new one, so at most one fires.
        /// </summary>
        private EventHandler _playNextMediaEventHandler;
        private DispatcherTimer _playNextMediaDispatcherTimer = new DispatcherTimer();

        private static int LoginBackgroundChannelID
        {
            get
            {
                // Landscape and portrait screens use different channel IDs.
                int channelID;
                if (MachineUtils.IsDeviceInLandscapeMode)
                    channelID = 17267;
                else
                    channelID = 17274;

                return channelID;
            }
        }

        private MediaElement _mediaPlayerElement = null;
        #endregion

        #region Public Members
        public static LoginBackgroundPlayerManager Instance
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_instance == null)
                    _instance = new LoginBackgroundPlayerManager();
                return _instance;
            }
        }

        public async void SetBackgroundPlayer(LoginContainer loginContainer)
        {

            _loginContainer = loginContainer;

            int loginChannelID = LoginBackgroundChannelID;

            // Both channel IDs are positive, so the plan is always requested.
            if (loginChannelID > 0)
            {
                try
                {
                    // The continuation runs off the UI thread, so all list updates and view work
                    // are posted to the application dispatcher.
                    await WcfClient.Instance.MediaPlanByChannelIdMachineGet(loginChannelID, 0).ContinueWith(task =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                // This runs on the dispatcher, outside the catch below, so a failed
                                // request or a plan that cannot be read is caught here.
                                List<MediaInfo> mediaInfoList = Utility.DeserializeObject<List<MediaInfo>>(task.Result);
                                if (mediaInfoList == null)
                                    return;

                                foreach (var mediaInfo in mediaInfoList)
                                {
                                    // These kinds are flagged as present locally, which affects
                                    // how MediaInfo.GetValidMediaToBePlayed judges them later.
                                    if (mediaInfo.IsLink() || mediaInfo.GetMediaType() == MediaInfo.MediaType.ISM 
                                        || mediaInfo.GetMediaType() == MediaInfo.MediaType.DRM
                                        || mediaInfo.GetMediaType() == MediaInfo.MediaType.DB_DRM
                                        || mediaInfo.GetMediaType() == MediaInfo.MediaType.DB_BROADCAST
                                        || mediaInfo.GetMediaType() == MediaInfo.MediaType.YOUTUBE
                                        || mediaInfo.IsVideoMediaFile()
                                        || mediaInfo.GetMediaType() == MediaInfo.MediaType.IMAGE)
                                    {
                                        mediaInfo.IsExistsLocal = true;
                                    }

                                    // Only items in the block titled "login", compared
                                    // case-insensitively, that are video files, images or
                                    // DB_BROADCAST are kept; a null title never matches.
                                    if (mediaInfo.PlayBlockTitle?.ToLower() == "login"
                                        && (mediaInfo.IsVideoMediaFile() || mediaInfo.GetMediaType() == MediaInfo.MediaType.IMAGE || mediaInfo.GetMediaType() == MediaInfo.MediaType.DB_BROADCAST))
                                    {
                                        _mediaList.Add(mediaInfo);
                                    }
                                }

                                // Starts the rotation; each item then triggers the next one
                                // through end, failure or timer callbacks.
                                PlayNextMedia();
                            }
                            catch (Exception exception)
                            {
                                Trace.WriteLine(exception.Message);
                                LogManager.Instance.Log(exception.Message, 1);
                            }
                        }));
                    });
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(exception.Message);
                    LogManager.Instance.Log(exception.Message, 1);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Chooses and starts the next queued item, or schedules a retry 100 ms later when the
        /// index runs past the queue or the item is invalid or of an unhandled type.
        /// </summary>
        private void PlayNextMedia()
        {
            if (_mediaList.Count == 0)
                return;

            FillMediaQueue();

            lock (_mediaQueue)
            {
                if (_mediaQueue.Count == 0)
                {
                    Trace.WriteLine("Media queue is empty.");
                    LogManager.Instance.Log("Media queue is empty.", 1);
                    return;
                }

                // The guard below counts attempts made since the last successful start. With 3
                // plan items, counter values 0 to 3 pass and the fifth attempt (4 > 3) returns
                // without scheduling anything, so the rotation stops there.
                long mediaPlanSize = _mediaList.Count;
                Trace.WriteLine("_playNextMediaCounter: " + _playNextMediaCounter + ", mediaPlanSize: " + mediaPlanSize);
                LogManager.Instance.Log("_playNextMediaCounter: " + _playNextMediaCounter + ", mediaPlanSize: " + mediaPlanSize, 1);

                if (_playNextMediaCounter++ > mediaPlanSize)
                {
                    Trace.WriteLine("No file available to play");
                    return;
                }

                int index;
                Trace.WriteLine("Index:before " + _currentPlayingIndex);
                index = _currentPlayingIndex++;
                Trace.WriteLine("Index: After " + _currentPlayingIndex);

                // Past the end of the queue: the queue is refilled, the index restarts at 0, and
                // the retry plays from the front.
                if (index >= _mediaQueue.Count || index == -1)
                {
                    FillMediaQueue();
                    _currentPlayingIndex = 0;
                    PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));
                    return;
                }

                _mediaInfo = _mediaQueue.ElementAt(index);
                if (_mediaInfo == null)
                {
                    Trace.WriteLine("Media info is null");
                    LogManager.Instance.Log("Media info is null", 1);
                    PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));
                    return;
                }

                if (_mediaInfo == null || MediaInfo.GetValidMediaToBePlayed(_mediaInfo, true, false, null, false) == null)
                {
                    Trace.WriteLine("Media info is null");
                    LogManager.Instance.Log("Media info is null", 1);
                    PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));
                    return;
                }


                // Video, FLV, ISM, DB_ISM and DB_BROADCAST all go through the MediaElement path,
                // and IMAGE goes through the bitmap path.
                MediaInfo.MediaType mediaType = _mediaInfo.GetMediaType();
                switch (mediaType)
                {
                    case MediaInfo.MediaType.VIDEO:
                    case MediaInfo.MediaType.FLV:
                        VideoStreamPlay(_mediaInfo);
                        break;
                    case MediaInfo.MediaType.DB_ISM:
                    case MediaInfo.MediaType.ISM:
                    case MediaInfo.MediaType.DB_BROADCAST:
                        VideoStreamPlay(_mediaInfo);
                        break;
                    case MediaInfo.MediaType.IMAGE:
                        ImagePlay(_mediaInfo);
                        break;
                    case MediaInfo.MediaType.DB_DRM:
                        break;
                    // This return skips the counter reset, so unhandled types count toward the
                    // attempt limit.
                    default:
                        PlayNextMediaAfter(TimeSpan.FromMilliseconds(100));
                        return;
                }

                // Also reached when VideoStreamPlay falls back to a delayed retry, because that
                // method returns normally.
                _playNextMediaCounter = 0;
            }
        }
        /// <summary>
        /// Item currently shown; SchedulePlayNextMediaToPlay reads its Duration to set the fallback
        /// interval.
        /// </summary>
        private MediaInfo _mediaInfo;
        /// <summary>
        /// Shows the item as a bitmap loaded from the download handler by MediaID. Because
        /// LoadMediaViewInToPlayer arms the duration timer, the image stays up for Duration + 5
        /// seconds unless loading fails first.
        /// </summary>
        private void ImagePlay(MediaInfo mediaInfo)
        {
            Image imageView = new Image();

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(string.Format(PlayerApp.WCF_BASE_URL+"/downloadhandler.ashx?CONTEXT=DOWNLOAD_CONTEXT_PLACEHOLDER&ID={0}", mediaInfo.MediaID), UriKind.Absolute);
            // Ignoring the embedded color profile avoids color-profile handling when the image is
            // decoded.
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            bitmap.DownloadFailed += BitmapDownloadFailed;
            bitmap.DecodeFailed += BitmapDownloadFailed;
            bitmap.EndInit();

            imageView.Source = bitmap;
            imageView.Stretch = System.Windows.Media.Stretch.UniformToFill;

            LoadMediaViewInToPlayer(imageView);
        }
        /// <summary>
        /// Handles both download and decode failure. It detaches the pending timer at once so that
        /// the duration timeout cannot also advance, then moves on from the dispatcher.
        /// </summary>
        private void BitmapDownloadFailed(object o, EventArgs e)
        {
            ClosePlayNextMediaToPlayDispatcherIfAny();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Dispose();
                PlayNextMedia();
            }));
        }

        /// <summary>
        /// Resolves the download URL through a redirect lookup and plays the result in a new
        /// MediaElement. A null URL or any exception retries the next item after one second.
        /// </summary>
        private void VideoStreamPlay(MediaInfo mediaInfo)
        {
            try
            {
                string mediaUrl = string.Empty;

                mediaUrl = MediaPlayerUtil.Instance.GetRedirectUrl(string.Format(PlayerApp.WCF_BASE_URL+"/downloadhandler.ashx?CONTEXT=DOWNLOAD_CONTEXT_PLACEHOLDER&ID={0}", mediaInfo.MediaID));
                if (mediaUrl == null)
                {
                    PlayNextMediaAfter(TimeSpan.FromMilliseconds(1000));
                    return;
                }

                

                _mediaPlayerElement = new MediaElement
                {
                    Source = new Uri(mediaUrl, UriKind.Absolute),
                };
                _mediaPlayerElement.MediaEnded += OnMediaEnded;
                _mediaPlayerElement.MediaFailed += OnMediaFailed;
                // With Manual loaded behavior the element does not start by itself, so Play is
                // called explicitly after it is attached.
                _mediaPlayerElement.LoadedBehavior = MediaState.Manual;
                _mediaPlayerElement.Stretch = System.Windows.Media.Stretch.UniformToFill;

                LoadMediaViewInToPlayer(_mediaPlayerElement);

                _mediaPlayerElement.Play();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in playing video file in login backgrond player: " + ex.Message);
                LogManager.Instance.Log("Error in playing video file in login backgrond player: " + ex.Message, 1);
                PlayNextMediaAfter(TimeSpan.FromMilliseconds(1000));
                return;
            }
        }
        /// <summary>
        /// Posted to the dispatcher so that the element is torn down after its own event handling
        /// finishes, before the next item is started.
        /// </summary>
        private void OnMediaEnded(object mediaPlayer, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Dispose();
                PlayNextMedia();
            }));
        }

        private void OnMediaFailed(object sender, RoutedEventArgs args)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Dispose();
                PlayNextMedia();
            }));
        }

        /// <summary>
        /// Stops and closes the current element unless it is both in the Play state and buffering,
        /// then detaches the pending timer handler. The element reference itself is kept.
        /// </summary>
        public void Dispose()
        {
            if(_mediaPlayerElement != null && (MediaPlayerUtil.Instance.GetMediaState(_mediaPlayerElement) != MediaState.Play || _mediaPlayerElement.IsBuffering == false))
            {
                _mediaPlayerElement.Stop();
                _mediaPlayerElement.Close();
            }
            ClosePlayNextMediaToPlayDispatcherIfAny();
        }

        /// <summary>
        /// Fallback advance for every displayed item: if nothing else moves playback on, this
        /// handler fires after Duration + 5 seconds (for example, a Duration of 10 gives 15 s). It
        /// stops the element under the same condition as Dispose and then plays the next item.
        /// </summary>
        private void SchedulePlayNextMediaToPlay()
        {
            ClosePlayNextMediaToPlayDispatcherIfAny();

            _playNextMediaEventHandler = (s, e) =>
            {
                if (_mediaPlayerElement != null && (MediaPlayerUtil.Instance.GetMediaState(_mediaPlayerElement) != MediaState.Play || _mediaPlayerElement.IsBuffering == false))
                {
                    _mediaPlayerElement.Stop();
                    _mediaPlayerElement.Close();
                }
                ClosePlayNextMediaToPlayDispatcherIfAny();
                PlayNextMedia();
            };

            _playNextMediaDispatcherTimer.Tick += _playNextMediaEventHandler;
           
            _playNextMediaDispatcherTimer.Interval = TimeSpan.FromSeconds(Convert.ToDouble(_mediaInfo.Duration) + 5);
            _playNextMediaDispatcherTimer.Start();
        }

        /// <summary>
        /// Detaches and stops whatever handler is on the shared timer, whether it was set by the
        /// duration fallback or by a delayed retry.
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

        private void LoadMediaViewInToPlayer(UIElement uIElement)
        {
            // The timer is armed before the view is swapped, so each item shown has a timeout
            // running.
            SchedulePlayNextMediaToPlay();
            if (_loginContainer.PlayerView.Children.Count > 0)
            {
                // Clearing first keeps a single media view in PlayerView at any time.
                _loginContainer.PlayerView.Children.Clear();
            }

            _loginContainer.PlayerView.Children.Add(uIElement);
        }

        /// <summary>
        /// Keeps more than ten unplayed items ahead of the index. Played items are dropped once the
        /// index passes 20 and at least ten items remain ahead. For example, index 25 with 40 items
        /// removes 25, leaving 15 items at index 0.
        /// </summary>
        private void FillMediaQueue()
        {
            try
            {
                lock (_mediaList)
                {
                    if (_currentPlayingIndex > 20 && _mediaQueue.Count >= _currentPlayingIndex + 10)
                    {
                        while (_currentPlayingIndex > 0)
                        {
                            _mediaQueue.RemoveAt(0);
                            _currentPlayingIndex--;
                        }
                    }

                    // Refill happens only when ten or fewer items remain from the index onward.
                    if (_mediaQueue.Count > _currentPlayingIndex + 10)
                        return;

                    List<MediaInfo> mediaInfoList = MediaPlanUtils.GeneratePlayList(_mediaList, _mOffsets);
                    // Appends at least one generated round, repeating until the queue holds at
                    // least ten items.
                    do
                    {
                        _mediaQueue.AddRange(mediaInfoList);
                    }
                    while (_mediaQueue.Count < 10);
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception in fillMediaQueue : " + e.Message);
                LogManager.Instance.Log("Exception in fillMediaQueue : " + e.Message, 1);
            }
            finally
            {
                // Runs even after an exception, so every refill attempt logs the queue size and
                // index.
                Trace.WriteLine(string.Format("fillMediaQueue (after), size: {0}, index: {1}", _mediaQueue.Count, _currentPlayingIndex));
                LogManager.Instance.Log(string.Format("fillMediaQueue (after), size: {0}, index: {1}", _mediaQueue.Count, _currentPlayingIndex), 1);
            }
        }

        /// <summary>
        /// One-shot retry: replaces any pending handler with PlayNextMediaHandler and fires once
        /// after the given delay.
        /// </summary>
        private void PlayNextMediaAfter(TimeSpan delay)
        {
            ClosePlayNextMediaHandler();
            _playNextMediaDispatcherTimer.Interval = delay;
            _playNextMediaEventHandler = PlayNextMediaHandler;
            _playNextMediaDispatcherTimer.Tick += _playNextMediaEventHandler;
            _playNextMediaDispatcherTimer.Start();
        }

        /// <summary>
        /// Detaches itself first so that the timer does not tick again, then plays the next item.
        /// </summary>
        private void PlayNextMediaHandler(object sender, object e)
        {
            ClosePlayNextMediaHandler();
            PlayNextMedia();
        }

        private void ClosePlayNextMediaHandler()
        {
            if (_playNextMediaEventHandler != null)
            {
                _playNextMediaDispatcherTimer.Tick -= _playNextMediaEventHandler;
                _playNextMediaDispatcherTimer.Stop();
                _playNextMediaEventHandler = null;
            }
        }

        #endregion
        private static LoginBackgroundPlayerManager _instance = null;
        private int _playNextMediaCounter;

    }
}
