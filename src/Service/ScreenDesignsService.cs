/*
 * Fetches the channel's screen designs on a background thread about every 15 minutes and splits
 * them into SolveTra widgets and other designs. SolveTra designs are configured through
 * SolveTraWidgetManager, and stored settings for widgets missing from the fetch are pruned. The
 * other designs get container IDs and replace the contents of PlayerApp.ScreenDesigns. UI updates
 * go through the WPF dispatcher because the fetch continuation runs on a pool thread.
 * IS_FORCE_WIDGET_REFRESH is shared state: the loop and the continuation read it on background
 * threads, and the dispatched UI action clears it.
 */
using Newtonsoft.Json.Linq;
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.Player.Manager;
using DorreZo.UI.Player;
using DorreZo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace DorreZo.Service
{
    /// <summary>
    /// Periodically fetches the channel's screen designs, keeps the SolveTra widget settings in line
    /// with them, and refreshes the player widgets on the UI thread.
    /// </summary>
    public class ScreenDesignsService
    {
        /// <summary>
        /// 14 minutes; added to the one minute wait before each fetch, a normal cycle is 15
        /// minutes.
        /// </summary>
        static readonly int REPEAT_DELAY = Convert.ToInt32(TimeSpan.FromMinutes(14).TotalMilliseconds);

        private static ScreenDesignsService _instance;
        public static ScreenDesignsService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ScreenDesignsService();
                }
                return _instance;
            }
        }

        private bool _isStoppedService;
        /// <summary>
        /// Can be set from outside the class. It changes both the loop schedule and which media
        /// plan call is made for SolveTra widgets, and it is reset only in the final UI refresh.
        /// </summary>
        public bool IS_FORCE_WIDGET_REFRESH;
        private Thread serviceThread;

        public void StartService()
        {
            Trace.WriteLine("ScreenDesignsService Started");
            LogManager.Instance.Log("ScreenDesignsService Started", (int)LogManager.PlayerLogPriority.INFO);

            _isStoppedService = false;
            serviceThread = new Thread(OnServiceStart)
            {
                Name = "sdThread",
                IsBackground = true
            };
            serviceThread.Start();
        }

        public void StopService()
        {
            try
            {
                Trace.WriteLine("ScreenDesignsService Stopped");
                LogManager.Instance.Log("ScreenDesignsService Stopped", (int)LogManager.PlayerLogPriority.INFO);
                _isStoppedService = true;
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
                    // A forced refresh fetches at once without the one minute wait, sleeps 15
                    // minutes and then leaves the loop. After that, this thread makes no further
                    // fetches.
                    if (Instance.IS_FORCE_WIDGET_REFRESH)
                    {
                        GetScreenDesigns();
                        Thread.Sleep((int)TimeSpan.FromMinutes(15).TotalMilliseconds);
                        break;
                    }
                    else
                    {
                        Thread.Sleep((int)TimeSpan.FromMinutes(1).TotalMilliseconds);

                        GetScreenDesigns();

                        Thread.Sleep(REPEAT_DELAY);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Thread is intruppted and terminated " + e.Message);
                LogManager.Instance.Log("Thread is intruppted and terminated " + e.Message, (int)LogManager.PlayerLogPriority.INFO);
            }
        }

        /// <summary>
        /// Returns to the loop at its first await, and the rest runs as a continuation, so the
        /// loop's sleep starts while the request is still pending. A missing config or a channel ID
        /// of 0 skips the fetch.
        /// </summary>
        private async void GetScreenDesigns()
        {
            var playerConfig = FileUtils.Instance.GetPlayerConfig();
            if (playerConfig == null || playerConfig.ChannelId == 0) return;

            await WcfClient.Instance.GetScreenDesignByChannel(MachineLocalPreferenceManager.Instance.AuthToken, playerConfig.ChannelId).ContinueWith(task =>
            {
                // Results that arrive after StopService are dropped, so a stopped service does not
                // touch widget state.
                if (_isStoppedService) return;

                if (task.Result == null)
                {
                    return;
                }

                System.Random random = new System.Random();
                int randomKeyMin = 10000;
                int randomKeyMax = 1;
                // Counts the SolveTra designs whose settings were configured; if none were, the
                // stored player settings are cleared further down.
                int channelWidgetsCount = 0;

                List<ScreenDesign> newScreenDesigns = new List<ScreenDesign>();
                List<ScreenDesign> allScreenDesigns = Utility.DeserializeObject<List<ScreenDesign>>(task.Result);

                // SolveTra designs seen in this fetch; used below to decide which stored widget
                // settings survive.
                List<ScreenDesign> refreshedWidgetList = new List<ScreenDesign>();

                foreach (ScreenDesign screenDesign in allScreenDesigns)
                {
                    // Designs without a widget type are dropped, since every comparison below
                    // needs it.
                    if (screenDesign.WidgetTypeID == null) continue;

                    // Global and NRK channel widgets are skipped entirely: they are neither
                    // rendered as designs nor tracked as SolveTra widgets.
                    if (screenDesign.WidgetTypeID.ToLower().Equals(ScreenDesign.WIDGET_TYPE_ID_GLOBAL_CHANNEL)
                        || screenDesign.WidgetTypeID.ToLower().Equals(ScreenDesign.WIDGET_TYPE_ID_NRK_CHANNEL))
                    {
                        continue;
                    }

                    if (screenDesign.WidgetTypeID.ToLower().Equals(ScreenDesign.WIDGET_TYPE_ID_SOLVETRA))
                    {
                        // SolveTra designs are recorded before configuring them, so even a widget whose
                        // settings come back null keeps its existing settings from being pruned
                        // below.
                        refreshedWidgetList.Add(screenDesign);

                        SolveTraWidgetSettings solvetraWidgetsettings = SolveTraWidgetManager.Instance.ConfigureSolveTraWidgetSetting(screenDesign, playerConfig);
                        if (solvetraWidgetsettings == null) continue;

                        channelWidgetsCount++;
                        // The force flag picks which pair of flags GetSolveTraMediaPlan receives.
                        // It is read here before the UI action at the end resets it.
                        if (Instance.IS_FORCE_WIDGET_REFRESH)
                            SolveTraWidgetManager.Instance.GetSolveTraMediaPlan(solvetraWidgetsettings, false, true);
                        else SolveTraWidgetManager.Instance.GetSolveTraMediaPlan(solvetraWidgetsettings, true, false);
                    }
                    else
                    {
                        screenDesign.ContainerID = screenDesign.ID;
                        // Both bounds move inward by 10 before each draw, so the first
                        // non-SolveTra design draws from [11, 9990) and the second from [21,
                        // 9980). The drawn number is appended to "wt_" and the widget type to form
                        // the SubContainerID.
                        screenDesign.SubContainerID = "wt_" + screenDesign.WidgetTypeID + random.Next(randomKeyMax += 10, randomKeyMin -= 10).ToString();

                        newScreenDesigns.Add(screenDesign);
                    }
                }

                var solvetraWidgetSettings = SolveTraWidgetManager.Instance.SolveTraWidgetsSettings;
                // Removals are collected first and applied after the loop, because removing from a
                // List while enumerating it throws InvalidOperationException.
                var removeSolvetraWidgetSettings = new List<SolveTraWidgetSettings>();
                if (solvetraWidgetSettings != null && solvetraWidgetSettings.Count > 0)
                {
                    foreach (var item in solvetraWidgetSettings)
                    {
                        // A widget whose plan was empty leaves a null slot, which is skipped.
                        if (item == null)
                            continue;
                        var isContained = false;
                        foreach (var refreshedwidget in refreshedWidgetList)
                        {
                            // The widget ID is the number after the last underscore of the design
                            // ID, so "x_42" gives 42. With no underscore, LastIndexOf returns -1
                            // and the whole ID is parsed.
                            var widgetID = Convert.ToInt32(refreshedwidget.ID.Substring(refreshedwidget.ID.LastIndexOf("_") + 1));
                            if (item.WidgetID == widgetID)
                            {
                                isContained = true;
                                break;
                            }
                        }
                        if (!isContained)
                        {
                            removeSolvetraWidgetSettings.Add(item);
                        }
                    }

                    foreach (var item in removeSolvetraWidgetSettings)
                    {
                        SolveTraWidgetManager.Instance.SolveTraWidgetsSettings.Remove(item);
                    }

                    // Once every tracked SolveTra widget has been pruned, the widgets are refreshed so
                    // the removed ones disappear.
                    if (SolveTraWidgetManager.Instance.SolveTraWidgetsSettings.Count == 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            PlayerActivity.Instance.RefreshWidgets(true, true);
                        }));
                    }
                }
                else
                {
                    // With no stored settings there is nothing to prune; the list is cleared and
                    // the widgets are refreshed when the player window exists.
                    SolveTraWidgetManager.Instance.SolveTraWidgetsSettings.Clear();
                    if (PlayerActivity.Instance != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            PlayerActivity.Instance.RefreshWidgets(true, true);
                        }));
                    }
                }

                if (channelWidgetsCount == 0)
                {
                    // No SolveTra widget was configured in this fetch, so the stored SolveTra
                    // player settings are dropped.
                    SolveTraWidgetManager.Instance.SolveTraPlayersSettings.Clear();
                }

                // Starts the download service only when configuring SolveTra widgets queued media to
                // download.
                if (PlayerApp.Instance.SolveTraMediaToBeDownloaded.Count > 0) MediaDownloadService.Instance.StartService();

                // Replaces the contents of the shared list in place rather than assigning a new
                // list; designs from the previous fetch are discarded.
                PlayerApp.Instance.ScreenDesigns.Clear();
                PlayerApp.Instance.ScreenDesigns.AddRange(newScreenDesigns);

                if (PlayerActivity.Instance != null)
                {
                    // BeginInvoke queues the refresh on the UI thread without waiting. The force
                    // flag is checked and cleared inside that same UI action, so the forced
                    // RefreshWidgets call and the reset happen together.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (Instance.IS_FORCE_WIDGET_REFRESH)
                        {
                            Instance.IS_FORCE_WIDGET_REFRESH = false;
                            PlayerActivity.Instance.RefreshWidgets(true, false);
                        }
                        else
                            PlayerActivity.Instance.RefreshWidgets(false, false);
                    }));
                }
            });
        }

    }
}
