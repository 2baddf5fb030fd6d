/*
 * Runs a one-at-a-time download loop over two queues held by PlayerApp. PrepareNextDownload
 * dequeues an item and StartNextDownload hands it to the shared downloader. The downloader's
 * completion or error callback then calls PrepareNextDownload again, so each finished item pulls
 * in the next one. The main queue is drained before the SolveTra queue, and no item is taken while
 * the service-hours rule forbids downloading. _isThisSolveTraMediaDownload records which queue the
 * current item came from, and the callbacks read it to choose between the main player UI, the
 * SolveTra players and the server status report.
 */
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.Player.Manager;
using DorreZo.UI.Player;
using DorreZo.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Threading;
using static DorreZo.Models.ResponseData.MediaInfo;

namespace DorreZo.Service
{
    /// <summary>
    /// Drives one download at a time from two queues: the main media queue first, then the SolveTra
    /// queue. It receives the downloader's callbacks through IDownload and refreshes the matching
    /// play queue after each one.
    /// </summary>
    public class MediaDownloadService : IDownload
    {

        private static MediaDownloadService _instance;
        /// <summary>
        /// Set by PrepareNextDownload for each dequeued item and read by the callbacks until
        /// OnDownloadCompleted resets it. A single field is enough because the in-progress guard
        /// lets only one download start at a time.
        /// </summary>
        private bool _isThisSolveTraMediaDownload = false;
        /// <summary>
        /// Static, so other services can clear it without going through the instance. While it is
        /// true, PrepareNextDownload schedules nothing. StartService and StartNextDownload set it
        /// back to false.
        /// </summary>
        public static bool IsDownloadBeingStopped = false;

        /// <summary>
        /// Raised just before the downloader is started. Cleared by PrepareNextDownload,
        /// OnDownloadCompleted and CancelAllCurrentRunningDownloads. StartService and
        /// StartNextDownload return early while it is true.
        /// </summary>
        public bool IsMediaDownloadInProgress { get; set; }

        private System.EventHandler _eventHandler;

        private DispatcherTimer _dispatcherTimer = new DispatcherTimer();

        public static MediaDownloadService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MediaDownloadService();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Called by the downloader when a file finishes. PrepareNextDownload sits outside the try
        /// block, so the loop moves on even after a logged exception. By then the finally block has
        /// already reset the SolveTra flag.
        /// </summary>
        public void OnDownloadCompleted(MediaInfo mediaInfo)
        {
            try
            {
                Instance.IsMediaDownloadInProgress = false;

                // A null result still frees the slot and chains to the next item; only the local
                // store update and the status report are skipped.
                if (mediaInfo != null)
                {
                    mediaInfo.IsExistsLocal = true;
                    // The SolveTra flag is passed so the record is written to the store that matches
                    // the queue the item came from.
                    MediaInfo.UpdateMediaInfoInLocal(mediaInfo, _isThisSolveTraMediaDownload);
                }

                if (_isThisSolveTraMediaDownload)
                {
                    // Each SolveTra player setting that has an activity refreshes its queue;
                    // entries without one are passed over.
                    var solvetraPlayerSettings = SolveTraWidgetManager.Instance.SolveTraPlayersSettings;
                    foreach (var playerSetting in solvetraPlayerSettings)
                    {
                        if (playerSetting != null && playerSetting.SolveTraPlayerActivity != null)
                        {
                            playerSetting.SolveTraPlayerActivity.RefreshMediaQueue();
                        }
                    }
                }
                else if (PlayerActivity.Instance != null)
                {
                    // The main player is refreshed on the UI thread through BeginInvoke. The SolveTra
                    // branch above calls RefreshMediaQueue directly on the callback thread.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            PlayerActivity.Instance.RefreshMediaQueue(PlayerApp.Instance.IsMediaPlanUrgentChange);
                        }));
                }

