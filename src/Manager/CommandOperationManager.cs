/*
 * Maps machine command strings to player actions: restarting the app, sending a screenshot,
 * refreshing widgets, fetching the media plan and switching channel; several recognised commands
 * do nothing. Commands are de-duplicated: the lower-cased command is remembered, and an identical
 * one is dropped until a one-shot timer clears it one second after the last accepted command. A
 * channel change runs on the WPF dispatcher. It shows a loader, asks the server for this machine's
 * player configs, stores the first one locally and hands it to the root container to load its
 * media plan.
 */
using DorreZo.Models.ResponseData;
using DorreZo.PopUpWindow;
using DorreZo.Service;
using DorreZo.UI.CommonUI;
using DorreZo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows;

namespace DorreZo.Manager
{
    public class CommandOperationManager
    {
        /// <summary>
        /// Lazily created on first access of Instance; every caller shares the remembered command
        /// and the timer of this one object.
        /// </summary>
        private static CommandOperationManager _instance;
        public static CommandOperationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CommandOperationManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Lower-cased copy of the last accepted command, or null once the reset timer has fired;
        /// the next command is compared against it to drop repeats.
        /// </summary>
        private string _previousCommand;
        /// <summary>
        /// Public and static, so it is shared by the whole process and can be cleared outside this
        /// class; while true, channel change commands are ignored.
        /// </summary>
        public static bool _isChannelChangeInProgress = false; 
        /// <summary>
        /// One-shot timer that clears _previousCommand; it is replaced on every accepted command.
        /// </summary>
        private Timer _resetPreviousCommandTimer;

        /// <summary>
        /// The repeat check is case-insensitive, but the switch compares the command exactly as
        /// received, so only the lower-case spellings reach a case. isMachineCMDReceivedByWS is
        /// only passed on to the screenshot sender.
        /// </summary>
        public void ExecuteCommands(string machineCommand, bool isMachineCMDReceivedByWS = false)
        {
            // Example: "screenshot" at 0 s is run. A second "Screenshot" at 0.5 s is dropped
            // without restarting the timer. Another at 1.2 s is run again, because the timer
            // cleared the remembered value at 1 s.
            if (machineCommand == null || machineCommand.ToLower() == _previousCommand)
                return;

            _previousCommand = machineCommand.ToLower();
            StartResetPreviousCommand();



            switch (machineCommand)
            {
                case "restart":
                case "reboot":
                        PlayerApp.Instance.RestartApp();
                    break;
                case "screenshot":
                    Utility.SendScreenshot(isMachineCMDReceivedByWS);
                    break;
                case "alert":
                    break;
                case "live":
                    break;
                case "sendlog_yes":
                    break;
                case "sendlog_no":
                    break;
                case "channelchange": 

                    // This static flag is set here and cleared when a new PlayerActivity starts,
                    // so another channel change command is ignored until then.
                    if(_isChannelChangeInProgress == false)
                    {
                        _isChannelChangeInProgress = true;
                        ExecuteChannelChange();
                    }
                    break;

                case "volumechange":
                    break;
                case "widgetchange":
                    // Stopping first, then setting IS_FORCE_WIDGET_REFRESH, then starting means
                    // the flag is already set when StartService runs.
                    ScreenDesignsService.Instance.StopService();
                    ScreenDesignsService.Instance.IS_FORCE_WIDGET_REFRESH = true;
                    ScreenDesignsService.Instance.StartService();
                    break;
                case "mediaplanchange":
                    MediaPlanUpdateService.Instance.GetMediaPlan(null);
                    break;
                case "mediaplanchangeurgent":
                    // The urgent variant sets PlayerApp's IsMediaPlanUrgentChange before
                    // requesting the plan; otherwise both cases make the same GetMediaPlan(null)
                    // call.
                    PlayerApp.Instance.IsMediaPlanUrgentChange = true;
                    MediaPlanUpdateService.Instance.GetMediaPlan(null);
                    break;
            }
        }


        

        /// <summary>
        /// Only the synchronous part, up to queueing the dispatcher work, is inside the try. An
        /// exception there is logged and rethrown to the caller of ExecuteCommands, while failures
        /// inside the queued async lambda do not reach this catch.
        /// </summary>
        private void ExecuteChannelChange()
        {
            try
            {
                // Without a machine name there is nothing to query, so no popup is shown.
                if (string.IsNullOrEmpty(MachineUtils.MachineName))
                    return;

                Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    BasePopUp.Instance.DisplayPopup(new LoaderOverlay("Setting up new channel"));

                    // The continuation handles the server answer; the outer await only finishes
                    // once the continuation has run.
                    await WcfClient.Instance.GetPlayerConfigsByMachine(MachineUtils.MachineName, NetworkUtils.MachineIP).ContinueWith(task =>
                    {
                        List<PlayerConfig> playerConfigs;

                        // No configs: the stored and in-memory machine names are both cleared and
                        // the loader is dismissed.
                        if (task.Result == null || task.Result.Count == 0)
                        {
                            MachineLocalPreferenceManager.Instance.MachineName = "";
                            MachineUtils.MachineName = "";
                            BasePopUp.Instance.Dismiss(true);
                            return;
                        }
                        else if (((Newtonsoft.Json.Linq.JProperty)((Newtonsoft.Json.Linq.JContainer)task.Result[0]).First).Name == "Error")
                        {
                            BasePopUp.Instance.Dismiss(true);
                            return;
                        }
                        else
                        {
                            playerConfigs = Utility.DeserializeObject<List<PlayerConfig>>(task.Result);

                            // An answer that deserialises to null or to an empty list is treated
                            // like an empty answer.
                            if (playerConfigs == null || playerConfigs.Count() <= 0)
                            {
                                MachineLocalPreferenceManager.Instance.MachineName = "";
                                MachineUtils.MachineName = "";
                                BasePopUp.Instance.Dismiss(true);
                                return;
                            }
                        }

                        // Only the first config is written and used; any others are ignored.
                        FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, playerConfigs.ElementAt(0), false); //Writing player config to local
                        // Queued back onto the UI dispatcher, because the continuation, started
                        // without a scheduler from the dispatcher callback, runs on a thread-pool
                        // thread.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            AppRootContainer.Instance.GetMediaPlanWithLoadingWindow(playerConfigs.ElementAt(0), false, true);
                        }));


                    });
                }));

            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error in changing channel " + ex.Message);
                LogManager.Instance.Log("Error in changing channel " + ex.Message);
                throw;
            }
            

            
        }

        /// <summary>
        /// Disposing the old timer before creating a new one keeps at most one pending reset, so
        /// the window is measured from the latest accepted command.
        /// </summary>
        private void StartResetPreviousCommand()
        {
            if (_resetPreviousCommandTimer != null)
            {
                _resetPreviousCommandTimer.Dispose();
                _resetPreviousCommandTimer = null;
            }

            // Due once after 1000 ms; Timeout.Infinite as the period means it never repeats.
            _resetPreviousCommandTimer = new Timer(new TimerCallback(ResetPreviousCommandHandler),
                null, (int)TimeSpan.FromSeconds(1).TotalMilliseconds, Timeout.Infinite);
        }
        /// <summary>
        /// Runs on a thread-pool thread. It clears the remembered command so the same command is
        /// accepted again, then disposes its own timer.
        /// </summary>
        private void ResetPreviousCommandHandler(object state)
        {
            this._previousCommand = null;
            if (_resetPreviousCommandTimer != null)
            {
                _resetPreviousCommandTimer.Dispose();
                _resetPreviousCommandTimer = null;
            }
        }


    }
}
