/*
 * Reports played media status to the server on a background thread and, after each such report,
 * the count of media plan files still missing locally. The loop waits one minute, starts the
 * played status report, then waits four more minutes, so a report goes out about every five
 * minutes. Both report methods are async void. Each runs on the loop thread only up to its first
 * await, and the rest runs in a task continuation, so the loop's four minute sleep starts without
 * waiting for the server. StopService sets the flag and interrupts the sleep, which ends the loop
 * through its catch.
 */
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.UI.Player;
using DorreZo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Controls;

namespace DorreZo.Service
{
    public class ReportMediaFilePlayedStatusListService
    {
        /// <summary>
        /// 4 minutes is 240,000 ms; together with the one minute wait in the loop, a full cycle is
        /// five minutes.
        /// </summary>
        static readonly int REPEAT_DELAY = Convert.ToInt32(TimeSpan.FromMinutes(4).TotalMilliseconds);

        private static ReportMediaFilePlayedStatusListService _instance;
        public static ReportMediaFilePlayedStatusListService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ReportMediaFilePlayedStatusListService();
                }
                return _instance;
            }
        }

        private bool _isStoppedService;
        private Thread serviceThread;

        public void StartService()
        {
            Trace.WriteLine("ReportMediaFilePlayedStatusListService Started");
            LogManager.Instance.Log("ReportMediaFilePlayedStatusListService Started", (int)LogManager.PlayerLogPriority.INFO);
            _isStoppedService = false;
            serviceThread = new Thread(OnServiceStart)
            {
                Name = "rmfslThread",
                IsBackground = true
            };
            serviceThread.Start();
        }

        public void StopService()
        {
            try
            {
                Trace.WriteLine("ReportMediaFilePlayedStatusListService Stopped");
                LogManager.Instance.Log("ReportMediaFilePlayedStatusListService Stopped", (int)LogManager.PlayerLogPriority.INFO);
                _isStoppedService = true;
                // Interrupting wakes the thread from either sleep with ThreadInterruptedException,
                // which the loop's catch logs before the thread ends.
                if (serviceThread != null)
                    serviceThread.Interrupt();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Thread is aborted and terminated " + e.Message);
                LogManager.Instance.Log("Thread is aborted and terminated " + e.Message, (int)LogManager.PlayerLogPriority.INFO);
            }
        }

        private void OnServiceStart()
        {
            try
            {
                while (!_isStoppedService)
                {
                    //wait 1 minute so that media play is running and new media file status list of current media play is prepared to report 
                    Thread.Sleep((int)TimeSpan.FromMinutes(1).TotalMilliseconds);

                    ReportMediaFilePlayedStatusList();

                    //Report back regularly after another 4 minutes
                    Thread.Sleep(REPEAT_DELAY);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Thread is intruppted and terminated " + e.Message);
                LogManager.Instance.Log("Thread is intruppted and terminated " + e.Message, (int)LogManager.PlayerLogPriority.INFO);
            }
        }

        /// <summary>
        /// The reported entries are removed from the played list only when the server returns true,
        /// so entries from a failed report are sent again on the next cycle, and entries added while
        /// the report is in flight are kept for the next one.
        /// </summary>
        private async void ReportMediaFilePlayedStatusList()
        {
            try
            {
                List<MediaFileStatus> mediaFileStatuses = FileUtils.Instance.GetLastMediaPlayedStatusList();
                // If the server call fails, reading task.Result in the continuation throws and the
                // await rethrows it. The catch below logs it, and the missing count report is then
                // skipped for this cycle.
                await WcfClient.Instance.ReportMediaFilePlayedStatusList(MachineLocalPreferenceManager.Instance.AuthToken, mediaFileStatuses).ContinueWith(task =>
                {
                    if (task.Result)
                    {
                        // New entries are only ever appended, so the reported ones are the first.
                        List<MediaFileStatus> lastMediaPlayedStatusList = PlayerApp.Instance.LastMediaPlayedStatusList;
                        // Math.Min keeps the range inside the list: with 5 entries reported but
                        // only 3 left now, 3 are removed. A null reported list counts as 0 and
                        // removes nothing.
                        lastMediaPlayedStatusList.RemoveRange(0, Math.Min(mediaFileStatuses?.Count ?? 0, lastMediaPlayedStatusList.Count));
                        PlayerApp.Instance.LastMediaPlayedStatusList = lastMediaPlayedStatusList;
                    }
                });

                // Runs only after the played status report finished without an exception; it is
                // not awaited and catches its own errors, so its outcome does not affect this
                // method.
                ReportMediaPlanFilesMissingCountStatus();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in reporting media file played status list " + e.Message);
                LogManager.Instance.Log("Error in reporting media file played status list " + e.Message, (int)LogManager.PlayerLogPriority.INFO);
            }
        }

        private async void ReportMediaPlanFilesMissingCountStatus()
        {
            try
            {
                var playerConfig = FileUtils.Instance.GetPlayerConfig();
                // Without a player config there is no MachineApplicationId to report under, so
                // nothing is sent.
                if (playerConfig == null)
                {
                    Trace.WriteLine("Player config not found");
                    LogManager.Instance.Log("Player config not found", (int)LogManager.PlayerLogPriority.INFO);
                    return;
                }

                int totalFilesCount = 0;
                int missingFilesCount = 0;

                var mediaInfos = FileUtils.Instance.GetMediaPlan();
                // An empty or missing plan sends no report at all, rather than a report of zero
                // files.
                if (mediaInfos == null || mediaInfos.Count == 0)
                {
                    return;
                }

                Trace.WriteLine("missingFilesCountCursor:" + mediaInfos.Count);
                LogManager.Instance.Log("missingFilesCountCursor:" + mediaInfos.Count, (int)LogManager.PlayerLogPriority.INFO);
                foreach (MediaInfo mediaInfo in mediaInfos)
                {
                    // Every entry counts toward the total, null entries included, before it is
                    // checked.
                    totalFilesCount++;
                    if (mediaInfo == null)
                    {
                        continue;
                    }
                    // A file counts as missing only when the server has it, it is not a link, its
                    // type is none of the five listed here and it is not present locally. For a
                    // plan holding a null entry, a YouTube item, a local file and a server file
                    // absent locally, the total is 4 and the missing count is 1.
                    if (!mediaInfo.IsExistsOnServer || mediaInfo.IsLink() || mediaInfo.GetMediaType() == MediaInfo.MediaType.ISM ||
                        mediaInfo.GetMediaType() == MediaInfo.MediaType.DRM || mediaInfo.GetMediaType() == MediaInfo.MediaType.DB_BROADCAST ||
                        mediaInfo.GetMediaType() == MediaInfo.MediaType.DB_DRM || mediaInfo.GetMediaType() == MediaInfo.MediaType.YOUTUBE || mediaInfo.IsExistsLocal)
                    {
                        continue;
                    }

                    missingFilesCount++;
                }

                // Sends both counts with a fixed true flag. A false result is ignored without a
                // log entry, and a faulted call lands in the catch below.
                await WcfClient.Instance.ReportMediaPlanFilesStatus(playerConfig.MachineApplicationId, true, totalFilesCount, missingFilesCount).ContinueWith(task =>
                {
                    if (task.Result)
                    {
                        Trace.WriteLine("Media plan files missing count status updated");
                        LogManager.Instance.Log("Media plan files missing count status updated", (int)LogManager.PlayerLogPriority.INFO);
                    }
                });
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in reporting missing count: " + e.Message);
                LogManager.Instance.Log("Error in reporting missing count: " + e.Message, (int)LogManager.PlayerLogPriority.INFO);
            }
        }
    }
}
