/*
 * Turns screen-design entries into settings for embedded channel-player widgets and manages the
 * players built from them. ConfigureSolveTraWidgetSetting parses a design's JSON and sizes and
 * places the widget through CalculatePosAndDimen. GetSolveTraMediaPlan then fetches the channel's
 * media plan, filters it, queues missing files on PlayerApp's download queue and stores the
 * settings in SolveTraWidgetsSettings. InitializeSolveTraWidgets builds player settings, windows
 * and activities from such settings, and DismissAllSolveTraWidgetPlaying stops them again. All of
 * this state lives in lists on the lazily created Instance, which several methods reach through
 * Instance rather than this.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.Service;
using DorreZo.UI.Player;
using DorreZo.Utils;
using DorreZo.Manager;
using DorreZo.SolveTraPlayer.UI;
using Newtonsoft.Json;
using RestSharp;

namespace DorreZo.Player.Manager
{
    class SolveTraWidgetManager
    {
        /// <summary>
        /// Assigned on the first read of Instance.
        /// </summary>
        private static SolveTraWidgetManager _instance;
        public List<SolveTraPlayerSettings> SolveTraPlayersSettings { get; } = new List<SolveTraPlayerSettings>();
        public List<SolveTraPlayerSettings> AllCurrentRunningSolveTraPlayerSettings { get; } = new List<SolveTraPlayerSettings>();
        /// <summary>
        /// Set to null by DismissAllSolveTraWidgetPlaying, which makes HasSolveTraPlayersChanged
        /// report a change when it is compared against this list.
        /// </summary>
        public List<SolveTraWidgetSettings> AllCurrentRunningSolveTraWidgetSettings { get; set; }

        /// <summary>
        /// Holds one slot per widget ID, filled by GetSolveTraMediaPlan. A slot becomes null when a
        /// later fetch finds no playable media. ReCalculateSolveTraPlayerPosAndDimen removes
        /// entries that no longer fit.
        /// </summary>
        public List<SolveTraWidgetSettings> SolveTraWidgetsSettings { get; } = new List<SolveTraWidgetSettings>();
        public List<SolveTraPlayerWindow> SolveTraPlayers { get; } = new List<SolveTraPlayerWindow>();

        public static SolveTraWidgetManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new SolveTraWidgetManager();
                return _instance;
            }
        }

        /// <summary>
        /// The constructor is public, but the list-handling methods go through Instance, so a
        /// separately constructed object still reads and writes the singleton's lists in those
        /// methods.
        /// </summary>
        public SolveTraWidgetManager() { }

        /// <summary>
        /// Reset to false when ReCalculateSolveTraPlayerPosAndDimen ends, whether the recalculation
        /// succeeded or threw.
        /// </summary>
        public static bool _isSolveTraPosAndDimenReCalculating = false;

        /// <summary>
        /// Loads the channel's media plan, drops unsupported types, marks each item as SolveTra media,
        /// and queues missing or wrong-sized files for download. The finally block always stores or
        /// clears the widget's settings, and on first use it refreshes the widgets.
        /// </summary>
        public async void GetSolveTraMediaPlan(SolveTraWidgetSettings newSolveTraWidgetSetting, bool isDownloadServiceToBeStarted = true, bool isFirstTimeInvoked = false)
        {
            // Because the method is async void, callers cannot await it or see its errors. Every
            // exception is caught and traced here instead.
            try
            {
                List<MediaInfo> mediaplans = null;
                PlayerConfig pc = FileUtils.Instance.GetPlayerConfig();
                // Returning here leaves before the inner try, so its finally never runs. The
                // widget's settings are neither stored nor cleared, and widgets are not refreshed
                // even when isFirstTimeInvoked is true.
                if (pc == null)
                {
                    Trace.WriteLine("SOLVETRA:GetSolveTraMediaPlan::Error in reading PC: ");
                    LogManager.Instance.Log("SOLVETRA:GetSolveTraMediaPlan::Error in reading PC: ", 1);
                    return;
                }
                // Declared outside the inner try so that the finally block can store whatever was
                // collected before an exception stopped the loop.
                List<MediaInfo> filteredMediaInfo = new List<MediaInfo>();
                try
                {
                    PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
                    List<object> mediaPlanList = await WcfClient.Instance.MediaPlanByChannelIdMachineGet(newSolveTraWidgetSetting.ChannelID, pc.MachineApplicationId);
                    if (mediaPlanList != null && mediaPlanList.Count > 0)
                    {
                        mediaplans = Utility.DeserializeObject<List<MediaInfo>>(mediaPlanList);
                        // Narrowing to one play block needs both a positive play-block ID and the
                        // UseMediaFromPlayBlock flag. Otherwise the whole channel plan is used.
                        if (newSolveTraWidgetSetting.ChannelPlayblockID > 0 && newSolveTraWidgetSetting.IsUseMediaFromPlayBlock)
                        {
                            mediaplans = Instance.GetMediaInfosByPlayblockID(new List<MediaInfo>(mediaplans), newSolveTraWidgetSetting.ChannelPlayblockID);
                        }
                        foreach (MediaInfo mediaInfo in mediaplans)
                        {
                            if (mediaInfo != null)
                            {
                                // These types are dropped from the widget's plan altogether.
                                if (mediaInfo.GetMediaType() == MediaInfo.MediaType.PDF || mediaInfo.GetMediaType() == MediaInfo.MediaType.ISM  || mediaInfo.GetMediaType() == MediaInfo.MediaType.DRM
                                   || mediaInfo.GetMediaType() == MediaInfo.MediaType.DB_DRM || mediaInfo.GetMediaType() == MediaInfo.MediaType.YOUTUBE
                                   )
                                {
                                    continue;
                                }
                                mediaInfo.IsSolveTraMedia = true;
                                mediaInfo.SolveTraChannelID = newSolveTraWidgetSetting.ChannelID;
                                mediaInfo.SolveTraWidgetID = newSolveTraWidgetSetting.WidgetID;
                                // Links and streamed types have no local file to wait for, so they
                                // count as present. Among the listed types, only links and
                                // DB_BROADCAST can reach this point, because the others were
                                // skipped above.
                                if (mediaInfo.IsLink() || mediaInfo.GetMediaType() == MediaInfo.MediaType.ISM || mediaInfo.GetMediaType() == MediaInfo.MediaType.DRM || mediaInfo.GetMediaType() == MediaInfo.MediaType.DB_DRM || mediaInfo.GetMediaType() == MediaInfo.MediaType.DB_BROADCAST
                                    || mediaInfo.GetMediaType() == MediaInfo.MediaType.YOUTUBE)
                                {
                                    mediaInfo.IsExistsLocal = true;
                                }
                                bool doDownload = true;
                                // When service hours are configured and it is currently inside
                                // them, downloading is allowed only if the config permits it. When
                                // doDownload is false, the item is not added to filteredMediaInfo,
                                // so it is left out of the plan entirely.
                                LocationServiceHours sh = FileUtils.Instance.GetLocationServiceHour();
                                if (sh != null)
                                {
                                    bool insideSH = DateUtils.IsWithinServiceHours(sh);
                                    if (insideSH && playerConfig != null)
                                    {
                                        if (!playerConfig.IsDownloadInServiceHours)
                                            doDownload = false;
                                    }
                                }
                                if (doDownload)
                                {
                                    // Items that are not on the server, links, ISM, DRM, DB_DRM
                                    // and DB_BROADCAST are kept without any local file check. Only
                                    // ordinary server-hosted files continue to the check below.
                                    if (!(mediaInfo != null && mediaInfo.IsExistsOnServer && !mediaInfo.IsLink() && mediaInfo.GetMediaType() != MediaInfo.MediaType.ISM && mediaInfo.GetMediaType() != MediaInfo.MediaType.DRM && mediaInfo.GetMediaType() != MediaInfo.MediaType.DB_DRM) || mediaInfo.GetMediaType() == MediaInfo.MediaType.DB_BROADCAST)
                                    {
                                        filteredMediaInfo.Add(mediaInfo);
                                        continue;
                                    }
                                    FileInfo mediaFile = null;
                                    try
                                    {
                                        mediaFile = new FileInfo(FileUtils.Instance.MediaDirectory.FullName + "\\" + mediaInfo.FileName);
                                    }
                                    catch (Exception e)
                                    {
                                        Trace.WriteLine("Error in getting media fileinfo:" + e.Message);
                                        LogManager.Instance.Log("Error in getting media fileinfo:" + e.Message, 1);
                                    }
                                    // If the FileInfo could not be built, the item is dropped from
                                    // the plan and not queued.
                                    if (mediaFile != null)
                                    {
                                        if (mediaFile.Exists)
                                        {
                                            // A file whose length matches FileSize counts as
                                            // complete and is kept without downloading. A file of
                                            // any other length is deleted so that it can be
                                            // fetched again. A missing file falls through to the
                                            // queue as well.
                                            if (mediaFile.Length == mediaInfo.FileSize)
                                            {
                                                if (!mediaInfo.IsExistsLocal)
                                                {
                                                    mediaInfo.IsExistsLocal = true;
                                                }
                                                filteredMediaInfo.Add(mediaInfo);
                                                continue;
                                            }
                                            else
                                            {
                                                mediaInfo.IsExistsLocal = false;
                                                File.Delete(mediaFile.FullName);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    filteredMediaInfo.Add(mediaInfo);
                                    // The Contains check stops the same media from being queued
                                    // twice, as judged by MediaInfo's equality.
                                    if (!PlayerApp.Instance.SolveTraMediaToBeDownloaded.Contains(mediaInfo))
                                        PlayerApp.Instance.SolveTraMediaToBeDownloaded.Enqueue(mediaInfo);
                                }
                            }

                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.Write("Error in preparing solvetra media plan" + e.Message);
                }
                finally
                {
                    List<SolveTraWidgetSettings> solvetraWidgetSettings = Instance.SolveTraWidgetsSettings;
                    if (filteredMediaInfo.Count > 0)
                    {

                        // AddRange appends to whatever MediaPlan already holds, so passing the
                        // same settings object twice gives a plan with repeated items.
                        newSolveTraWidgetSetting.MediaPlan.AddRange(filteredMediaInfo);
                        if (solvetraWidgetSettings.Count == 0)
                        {
                            solvetraWidgetSettings.Add(newSolveTraWidgetSetting);
                        }
                        else
                        {
                            // The stored settings are matched by WidgetID. A match is replaced in
                            // place, so its position in the list does not change; with no match,
                            // the new settings are appended.
                            SolveTraWidgetSettings solveTraPlayerSettings = solvetraWidgetSettings.Where(i => i != null && i.WidgetID == newSolveTraWidgetSetting.WidgetID).FirstOrDefault();
                            if (solveTraPlayerSettings != null)
                            {
                                int index = solvetraWidgetSettings.IndexOf(solveTraPlayerSettings);
                                if (index != -1)
                                {
                                    solvetraWidgetSettings[index] = newSolveTraWidgetSetting;
                                }
                                else
                                {
                                    solvetraWidgetSettings.Add(newSolveTraWidgetSetting);
                                }
                            }
                            else
                            {
                                solvetraWidgetSettings.Add(newSolveTraWidgetSetting);
                            }
                        }
                        // The service starts only if something is waiting in the queue and the
                        // caller asked for it. The non-short-circuit & still evaluates both sides.
                        if (PlayerApp.Instance.SolveTraMediaToBeDownloaded.Count > 0 & isDownloadServiceToBeStarted)
                            MediaDownloadService.Instance.StartService();
                    }
                    else
                    {
                        // With no playable media, the widget's existing slot is set to null
                        // instead of being removed, so other widgets keep their positions. The new
                        // settings are not stored.
                        if (solvetraWidgetSettings.Count > 0)
                        {
                            SolveTraWidgetSettings solveTraPlayerSettings = solvetraWidgetSettings.Where(i => i != null && i.WidgetID == newSolveTraWidgetSetting.WidgetID).FirstOrDefault();
                            if (solveTraPlayerSettings != null)
                            {
                                int index = solvetraWidgetSettings.IndexOf(solveTraPlayerSettings);
                                if (index != -1)
                                {
                                    solvetraWidgetSettings[index] = null;
                                }
                            }
                        }
                    }
                    // Dispatcher.Invoke runs the refresh on the UI thread and blocks until it
                    // finishes, whichever thread this code resumed on after the await.
                    if (isFirstTimeInvoked)
                    {
                        if (PlayerActivity.Instance != null)
                        {
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                PlayerActivity.Instance.RefreshWidgets(true, true);
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.Write("Error in getting solvetra media plan" + e.Message);
            }
        }

        public void HideSolveTraPlayers()
        {
            List<SolveTraPlayerWindow> solveTraPlayers = Instance.SolveTraPlayers;
            if (solveTraPlayers != null && solveTraPlayers.Count > 0)
            {
                foreach (SolveTraPlayerWindow solveTraPlayerWindow in solveTraPlayers)
                {
                    if (solveTraPlayerWindow != null)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when either list is null, when the counts differ, or when the widget IDs
        /// differ at the same index, so order matters. A play-block difference counts only when
        /// both sides have a positive ID. For example, a current entry with play block 5 against a
        /// new entry with play block 0 gives false. Elements must not be null.
        /// </summary>
        public bool HasSolveTraPlayersChanged(List<SolveTraWidgetSettings> currentRunningSolveTraPlayers, List<SolveTraWidgetSettings> solvetraPlayersToBePlayed)
        {
            if (currentRunningSolveTraPlayers == null || solvetraPlayersToBePlayed == null)
                return true;
            else
            {
                if (currentRunningSolveTraPlayers.Count != solvetraPlayersToBePlayed.Count)
                    return true;
                else
                {
                    for (int i = currentRunningSolveTraPlayers.Count - 1; i >= 0; i--)
                    {
                        if (i > solvetraPlayersToBePlayed.Count - 1)
                            return true;
                        if (currentRunningSolveTraPlayers[i].WidgetID != solvetraPlayersToBePlayed[i].WidgetID)
                            return true;
                        if (currentRunningSolveTraPlayers[i].ChannelPlayblockID > 0)
                        {
                            if (solvetraPlayersToBePlayed[i].ChannelPlayblockID > 0 && currentRunningSolveTraPlayers[i].ChannelPlayblockID != solvetraPlayersToBePlayed[i].ChannelPlayblockID)
                                return true;
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Recomputes position and size for each stored widget against the given size. Any widget
        /// whose height or width comes out as zero or less is removed from SolveTraWidgetsSettings.
        /// A size with a zero width or height makes CalculatePosAndDimen use PlayerApp's target
        /// resolution instead.
        /// </summary>
        public void ReCalculateSolveTraPlayerPosAndDimen(System.Drawing.Size size)
        {
            try
            {
                PlayerConfig pc = FileUtils.Instance.GetPlayerConfig();

                if (pc == null || Instance.SolveTraPlayersSettings == null)
                    return;
                List<SolveTraWidgetSettings> solvetraWidgetSettings = Instance.SolveTraWidgetsSettings;

                // ToList takes a copy to loop over, so removing entries from the live list inside
                // the loop does not break the enumeration.
                foreach (SolveTraWidgetSettings solveTraPlayersSetting in solvetraWidgetSettings.ToList())
                {
                    if (solveTraPlayersSetting != null)
                    {
                        if (CalculatePosAndDimen(solveTraPlayersSetting, pc, size) == null)
                        {
                            Instance.SolveTraWidgetsSettings.Remove(solveTraPlayersSetting);
                        }
                    }
                }
                return;
            }
            catch (Exception e)
            {
                Trace.WriteLine("ReCalculateSolveTraPlayerPosAndDimenCB :: Error in re-calculating" + e.Message);
                LogManager.Instance.Log("ReCalculateSolveTraPlayerPosAndDimenCB :: Error in re-calculating" + e.Message, 1);
                _isSolveTraPosAndDimenReCalculating = false;
            }
            finally
            {
                _isSolveTraPosAndDimenReCalculating = false;
            }
        }

        /// <summary>
        /// Returns null for an empty design ID, for a channelID that is zero or less, for a widget
        /// that sizes to nothing, and for any exception such as malformed JSON. The expected shape
        /// is an "item" object whose "settings" hold the channel and widget limits, next to an
        /// "options" object that holds the unscaled size and the scale factors. Each nested value
        /// is turned back into text and parsed again as its own object.
        /// </summary>
        public SolveTraWidgetSettings ConfigureSolveTraWidgetSetting(ScreenDesign screenDesign, PlayerConfig pc)
        {
            if (string.IsNullOrEmpty(screenDesign.ID))
                return null;
            try
            {
                SolveTraWidgetSettings solveTraWidgetSettings = new SolveTraWidgetSettings();
                solveTraWidgetSettings.WidgetY = screenDesign.Y;
                solveTraWidgetSettings.WidgetX = screenDesign.X;
                JsonObject o = JsonConvert.DeserializeObject<RestSharp.JsonObject>(screenDesign.JsonString);
                object value;
                if (o.ContainsKey("item") && (o.TryGetValue("item", out value)))
                {
                    JsonObject item = JsonConvert.DeserializeObject<JsonObject>(value.ToString());
                    value = null;
                    if (item != null)
                    {
                        if (item.ContainsKey("settings") && (item.TryGetValue("settings", out value)))

                        {
                            JsonObject settings = JsonConvert.DeserializeObject<JsonObject>(value.ToString());
                            value = null;
                            if (settings != null)
                            {
                                if (settings.ContainsKey("channelID") && (settings.TryGetValue("channelID", out value)))
                                {
                                    // If channelID is absent, ChannelID keeps its default and
                                    // parsing goes on.
                                    solveTraWidgetSettings.ChannelID = Convert.ToInt32(value);
                                    if (solveTraWidgetSettings.ChannelID > 0)
                                    {
                                        value = null;
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                }
                                if (settings.ContainsKey("WidgetMaxWidth") && (settings.TryGetValue("WidgetMaxWidth", out value)))
                                {
                                    solveTraWidgetSettings.WidgetMaxWidth = Convert.ToDouble(value);
                                    value = null;
                                }
                                if (settings.ContainsKey("WidgetMaxHeight") && (settings.TryGetValue("WidgetMaxHeight", out value)))
                                {
                                    solveTraWidgetSettings.WidgetMaxHeight = Convert.ToDouble(value);
                                    value = null;
                                }
                                if (settings.ContainsKey("playBlockID") && (settings.TryGetValue("playBlockID", out value)))
                                {
                                    solveTraWidgetSettings.ChannelPlayblockID = Convert.ToInt32(value);
                                    value = null;
                                }
                                if (settings.ContainsKey("IsChannelPortrait") && (settings.TryGetValue("IsChannelPortrait", out value)))
                                {
                                    solveTraWidgetSettings.IsChannelPortrait = Convert.ToBoolean(value);
                                    value = null;
                                }
                                if (settings.ContainsKey("UseMediaFromPlayBlock") && (settings.TryGetValue("UseMediaFromPlayBlock", out value)))
                                {
                                    solveTraWidgetSettings.IsUseMediaFromPlayBlock = Convert.ToBoolean(value);
                                    value = null;
                                }
                            }
                        }
                    }
                }

                if (o.ContainsKey("options") && (o.TryGetValue("options", out value)))
                {
                    JsonObject options = JsonConvert.DeserializeObject<JsonObject>(value.ToString());
                    value = null;
                    if (options != null)
                    {
                        if (options.ContainsKey("width") && (options.TryGetValue("width", out value)))
                        {
                            // A null width or height is read as 0. CalculatePosAndDimen then
                            // leaves that dimension unchanged instead of scaling it.
                            solveTraWidgetSettings.WidthBeforeScaled = Convert.ToDouble(value == null ? 0 : value);
                            value = null;
                        }
                        if (options.ContainsKey("height") && (options.TryGetValue("height", out value)))
                        {
                            solveTraWidgetSettings.HeightBeforeScaled = Convert.ToDouble(value == null ? 0 : value);
                            value = null;
                        }
                        if (options.ContainsKey("scaleX") && (options.TryGetValue("scaleX", out value)))
                        {
                            solveTraWidgetSettings.WidgetScaleX = Convert.ToDouble(value);
                            value = null;
                        }
                        if (options.ContainsKey("scaleY") && (options.TryGetValue("scaleY", out value)))
                        {
                            solveTraWidgetSettings.WidgetScaleY = Convert.ToDouble(value);
                            value = null;
                        }
                    }
                }

                // Casting to int truncates a fractional player resolution.
                System.Drawing.Size size = new System.Drawing.Size((int)PlayerApp.Instance.PlayerWidthByChannelTargetRes, (int)PlayerApp.Instance.PlayerHeightByChannelTargetRes);

                if (CalculatePosAndDimen(solveTraWidgetSettings, pc, size) != null)
                {
                    // The widget ID is the text after the last underscore in the design ID:
                    // "widget_42" gives 42. With no underscore, LastIndexOf returns -1 and the
                    // whole ID is parsed. Non-numeric text throws FormatException, which the catch
                    // turns into null.
                    int widgetID = Convert.ToInt32(screenDesign.ID.Substring(screenDesign.ID.LastIndexOf("_") + 1));
                    solveTraWidgetSettings.WidgetID = widgetID;
                    solveTraWidgetSettings.WidgetPlayblockID = screenDesign.PlayblockID;
                }
                else
                {
                    return null;
                }

                return solveTraWidgetSettings;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in preparing solvetra widget settings: " + e.Message);
                LogManager.Instance.Log("Error in preparing solvetra widget settings: " + e.Message, 1);
                return null;
            }
        }





        /// <summary>
        /// Entries must not be null. An existing player setting with the same WidgetID is updated;
        /// otherwise a new one is added. In both cases a fresh window and activity are created and
        /// replace the ones the setting held before.
        /// </summary>
        public void InitializeSolveTraWidgets(List<SolveTraWidgetSettings> solveTraWidgetsSettings)
        {
            foreach (SolveTraWidgetSettings solveTraWidgetSetting in solveTraWidgetsSettings)
            {
                Trace.WriteLine("solveTraWidgetSettings: " + solveTraWidgetSetting.WidgetID);
                LogManager.Instance.Log("solveTraWidgetSettings: " + solveTraWidgetSetting.WidgetID, 1);
                SolveTraPlayerSettings solveTraPlayerSettings = GetSolveTraPlayerSettingsByWidgetID(Instance.SolveTraPlayersSettings, solveTraWidgetSetting.WidgetID);
                if (solveTraPlayerSettings == null)
                {
                    solveTraPlayerSettings = new SolveTraPlayerSettings(solveTraWidgetSetting);
                    Instance.SolveTraPlayersSettings.Add(solveTraPlayerSettings);
                }
                else
                {
                    solveTraPlayerSettings.UpdateSolveTraWidgetSettings(solveTraWidgetSetting);
                    Instance.SolveTraPlayersSettings[Instance.SolveTraPlayersSettings.IndexOf(solveTraPlayerSettings)] = solveTraPlayerSettings;
                }

                CreateSolveTraPlayerWindow(solveTraPlayerSettings);
            }
        }

        /// <summary>
        /// Playback is stopped for every player. Windows are closed only when isDisposeSolveTraWidget is
        /// true. The player children are cleared in both cases.
        /// </summary>
        public void DismissAllSolveTraWidgetPlaying(bool isDisposeSolveTraWidget = true)
        {
            if (Instance.SolveTraPlayersSettings.Count > 0)
            {

                foreach (SolveTraPlayerSettings solveTraPlayerSettings in Instance.SolveTraPlayersSettings)
                {
                    if (solveTraPlayerSettings == null)
                        continue;
                    if (solveTraPlayerSettings.SolveTraPlayerActivity != null)
                    {
                        Trace.WriteLine("SolveTra Debug: SolveTraPlayerActivity.StopPlay >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>");
                        solveTraPlayerSettings.SolveTraPlayerActivity.StopPlay();
                        LogManager.Instance.Log("SolveTra Debug: SolveTraPlayerActivity.StopPlay", 1);
                    }
                    // Windows are dismissed only when isDisposeSolveTraWidget is true. The
                    // non-short-circuit & still evaluates both sides.
                    if (solveTraPlayerSettings.SolveTraPlayerWindow != null & isDisposeSolveTraWidget)
                    {
                        Trace.WriteLine("SolveTra Debug: SolveTraPlayerWindow.Dismiss >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>");
                        solveTraPlayerSettings.SolveTraPlayerWindow.Dismiss(solveTraPlayerSettings);
                        LogManager.Instance.Log("SolveTra Debug: SolveTraPlayerWindow.Dismiss", 1);
                    }
                }
            }
            Instance.AllCurrentRunningSolveTraWidgetSettings = null;
            
            // Clears the host panel's children so that no widget visuals stay on screen after the
            // players stop.
            if (PlayerActivity.Instance != null && PlayerActivity.Instance.SolveTraPlayer != null && PlayerActivity.Instance.SolveTraPlayer.Children != null)
                if (PlayerActivity.Instance.SolveTraPlayer.Children.Count > 0)
                    PlayerActivity.Instance.SolveTraPlayer.Children.Clear();
        }

        public static SolveTraWidgetSettings GetSolveTraWidgetSettingsByWidgetID(List<SolveTraWidgetSettings> solveTraWidgetSettings, int solvetraWidgetID)

        {
            // Skips the null slots that GetSolveTraMediaPlan can leave. Returns the first widget
            // with a matching ID, or null if there is none.
            return solveTraWidgetSettings.Find(x => x != null && x.WidgetID == solvetraWidgetID);
        }

        /// <summary>
        /// The window and the activity are stored on the settings before the window is built, so
        /// CreateSolveTraPlayerWindow sees both of them.
        /// </summary>
        private void CreateSolveTraPlayerWindow(SolveTraPlayerSettings solveTraPlayerSettings)
        {
            SolveTraPlayerWindow solveTraPlayerWindow = new SolveTraPlayerWindow(solveTraPlayerSettings);
            solveTraPlayerSettings.SolveTraPlayerWindow = solveTraPlayerWindow;
            solveTraPlayerSettings.SolveTraPlayerActivity = new SolveTraPlayerActivity(solveTraPlayerSettings);
            solveTraPlayerWindow.CreateSolveTraPlayerWindow(solveTraPlayerSettings.SolveTraPlayerActivity);
        }


        private SolveTraPlayerSettings GetSolveTraPlayerSettingsByWidgetID(List<SolveTraPlayerSettings> solveTraPlayerSettings, int solvetraWidgetID)
        {
            // There is no null check on elements here; InitializeSolveTraWidgets only adds
            // non-null entries to SolveTraPlayersSettings.
            return solveTraPlayerSettings.Find(x => x.WidgetID == solvetraWidgetID);
        }

        private List<MediaInfo> GetMediaInfosByPlayblockID(List<MediaInfo> mediaInfos, int playblockID)
        {
            // FindAll returns a new list, so the list passed in is left unchanged.
            return mediaInfos.FindAll(x => x.PlayBlockId == playblockID);
        }

        /// <summary>
        /// Writes Height, Width, PositionX and PositionY onto the settings object and returns that
        /// same object. It returns null when the final height or width is zero or less, which is
        /// how callers decide to drop a widget. The target size comes from the size argument when
        /// both of its sides are positive, and from PlayerApp's resolution otherwise.
        /// </summary>
        private SolveTraWidgetSettings CalculatePosAndDimen(SolveTraWidgetSettings solveTraWidgetSettings, PlayerConfig playerPC, System.Drawing.Size size = default(System.Drawing.Size))

        {
            double scaleX = solveTraWidgetSettings.WidgetScaleX;
            double scaleY = solveTraWidgetSettings.WidgetScaleY;
            double templateW, templateH;
            double targetH = PlayerApp.Instance.PlayerHeightByChannelTargetRes;
            double targetW = PlayerApp.Instance.PlayerWidthByChannelTargetRes;
            if (size.Width > 0 && size.Height > 0)
            {
                targetH = size.Height;
                targetW = size.Width;
            }
            // The template is the area the design is laid out in: the configured player size when
            // Utility.IsPlayerPosAndDimenChanged reports a change, and the channel target
            // resolution otherwise.
            if (Utility.IsPlayerPosAndDimenChanged())
            {
                templateW = Convert.ToInt32(playerPC.PositionW);
                templateH = Convert.ToInt32(playerPC.PositionH);
            }
            else
            {
                templateW = PlayerApp.Instance.PlayerWidthByChannelTargetRes;
                templateH = PlayerApp.Instance.PlayerHeightByChannelTargetRes;
            }
            double height, width;
            // The reference size follows the template's orientation. A template taller than it is
            // wide uses the max height and width as given; otherwise the two are swapped. The same
            // applies to the 1080 and 1920 defaults.
            if (solveTraWidgetSettings.WidgetMaxHeight > 0 && solveTraWidgetSettings.WidgetMaxWidth > 0)
            {
                if (templateH > templateW)
                {
                    height = solveTraWidgetSettings.WidgetMaxHeight;
                    width = solveTraWidgetSettings.WidgetMaxWidth;
                }
                else
                {
                    height = solveTraWidgetSettings.WidgetMaxWidth;
                    width = solveTraWidgetSettings.WidgetMaxHeight;
                }
            }
            else
            {
                if (templateH > templateW)
                {
                    height = 1080;
                    width = 1920;
                }
                else
                {
                    height = 1920;
                    width = 1080;
                }
            }
            // A landscape template of 960×540 with no maximums gives the reference values height
            // 1920 and width 1080. So scaleX = 960/1920 × scaleX = 0.5 × scaleX, and scaleY =
            // 540/1080 × scaleY = 0.5 × scaleY.
            scaleX = (templateW / height) * scaleX;
            scaleY = (templateH / width) * scaleY;

            // When the unscaled height or the scale is not positive, the Height from an earlier
            // calculation is kept and then tested.
            if (solveTraWidgetSettings.HeightBeforeScaled > 0 && scaleY > 0)
                solveTraWidgetSettings.Height = Math.Round(solveTraWidgetSettings.HeightBeforeScaled * scaleY);

            if (solveTraWidgetSettings.Height <= 0)
                return null;

            if (solveTraWidgetSettings.WidthBeforeScaled > 0 && scaleX > 0)
                solveTraWidgetSettings.Width = Math.Round(solveTraWidgetSettings.WidthBeforeScaled * scaleX);

            if (solveTraWidgetSettings.Width <= 0)
                return null;

            if (templateH > 0)
            {
                // WidgetY is in ten-thousandths of the template height, and the template is
                // centred in the target. For WidgetY 5000, template height 1080 and target height
                // 1200, the result is 540 + (1200 − 1080)/2 = 600.
                solveTraWidgetSettings.PositionY = Math.Round((solveTraWidgetSettings.WidgetY * templateH) / 10000 + Convert.ToDouble(0)) + ((targetH - templateH) / 2);
            }

            if (templateW > 0)
            {
                // PositionX follows the same rule along the width. Only the scaled part is
                // rounded, so the centring offset can leave a half pixel.
                solveTraWidgetSettings.PositionX = Math.Round((solveTraWidgetSettings.WidgetX * templateW) / 10000 + Convert.ToDouble(0)) + ((targetW - templateW) / 2);
            }

            return solveTraWidgetSettings;
        }
    }
}
