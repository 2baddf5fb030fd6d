/*
 * Every minute on a background thread, pulls pending commands for this machine through WcfClient
 * while the SignalR hub is not connected, reports player logs, and then runs network recovery.
 * Each fetched command is first acknowledged through UpdateMachineCommand. If that succeeds, it is
 * passed in lower case to CommandOperationManager, except while PlayerApp.IsFirstRun is set, which
 * suppresses execution until the fetch clears it. GetCommand is async void, so the loop does not
 * wait for the fetch to finish, and the fetch's exceptions never reach the loop's catch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using DorreZo.Manager;
using DorreZo.Utils;

namespace DorreZo.Service
{
    public class CommandsService
    {
        private static CommandsService _instance;
        private bool _isStoppedService;
        private Thread serviceThread;
        /// <summary>
        /// One minute in milliseconds, 60000.
        /// </summary>
        private static readonly int REPEAT_DELAY = Convert.ToInt32(TimeSpan.FromMinutes(1).TotalMilliseconds);


        public static CommandsService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CommandsService();
                }
                return _instance;
            }
        }

        public void StartService()
        {
            Trace.WriteLine("CommandsService Started");
            LogManager.Instance.Log("CommandsService Started", 1);
            _isStoppedService = false;
            serviceThread = new Thread(OnServiceStart);
            serviceThread.Name = "csThread";
            serviceThread.IsBackground = true;
            serviceThread.Start();
        }

        public void StopService()
        {
            try
            {
                Trace.WriteLine("CommandsService Stopped");
                LogManager.Instance.Log("CommandsService Stopped", 1);
                _isStoppedService = true;
                if (serviceThread != null)  serviceThread.Interrupt();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Thread is aborted and terminated " + e.Message);
                LogManager.Instance.Log("Thread is aborted and terminated " + e.Message, 1);
            }
        }

        private void OnServiceStart()
        {
            try
            {
                // Each pass fetches commands, reports logs, sleeps a minute and then runs network
                // recovery, so recovery comes a minute after each fetch and before the next.
                while (!_isStoppedService)
                {
                    GetCommand();
                    LogManager.Instance.ReportPlayerLogs();
                    Thread.Sleep(REPEAT_DELAY);
                    NetworkRecoveryManager.Instance.ExecuteNetworkRecoveryProcess();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Thread is intruppted and terminated " + e.Message);
                LogManager.Instance.Log("Thread is intruppted and terminated " + e.Message, 1);
            }
        }

        private async void GetCommand()
        {
            // Without a machine name there is nothing to query, and IsFirstRun stays unchanged.
            if (string.IsNullOrEmpty(MachineUtils.MachineName)) return;

            // Polling is only a fallback: when the hub connection exists and is Connected, nothing
            // is fetched here.
            if ((SignalRService.Instance.HubConnection == null ||
                 SignalRService.Instance.HubConnection.State != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected))
            {
                await WcfClient.Instance.GetMachineCommands(MachineUtils.MachineName)
                    .ContinueWith(async task =>
                    {
                        // Checked after the response arrives, so a stop issued during the request
                        // discards its result.
                        if (_isStoppedService) return;
                        // An empty result also ends the first-run state, so commands fetched later
                        // are executed.
                        if (task.Result == null || task.Result.Count == 0)
                        {
                            Trace.WriteLine("No command found");
                            LogManager.Instance.Log("No command found", 1);
                            PlayerApp.Instance.IsFirstRun = false;
                            return;
                        }
                        // Reading task.Result inside the continuation rethrows any failure of the
                        // request at this point.
                        List<string> commands = Utility.DeserializeObject<List<string>>(task.Result);
                        foreach (var command in commands)
                        {
                            // Each acknowledgement is awaited, so commands are handled one at a
                            // time in list order.
                            await WcfClient.Instance.UpdateMachineCommand(MachineUtils.MachineName, command, true)
                                .ContinueWith(updateStatus =>
                                {
                                    // A false acknowledgement skips that command without running
                                    // it.
                                    if (!updateStatus.Result) return;
                                    if (!PlayerApp.Instance.IsFirstRun)
                                    {
                                        // command?.ToLower() passes a null entry through as null
                                        // instead of throwing.
                                        CommandOperationManager.Instance.ExecuteCommands(command?.ToLower(), false);
                                    }
                                    else
                                    {
                                        Trace.WriteLine("When app is getting run in first, then no need to get command, beacause all player settings already are getting at app startup");
                                        LogManager.Instance.Log("When app is getting run in first, then no need to get command, beacause all player settings already are getting at app startup", 1);
                                    }
                                });
                        }
                        // Cleared only after every command has been handled, so each command in
                        // the first batch falls into the suppressed branch.
                        PlayerApp.Instance.IsFirstRun=false;
                    });
            }
        }
    }
}
