/*
 * Polls the server from a background thread in rounds. Each round waits one minute, requests this
 * machine's player config and stores it, and from that config fetches the media plan. It then
 * requests the machine location and the weather for it, and sleeps fourteen minutes before the
 * next round. The media-plan pass keeps files whose size matches, deletes mismatched ones and
 * queues missing ones in PlayerApp.MediaToBeDownloaded; it then writes the filtered plan and
 * starts MediaDownloadService. _isStoppedService is checked by the loop and by each response
 * handler, so stopping also drops responses still in flight.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using DorreZo.Manager;
using DorreZo.Models.RequestData;
using DorreZo.Models.ResponseData;
using DorreZo.UI.Player;
using DorreZo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MediaType = DorreZo.Models.ResponseData.MediaInfo.MediaType;

namespace DorreZo.Service
{
    public class MediaPlanUpdateService
    {
        private static MediaPlanUpdateService _instance;
        /// <summary>
        /// 14 minutes is 840,000 ms. With the one-minute sleep at the top of the loop, a new round
        /// starts about every 15 minutes.
        /// </summary>
        private static int REPEAT_DELAY =
            Convert.ToInt32(TimeSpan.FromMinutes(14).TotalMilliseconds);
        /// <summary>
        /// Written by StartService and StopService, and read on the polling thread and in the
        /// thread-pool continuations.
        /// </summary>
        private bool _isStoppedService = false;
        private Thread serviceThread;

        public static MediaPlanUpdateService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MediaPlanUpdateService();
                }
                return _instance;
            }
        }

        public void StartService()
        {
            Trace.WriteLine("MediaPlanUpdateService Started");
            LogManager.Instance.Log("MediaPlanUpdateService Started");
            _isStoppedService = false;
            // IsBackground lets the process exit without joining this thread.
            serviceThread = new System.Threading.Thread(new ThreadStart(OnServiceStart)) { Name = "mpThread", IsBackground = true };
            serviceThread.Start();
        }

        /// <summary>
        /// Interrupt wakes the thread out of Thread.Sleep with an exception that OnServiceStart's
        /// catch swallows, which ends the loop. The flag alone would take effect only after the
        /// current sleep.
        /// </summary>
        public void StopService()
        {
            try
            {
                Trace.WriteLine("MediaPlanUpdateService Stopped");
                LogManager.Instance.Log("MediaPlanUpdateService Stopped");
                _isStoppedService = true;
                if (null != serviceThread)
                    serviceThread.Interrupt();
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Thread is aborted and terminated " + ex.Message);
                LogManager.Instance.Log("Thread is aborted and terminated " + ex.Message);
            }
        }

        private void OnServiceStart()
        {
            try
            {
                // GetPlayerConfig and GetMachineLocation are async void, so each returns at its
                // first await. The round length therefore does not depend on how long the server
                // takes to answer.
                while (!_isStoppedService)
                {
                    Thread.Sleep(Convert.ToInt32(TimeSpan.FromMinutes(1).TotalMilliseconds));
                    GetPlayerConfig();
                    GetMachineLocation();
                    Thread.Sleep(REPEAT_DELAY);
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Thread is intruppted and terminated " + ex.Message);
                LogManager.Instance.Log("Thread is intruppted and terminated " + ex.Message);
            }
        }


        private async void GetPlayerConfig()
        {

            // When there is no machine name or no network, the round is skipped and the stored
            // config is left as it is.
            if (string.IsNullOrEmpty(MachineUtils.MachineName))
            {

                Trace.WriteLine("No license found");
                LogManager.Instance.Log("No license found");
                return;
            }

            if (NetworkUtils.IsNetworkConnected())
            {
                await WcfClient.Instance.GetPlayerConfigsByMachine(MachineUtils.MachineName, NetworkUtils.MachineIP).ContinueWith(task =>
                {
                    if (_isStoppedService) return;
                    // A failed request comes back as the [{'Error': true}] list checked below; only
                    // an answer that cannot be parsed faults the task, and task.Result rethrows it.
                    List<object> playerConfigList = task.Result;
                    if (playerConfigList != null)
                    {

                        // Deserialized before the count and error checks, while the raw list item
                        // is what gets written to disk.
                        List<PlayerConfig> prConfigs = Utility.DeserializeObject<List<PlayerConfig>>(playerConfigList);

                        if (playerConfigList.Count > 0)
                        {
                            // A failed request comes back as a list whose first item starts with
                            // "Error"; the stored config is kept then.
                            if (((Newtonsoft.Json.Linq.JProperty)((Newtonsoft.Json.Linq.JContainer)playerConfigList[0]).First).Name == "Error")
                                return;

                            PlayerConfig newPlayerConfig = prConfigs[0];
                            PlayerConfig oldPlayerConfig = FileUtils.Instance.GetPlayerConfig();
                            // Only a changed ChannelId triggers the reset. With no stored config,
                            // as on a first run, the queues are kept.
                            if (oldPlayerConfig != null && oldPlayerConfig.ChannelId != newPlayerConfig.ChannelId)
                            {
                                PlayerApp.Instance.MediaToBeDownloaded.Clear();
                                PlayerApp.Instance.SolveTraMediaToBeDownloaded.Clear();
                                MediaDownloadService.CancelAllCurrentRunningDownloads();
                            }
                            // Written after the comparison above, which still needed the old
                            // config from disk.
                            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, playerConfigList[0]);
                            // A null ContentType fetches no plan this round. "A" selects the music
                            // plan and every other value the media plan. The new config is passed
                            // along so it is not read back from disk.
                            if (newPlayerConfig.ContentType != null)
                            {
                                if (newPlayerConfig.ContentType == "A")
                                { // Audio music content
                                    GetMusicMediaPlan(newPlayerConfig);
                                }
                                else
                                {

                                    GetMediaPlan(newPlayerConfig);
                                }
                            }
                        }
                        else
                        {
                            // An empty or null list removes the stored config file.
                            FileUtils.Instance.DeleteFile(FileUtils.Instance.ArchiveDirectory, FileUtils.FILENAME_PLAYER_CONFIG);
                            Trace.WriteLine("No player config found!");
                            LogManager.Instance.Log("No player config found!");
                        }
                    }
                    else
                    {
                        FileUtils.Instance.DeleteFile(FileUtils.Instance.ArchiveDirectory, FileUtils.FILENAME_PLAYER_CONFIG);
                        Trace.WriteLine("No player config found!");
                        LogManager.Instance.Log("No player config found!");
                    }
                });
            }
        }

        /// <summary>
        /// With no argument, the config stored on disk is used.
        /// </summary>
        public async void GetMediaPlan(PlayerConfig playerConfig = null)
        {
            if (_isStoppedService) return;
            if (playerConfig == null)
                playerConfig = FileUtils.Instance.GetPlayerConfig();
            if (playerConfig == null)
            {
                Trace.WriteLine("No player config found");
                LogManager.Instance.Log("No player config found");
                return;
            }

            await WcfClient.Instance.MediaPlanByChannelIdMachineGet(playerConfig.ChannelId, playerConfig.MachineApplicationId).ContinueWith(task =>
            {
                if (_isStoppedService) { return; }
                List<MediaInfo> mediaPlanList =
                    Utility.DeserializeObject<List<MediaInfo>>(task.Result);

                if (mediaPlanList == null) return;

                List<MediaInfo> newMediaPlan = new List<MediaInfo>();
                foreach (MediaInfo media in mediaPlanList)
                {




                    // Null entries and these types are left out of the written plan altogether.
                    if ((media == null)
                        || (media.GetMediaType() == MediaType.PDF || media.GetMediaType() == MediaType.ISM || media.GetMediaType() == MediaType.DRM || media.GetMediaType() == MediaType.DB_DRM)
                        || media.GetMediaType() == MediaType.YOUTUBE)
                        continue;

                    // Among these conditions, only IsLink and DB_BROADCAST can still be true here,
                    // since the other types were skipped above; such items count as present
                    // without a file.
                    if (media.IsLink() || media.GetMediaType() == MediaType.ISM || media.GetMediaType() == MediaType.DRM
                        || media.GetMediaType() == MediaType.DB_DRM || media.GetMediaType() == MediaType.DB_BROADCAST || media.GetMediaType() == MediaType.YOUTUBE
                        )
                        media.IsExistsLocal = true;

                    bool isDownloadAllowed = true;

                    // The service hours are read again for each item. When downloading is
                    // forbidden now, the item is not added to newMediaPlan at all.
                    LocationServiceHours locationServiceHours = FileUtils.Instance.GetLocationServiceHour();

                    if (locationServiceHours != null)
                    {
                        bool withinServiceHours = DateUtils.IsWithinServiceHours(locationServiceHours);
                        if (withinServiceHours && !playerConfig.IsDownloadInServiceHours)
                            isDownloadAllowed = false;
                    }

                    if (isDownloadAllowed)
                    {
                        // Items missing on the server, links, ISM/DRM/DB_DRM types and
                        // DB_BROADCAST go into the plan without a file check or a download.
                        if (!(media.IsExistsOnServer
                            && !media.IsLink() && media.GetMediaType() != MediaType.ISM && media.GetMediaType() != MediaType.DRM && media.GetMediaType() != MediaType.DB_DRM)
                            || media.GetMediaType() == MediaType.DB_BROADCAST)
                        {
                            newMediaPlan.Add(media);
                            continue;
                        }

                        FileInfo localFileInfo = null;
                        try
                        {
                            string mediaDirectoryPath = FileUtils.Instance.MediaDirectory.FullName;
                            // GetFullPath resolves any ".." in FileName. For example, with media
                            // directory C:\M and FileName "..\x.mp4" the result is C:\x.mp4, which
                            // fails the check, so the item is dropped from the plan.
                            string mediaFilePath = Path.GetFullPath(mediaDirectoryPath + "\\" + media.FileName);
                            if (!IsInsideDirectory(mediaFilePath, mediaDirectoryPath))
                            {
                                Trace.WriteLine("Media file name is outside the media directory: " + media.FileName);
                                LogManager.Instance.Log("Media file name is outside the media directory: " + media.FileName);
                                continue;
                            }
                            localFileInfo = new FileInfo(mediaFilePath);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("Error in getting media fileinfo:" + ex.Message);
                            LogManager.Instance.Log("Error in getting media fileinfo:" + ex.Message);
                        }


                        // If building the path threw, localFileInfo is null, so the item is queued
                        // as missing.
                        if (localFileInfo != null && localFileInfo.Exists)
                        { // Exists local

                            // Only an exact byte length equal to FileSize is accepted; any other
                            // length leads to deletion and a new download.
                            if (localFileInfo.Length == media.FileSize)
                            {// Local file exists
                                if (!media.IsExistsLocal)
                                {
                                    media.IsExistsLocal = true;
                                }

                                newMediaPlan.Add(media);
                                continue;
                            }
                            else
                            {
                                media.IsExistsLocal = false;
                                try
                                {
                                    // A failed delete is only logged, and the item is still
                                    // queued.
                                    File.Delete(localFileInfo.FullName);
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine("Service::GetMediaPlan::Error in deleting media file:: " + ex.Message);
                                    LogManager.Instance.Log("Service::GetMediaPlan::Error in deleting media file:: " + ex.Message);
                                }

                                // The Contains check, which uses MediaInfo's equality, keeps an
                                // item that is already queued from being added again in a later
                                // round.
                                if (!PlayerApp.Instance.MediaToBeDownloaded.Contains(media))
                                    PlayerApp.Instance.MediaToBeDownloaded.Enqueue(media);
                            }

                        }
                        else
                        {
                            if (!PlayerApp.Instance.MediaToBeDownloaded.Contains(media))
                                PlayerApp.Instance.MediaToBeDownloaded.Enqueue(media);
                        }


                        newMediaPlan.Add(media);
                    }
                }

                FileUtils.Instance.WriteFile(FileUtils.FILENAME_MEDIA_PLAN, newMediaPlan);

                // StartService returns early if a download is already running; that download's
                // completion callback then reaches the new items.
                if (PlayerApp.Instance.MediaToBeDownloaded.Count > 0)
                {
                    MediaDownloadService.IsDownloadBeingStopped = false;
                    MediaDownloadService.Instance.StartService();
                }

                if (PlayerActivity.Instance != null)
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => PlayerActivity.Instance.RefreshMediaQueue()));


            });
        }

        private void GetMusicMediaPlan(PlayerConfig playerConfig)
        {
        }

        /// <summary>
        /// Trailing separators are trimmed and one is appended, so "C:\M" and "C:\M\" both become
        /// "C:\M\". This stops a sibling path such as C:\Media2\a.mp4 from matching. Case is
        /// ignored, as in Windows paths.
        /// </summary>
        private static bool IsInsideDirectory(string fullPath, string directoryPath)
        {
            string basePath = Path.GetFullPath(directoryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs after GetPlayerConfig's request is sent, without waiting for it. A null location
        /// leaves the stored location and weather as they were.
        /// </summary>
        private async void GetMachineLocation()
        {
            if (_isStoppedService) return;

            await WcfClient.Instance.GetMachineLocation(MachineLocalPreferenceManager.Instance.MachineName, NetworkUtils.MachineIP).ContinueWith(task =>
            {
                // Returning Task.CompletedTask means the await waits only for this handler, not
                // for the weather request it starts.
                if (_isStoppedService) return Task.CompletedTask;

                MachineLocation machineLocation = Utility.DeserializeObject<MachineLocation>(task.Result);

                if (machineLocation != null)
                {
                    FileUtils.Instance.WriteFile(FileUtils.FILENAME_MACHINE_LOCATION, machineLocation);

                    GetWeatherInfo(machineLocation.Country, machineLocation.Zip);
                    GetWeatherUrl(machineLocation.LocationID);
                }
                return Task.CompletedTask;
            });
        }



        private void GetWeatherUrl(int locationID) {            
        }

        private async void GetWeatherInfo(string country, string zip)
        {
            if (_isStoppedService) return;

            await WcfClient.Instance.GetWeatherData(country, zip).ContinueWith(task =>
            {
                if (_isStoppedService) { return; }
                WeatherDataInfo weatherDataInfo = Utility.DeserializeObject<WeatherDataInfo>(task.Result);
                // When the response deserializes to null, the previous WeatherDataInfo is kept.
                if (weatherDataInfo != null)
                {
                    PlayerApp.Instance.WeatherDataInfo = weatherDataInfo;
                }
            });
        }


    }
}