                // This must run before the finally block resets the SolveTra flag, because
                // ReportDownloadFileStatus reads that flag to skip SolveTra items.
                ReportDownloadFileStatus(mediaInfo);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnDownloadComepleted:: Error ", ex.Message);
                LogManager.Instance.Log("OnDownloadComepleted:: Error " , ex.Message);
            }
            finally
            {
                // The flag is reset even on failure, so the next dequeue starts from the non-SolveTra
                // default.
                _isThisSolveTraMediaDownload = false;
            }
            PrepareNextDownload();
        }

        /// <summary>
        /// The failed item has already been dequeued and is not put back, so it is not retried
        /// here. PrepareNextDownload clears the in-progress flag, sets the SolveTra flag for
        /// whichever queue it reads next, and starts the next item.
        /// </summary>
        public void OnDownloadError(MediaInfo mediaInfo)
        {
            PlayerApp.Instance.CurrentDownloadingMediaFileName = null;
            PrepareNextDownload();
        }

        /// <summary>
        /// async void, so OnDownloadCompleted does not wait for the server call. The flag and the
        /// config are read synchronously before the first await, which is why the call order in
        /// OnDownloadCompleted matters. Only main-queue items are reported, and only with a loaded
        /// config and a positive AuthToken.
        /// </summary>
        public async void ReportDownloadFileStatus(MediaInfo mediaInfo)
        {
            var config = FileUtils.Instance.GetPlayerConfig();
            if ((!_isThisSolveTraMediaDownload && config != null && mediaInfo != null) && MachineLocalPreferenceManager.Instance.AuthToken > 0d)
            {
                await WcfClient.Instance.ReportMediaDownloadFileStatus(MachineLocalPreferenceManager.Instance.AuthToken, new MediaFileStatus()
                {
                    IsLocal = mediaInfo.IsExistsLocal,
                    ChannelID = config.ChannelId,
                    IsPlayIncrement = true,
                    LastPlayed = null,
                    StartTime = null,
                    MachineApplicationID = config.MachineApplicationId,
                    MediaBlockID = mediaInfo.MediaBlockId,
                    MediaID = mediaInfo.MediaID,
                    PlayblockID = mediaInfo.PlayBlockId
                });
            }
        }

        /// <summary>
        /// Progress is shown only for main-queue items; SolveTra downloads get no UI feedback.
        /// BeginInvoke queues the update on the dispatcher and returns at once.
        /// </summary>
        public void OnDownloadProgress(DownloadProgressChangedEventArgs backgroundDownloadProgress, MediaInfo mediaInfo)
        {
            if (!_isThisSolveTraMediaDownload)
            {


                if (PlayerActivity.Instance != null)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            PlayerActivity.Instance.ShowDownloadingProgress(backgroundDownloadProgress, mediaInfo);
                        }));
                }
            }
        }

        /// <summary>
        /// Both calls run in one dispatcher action, in this order. The downloading screen is shown
        /// first, then the progress display is seeded with the item before any progress event
        /// arrives.
        /// </summary>
        public void OnDownloadStarted(MediaInfo mediaInfo)
        {
            if (!_isThisSolveTraMediaDownload)
            {

                if (PlayerActivity.Instance != null)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(
                       new Action(() =>
                       {
                           PlayerActivity.Instance.ShowDownloadingMessageScreen();
                           PlayerActivity.Instance.ShowDownloadingProgress(mediaInfo);
                       }));
                }
            }
        }


        /// <summary>
        /// Clearing the stop flag first lets a restart after a stop go ahead. If a download is
        /// already running, that download's callback will chain the next item, so nothing more is
        /// started here.
        /// </summary>
        public void StartService()
        {
            Trace.WriteLine("MediaDownloadService Started");
            LogManager.Instance.Log("MediaDownloadService Started");
            IsDownloadBeingStopped = false;
            if (Instance.IsMediaDownloadInProgress)
            {
                Trace.WriteLine("Some media is being downloaded: ");
                LogManager.Instance.Log("Some media is being downloaded: ");
                return;
            }

            DownloadClient.Downloader.Instance.SubscribeDownloader(this);

            PrepareNextDownload();
        }



       

        /// <summary>
        /// Expects the caller to have set _isThisSolveTraMediaDownload for this item. Every item
        /// that does not take the existing-file shortcut is downloaded, even when a file already
        /// exists at its local path.
        /// </summary>
        private void StartNextDownload(MediaInfo mediaInfoToBeDownloaded)
        {
            try
            {
                if (Instance.IsMediaDownloadInProgress)
                {
                    Trace.WriteLine("Some media is being downloaded...");
                    LogManager.Instance.Log("Some media is being downloaded...");
                    return;
                }

                string localPath = mediaInfoToBeDownloaded.GetLocalPath();
                if (File.Exists(localPath))
                {
                    // The shortcut applies only to TIDAL or FRY media, or to items with a
                    // non-empty ISMFileName. For example, an existing file of any other type falls
                    // through and is downloaded again.
                    if ((mediaInfoToBeDownloaded.GetMediaType() == MediaType.TIDAL
                        || mediaInfoToBeDownloaded.GetMediaType() == MediaType.FRY)
                        || !string.IsNullOrEmpty(mediaInfoToBeDownloaded.ISMFileName))
                    {
                        mediaInfoToBeDownloaded.IsExistsLocal = true;
                        MediaInfo.UpdateMediaInfoInLocal(mediaInfoToBeDownloaded, _isThisSolveTraMediaDownload);
                        // Skipping recurses into PrepareNextDownload, so a run of already-present
                        // files is walked through by nested calls.
                        PrepareNextDownload();
                        return;
                    }
                }
                IsDownloadBeingStopped = false;
                // The flag is raised before StartDownload, so a StartService call made during the
                // download sees the slot as taken.
                Instance.IsMediaDownloadInProgress = true;
                PlayerApp.Instance.CurrentDownloadingMediaFileName = mediaInfoToBeDownloaded.FileName;
                DownloadClient.Downloader.Instance.StartDownload(mediaInfoToBeDownloaded);
            }
            catch (Exception ex)
            {
                // Any failure while starting, such as building the local path, drops the item, and
                // the loop moves on to the next one.
                Trace.WriteLine("StartNextDownload:: Error in starting dwonloading: " + ex.Message);
                LogManager.Instance.Log("StartNextDownload:: Error in starting dwonloading: " + ex.Message);
                PrepareNextDownload();
                return;
            }
        }

        /// <summary>
        /// Clears the in-progress flag first so that StartNextDownload's guard passes. While
        /// IsDownloadBeingStopped is true, nothing is cleared or dequeued.
        /// </summary>
        public void PrepareNextDownload()
        {
            if (IsDownloadBeingStopped)
            {
                Trace.WriteLine("Download being stopped, no need to schedule next download");
                LogManager.Instance.Log("Download being stopped, no need to schedule next download");
                return;
            }
            Instance.IsMediaDownloadInProgress = false;
            try
            {
                MediaInfo mediaInfoToBeDownloaded = null;
                // The main queue always wins: the SolveTra queue is only read once the main queue is
                // empty. Both branches re-check the service-hours rule.
                if (PlayerApp.Instance.MediaToBeDownloaded.Count > 0 && IsMediaAllowToDoDownload())
                {
                    _isThisSolveTraMediaDownload = false;
                    mediaInfoToBeDownloaded = PlayerApp.Instance.MediaToBeDownloaded.Dequeue();
                    // Null items and items missing on the server are dropped. The recursive call
                    // then tries the next item and logs the queue counts itself.
                    if (mediaInfoToBeDownloaded == null || !mediaInfoToBeDownloaded.IsExistsOnServer)
                    {

                        PrepareNextDownload();
                        return;
                    }
                    StartNextDownload(mediaInfoToBeDownloaded);
                }
                else if (PlayerApp.Instance.SolveTraMediaToBeDownloaded.Count > 0 && IsMediaAllowToDoDownload())
                {
                    _isThisSolveTraMediaDownload = true;
                    mediaInfoToBeDownloaded = PlayerApp.Instance.SolveTraMediaToBeDownloaded.Dequeue();
                    if (mediaInfoToBeDownloaded == null || !mediaInfoToBeDownloaded.IsExistsOnServer)
                    {
                        PrepareNextDownload();
                        return;
                    }

                    StartNextDownload(mediaInfoToBeDownloaded);
                }
                else
                {
                    // Idle path, reached when both queues are empty or downloading is not allowed
                    // now. Items held back by the service-hours rule stay queued.
                    _isThisSolveTraMediaDownload = false;

                    if (PlayerActivity.Instance != null)
                    {
                        // Invoke, unlike the BeginInvoke used in the callbacks, makes the calling
                        // thread wait until the main player has refreshed.
                        System.Windows.Application.Current.Dispatcher.Invoke(
                            new Action(() =>
                            {
                                PlayerActivity.Instance.RefreshMediaQueue(PlayerApp.Instance.IsMediaPlanUrgentChange);
                            }));
                    }
                }

                Trace.WriteLine("MediaToBeDownloaded = " + PlayerApp.Instance.MediaToBeDownloaded.Count);
                Trace.WriteLine("SolveTraMediaToBeDownloaded = " + PlayerApp.Instance.SolveTraMediaToBeDownloaded.Count);
                LogManager.Instance.Log("MediaToBeDownloaded = " + PlayerApp.Instance.MediaToBeDownloaded.Count+ "   SolveTraMediaToBeDownloaded = " + PlayerApp.Instance.SolveTraMediaToBeDownloaded.Count);
            }
            catch (Exception ex)
            {
                // Cleared so that a later StartService is not blocked by a download that never
                // began.
                Instance.IsMediaDownloadInProgress = false;
                Trace.WriteLine("Error in PrepareNextDownload : " + ex.Message);
                LogManager.Instance.Log("Error in PrepareNextDownload : " + ex.Message);
            }
        }

     

        /// <summary>
        /// The queues and IsDownloadBeingStopped are left unchanged, so a caller that needs an
        /// empty slate clears the queues itself.
        /// </summary>
        public static void CancelAllCurrentRunningDownloads()
        {
            Instance.IsMediaDownloadInProgress = false;
            DownloadClient.Downloader.Instance.CancelAllDownloads();
        }



        /// <summary>
        /// Returns false only when service hours are stored, the current time is within them, and
        /// the stored config forbids downloading in service hours. Missing hours, a missing config
        /// or any exception leave it true; for example, a failed read of the hours still lets
        /// downloads go ahead.
        /// </summary>
        private bool IsMediaAllowToDoDownload()
        {
            bool isAllowed = true;
            try
            {
                LocationServiceHours locationServiceHours = FileUtils.Instance.GetLocationServiceHour();

                if (locationServiceHours != null)
                {
                    bool withinServiceHours = DateUtils.IsWithinServiceHours(locationServiceHours);
                    var playerConfig = FileUtils.Instance.GetPlayerConfig();
                    if (withinServiceHours && playerConfig != null && !playerConfig.IsDownloadInServiceHours)
                        isAllowed = false;

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in checking is media to be download  : " + ex.Message);
                LogManager.Instance.Log("Error in checking is media to be download  : " + ex.Message);
            }
            return isAllowed;
        }
    }
}
