/*
 * Keeps a SignalR connection to the server's OmniControlHub and runs the commands the hub pushes
 * to this machine. A background thread calls InitSignalR once a minute. It builds and starts a new
 * HubConnection only when none is kept or the kept one is disconnected, and it blocks until the
 * start attempt finishes. When the player config enables network recovery, the StateChanged
 * handler logs network status through NetworkRecoveryManager. The onCommand handler acknowledges
 * each command to the hub and hands it to CommandOperationManager.
 */
using Microsoft.AspNet.SignalR.Client;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.UI.Player;
using DorreZo.Utils;
using System;
using System.Diagnostics;
using System.Threading;

namespace DorreZo.Service
{
    public class SignalRService
    {
        /// <summary>
        /// 1 minute is 60,000 ms between connection checks.
        /// </summary>
        private readonly int REPEAT_DELAY = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;

        private static SignalRService _instance;
        public static SignalRService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SignalRService();
                }
                return _instance;
            }
        }

        public HubConnection HubConnection { get; set; }

        private bool _isStoppedService;
        private Thread serviceThread;

        public void StartService()
        {
            Trace.WriteLine("SignalRService Started");
            LogManager.Instance.Log("SignalRService Started", (int)LogManager.PlayerLogPriority.INFO);
            _isStoppedService = false;
            serviceThread = new Thread(OnServiceStart)
            {
                Name = "sngrThread",
                IsBackground = true
            };
            serviceThread.Start();
        }

        public void StopService()
        {
            try
            {
                Trace.WriteLine("SignalRService Stopped");
                LogManager.Instance.Log("SignalRService Stopped", (int)LogManager.PlayerLogPriority.INFO);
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
                    InitSignalR();
                    // Each tick waits a minute after InitSignalR returns, and InitSignalR returns
                    // only once the start attempt completes, so a slow start delays the next
                    // check.
                    Thread.Sleep(REPEAT_DELAY);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Thread is intruppted and terminated " + e.Message);
                LogManager.Instance.Log("Thread is intruppted and terminated " + e.Message, (int)LogManager.PlayerLogPriority.INFO);
            }
        }

        public void InitSignalR()
        {
            try
            {
                // A connection is kept only after a successful start, so a failed or dropped
                // connection is rebuilt on the next 1 minute tick. One that is reconnecting is left
                // to the client's own reconnect, which ends in Connected or Disconnected.
                if (this.HubConnection == null || this.HubConnection.State == ConnectionState.Disconnected)
                {
                    // With no player config, the hub is joined with channelId=0.
                    int channelId = 0;
                    var playerConfig = FileUtils.Instance.GetPlayerConfig();
                    if (playerConfig != null)
                        channelId = playerConfig.ChannelId;

                    // The hub URL is the service base URL plus a slash. The query string carries
                    // the machine name and the channel ID, for example machine=PC1&channelId=7.
                    var connection = new HubConnection(PlayerApp.WCF_BASE_URL + "/", $"machine={MachineUtils.MachineName}&channelId={channelId}");
                    // The handler keeps the playerConfig that was read when this connection was
                    // built, so config changes reach it only when a new connection is created.
                    connection.StateChanged += (change) =>
                    {
                        try
                        {
                            Trace.WriteLine("HubConnection.StateChanged: " + change?.NewState);
                            switch (change?.NewState)
                            {
                                case ConnectionState.Connected:
                                    // Connected and Disconnected are reported only when the config
                                    // enables network recovery; Connecting and Reconnecting fall
                                    // to the default case.
                                    if (playerConfig != null && playerConfig.IsNetworkRecovery)
                                    {
                                        NetworkRecoveryManager.Instance.LogConnectedNetworkStatus();
                                    }
                                    break;
                                case ConnectionState.Disconnected:
                                    if (playerConfig != null && playerConfig.IsNetworkRecovery)
                                    {
                                        NetworkRecoveryManager.Instance.LogDisconnectedNetworkStatus(PlayerApp.Instance.NWStatusCheckMinutesElapsed);
                                    }
                                    break;
                                default:
                                    Trace.WriteLine("Connection state is not recoginzed");
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("InitSignalR:: Error in connect state change:: " + e.Message);
                            LogManager.Instance.Log("InitSignalR:: Error in connection state change:: " + e.Message, (int)LogManager.PlayerLogPriority.INFO);
                        }
                    };

                    // The SignalR client needs hub proxies created and handlers registered before
                    // Start, so the onCommand subscription is in place when the connection opens.
                    var ocHub = connection.CreateHubProxy("OmniControlHub");

                    //// SignalR on command
                    ocHub.On<string>("onCommand",
                    cmd =>
                    {
                        Trace.WriteLine("Command Received: " + cmd);
                        LogManager.Instance.Log("Command Received: " + cmd, (int)LogManager.PlayerLogPriority.INFO);

                        // The first command after the app starts is acknowledged but not executed,
                        // and the flag is cleared so that later commands run.
                        if (PlayerApp.Instance.IsFirstRun)
                        {
                            PlayerApp.Instance.IsFirstRun = false;

                            Trace.WriteLine("When app is getting run in first, then no need to get command, beacause all player settings already are getting at app startup");
                            LogManager.Instance.Log("When app is getting run in first, then no need to get command, beacause all player settings already are getting at app startup", (int)LogManager.PlayerLogPriority.INFO);

                            ocHub.Invoke("updateMachineCommand", MachineUtils.MachineName, cmd, true);
                        }
                        else
                        {
                            // The acknowledgement call is not awaited; the lowercased command is
                            // executed without waiting for the hub's reply.
                            ocHub.Invoke("updateMachineCommand", MachineUtils.MachineName, cmd, true);
                            CommandOperationManager.Instance.ExecuteCommands(cmd.ToLower(), true);
                        }
                    });

                    Trace.WriteLine(connection.State);
                    LogManager.Instance.Log("connection State: " + connection.State.ToString(), (int)LogManager.PlayerLogPriority.INFO);
                    // Wait blocks the service thread until the start attempt and its continuation
                    // finish. An interrupt from StopService during this wait is caught below, and
                    // the loop then ends after its next sleep once it sees the stop flag.
                    connection.Start().ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            // GetBaseException unwraps the AggregateException to the error that
                            // made the start fail.
                            Trace.WriteLine(String.Format("There was an error opening the connection:{0}", task.Exception.GetBaseException()));
                            LogManager.Instance.Log(String.Format("There was an error opening the connection:{0}", task.Exception.GetBaseException()), (int)LogManager.PlayerLogPriority.INFO);
                        }
                        else
                        {
                            Trace.WriteLine("SignalR Connected");
                            LogManager.Instance.Log("SignalR Connected", (int)LogManager.PlayerLogPriority.INFO);

                            //// Send signalR once we connected
                            ocHub.Invoke<string>("send", "HELLO WORLD!");

                            //// Assign SignalR hub connection
                            this.HubConnection = connection;
                        }
                    }).Wait();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("InitSignalR:: Error in InitSignalR:: " + e.Message);
                LogManager.Instance.Log("InitSignalR:: Error in InitSignalR:: " + e.Message, (int)LogManager.PlayerLogPriority.INFO);
            }
        }
    }
}
