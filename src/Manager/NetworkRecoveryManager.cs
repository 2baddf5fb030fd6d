/*
 * Tracks the machine's network state across repeated calls to ExecuteNetworkRecoveryProcess. The
 * current status is kept in MachineLocalPreferenceManager.NWStatus, and a check counter and flags
 * are kept in PlayerApp. Each change of status is logged through LogManager.Log(NetworkStatusID),
 * whose entries are stored even when general logging is off. Each change is also shown on the WPF
 * dispatcher through the single INetworkRecovery registered with SubscribeNetworkRecoveryManager.
 * While the OMNI hub is connected, LogConnectedNetworkStatus moves a lost or reboot status back to
 * a connected one; while it is not, LogDisconnectedNetworkStatus escalates as the counter reaches
 * 30, 60 or 120.
 */
using DorreZo.Listener;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using System;

namespace DorreZo.Manager
{
    public class NetworkRecoveryManager
    {

        private static NetworkRecoveryManager _instance;
        /// <summary>
        /// The one UI listener. It is null until subscribed and every UI call checks it, so status
        /// changes are still logged without one.
        /// </summary>
        private INetworkRecovery _iNetworkRecovery;

        public static NetworkRecoveryManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new NetworkRecoveryManager();
                return _instance;
            }
        }

        /// <summary>
        /// Does nothing when no player config exists or network recovery is off in it. With the hub
        /// connected, a check is skipped while IsPreviouslyNetworkRecoveryPerformed is set; that
        /// flag is cleared at the first disconnected check, so a later reconnection is handled
        /// again.
        /// </summary>
        public void ExecuteNetworkRecoveryProcess()
        {

            try
            {
                PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();

                if (playerConfig == null || playerConfig.IsNetworkRecovery == false)
                {
                    System.Diagnostics.Trace.WriteLine("executeNetworkRecoveryProcess ::Either player config is not found or network recovery is off");
                    return;
                }
                    

                if (PlayerApp.Instance.IsOMNIHubConnect)
                {
                    if (PlayerApp.Instance.IsPreviouslyNetworkRecoveryPerformed)
                    {
                        System.Diagnostics.Trace.WriteLine("executeNetworkRecoveryProcess ::Network recovery performed previously, will try to system to auto recover again when it losses connection");
                        return;
                    }
                    else
                        LogConnectedNetworkStatus();

                }
                else
                {
                    PlayerApp.Instance.IsPreviouslyNetworkRecoveryPerformed = false;

                    // An UNKNOWN status, or the first check after start, while disconnected only
                    // records NO_NETWORK_DETECTED and returns without advancing the counter.
                    if (MachineLocalPreferenceManager.Instance.NWStatus == NetworkStatus.NetworkStatusID.UNKNOWN
                        || PlayerApp.Instance.IsFirstNetworkRecoveryCheck)
                    {
                        System.Diagnostics.Trace.WriteLine("executeNetworkRecoveryProcess :: Set and log NW status NO_NETWORK_DETECTED(6) in local.");

                        PlayerApp.Instance.IsFirstNetworkRecoveryCheck = false;
                        MachineLocalPreferenceManager.Instance.NWStatus = NetworkStatus.NetworkStatusID.NO_NETWORK_DETECTED;
                        LogManager.Instance.Log(NetworkStatus.NetworkStatusID.NO_NETWORK_DETECTED);
                        // The listener is read when the queued action runs on the UI thread, not
                        // when it is queued.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            if (_iNetworkRecovery != null)
                            {
                                _iNetworkRecovery.ShowNetworkStatus("No Network!", 0);
                            }
                            
                        }));
                        return;
                    }

                    // Each later disconnected check increments the shared counter before it is
                    // compared below.
                    int networkStatusCheckMinutesElapsed = PlayerApp.Instance.IncrementAndGetNWStatusCheckMinutesElapsed;

                    LogDisconnectedNetworkStatus(networkStatusCheckMinutesElapsed);
                    
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("executeNetworkRecoveryProcess :: Error in executing network recovery process::" + e.Message);
            }

        }

        /// <summary>
        /// Afterwards the next connected check logs NETWORK_CONNECTED_SUCCESSFULLY, and the next
        /// disconnected check records NO_NETWORK_DETECTED.
        /// </summary>
        public void ResetNetworkRecoveryProcess()
        {
            PlayerApp.Instance.NWStatusCheckMinutesElapsed = 0;
            MachineLocalPreferenceManager.Instance.NWStatus = NetworkStatus.NetworkStatusID.UNKNOWN;
        }

        /// <summary>
        /// Thresholds compare the counter passed in: 30 and 60 by equality, 120 as a minimum.
        /// Example: a connected status turns into LOST_NETWORK_DETECTED at the first disconnected
        /// check, into NO_NETWORK_DISPLAYED_ON_SCREEN when the counter equals 30, and into
        /// NETWORK_RECOVERY_REBOOT when it equals 60. Starting from NO_NETWORK_DETECTED, which
        /// never becomes LOST here, the reboot status comes at 120 or more. Any other status,
        /// including NETWORK_RECOVERY_REBOOT itself, is left alone.
        /// </summary>
        public void LogDisconnectedNetworkStatus(int networkStatusCheckMinutesElapsed)
        {
            
            try
            {
                System.Diagnostics.Trace.WriteLine("executeNetworkRecoveryProcess::networkStatusCheckMinutesElapsed: " + networkStatusCheckMinutesElapsed + " nw rc status: " + MachineLocalPreferenceManager.Instance.NWStatus);

                if (MachineLocalPreferenceManager.Instance.NWStatus == NetworkStatus.NetworkStatusID.NETWORK_CONNECTED_SUCCESSFULLY ||  //Detected disconnected without reboot
                        MachineLocalPreferenceManager.Instance.NWStatus == NetworkStatus.NetworkStatusID.NETWORK_RE_CONNECTED_SUCCESSFULLY)  ///Detected disconnected after reboot
                {
                    System.Diagnostics.Trace.WriteLine("executeNetworkRecoveryProcess :: Set and log NW status LOST_NETWORK_DETECTED(3) in local.");

                    MachineLocalPreferenceManager.Instance.NWStatus = NetworkStatus.NetworkStatusID.LOST_NETWORK_DETECTED;
                    LogManager.Instance.Log(NetworkStatus.NetworkStatusID.LOST_NETWORK_DETECTED);
                }
                else if (MachineLocalPreferenceManager.Instance.NWStatus == NetworkStatus.NetworkStatusID.LOST_NETWORK_DETECTED &&
                        networkStatusCheckMinutesElapsed == TimeSpan.FromMinutes(30).Minutes)  //Reboot after 30 minutes if NW is not present
                {
                    System.Diagnostics.Trace.WriteLine("executeNetworkRecoveryProcess :: Set and log NW status NO_NETWORK_DISPLAYED_ON_SCREEN(4) in local");

                    LogManager.Instance.Log(NetworkStatus.NetworkStatusID.NO_NETWORK_DISPLAYED_ON_SCREEN);
                    MachineLocalPreferenceManager.Instance.NWStatus = NetworkStatus.NetworkStatusID.NO_NETWORK_DISPLAYED_ON_SCREEN;
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        if (_iNetworkRecovery != null)
                        {
                            _iNetworkRecovery.ShowNetworkStatus("No Network!", 0);
                        }
                    }));
                }
                else if (MachineLocalPreferenceManager.Instance.NWStatus == NetworkStatus.NetworkStatusID.NO_NETWORK_DISPLAYED_ON_SCREEN &&
                        networkStatusCheckMinutesElapsed == (int)TimeSpan.FromMinutes(60).TotalMinutes || //Reboot after 60 minutes if NW status continues to be absent
                        (MachineLocalPreferenceManager.Instance.NWStatus == NetworkStatus.NetworkStatusID.NO_NETWORK_DETECTED && networkStatusCheckMinutesElapsed >= (int)TimeSpan.FromMinutes(120).TotalMinutes)) //Reboot after 120 minutes if NW not detected at all
                {
                    System.Diagnostics.Trace.WriteLine("executeNetworkRecoveryProcess :: Set and log NW status NETWORK_RECOVER_REBOOT(5) in local.");


                    MachineLocalPreferenceManager.Instance.NWStatus = NetworkStatus.NetworkStatusID.NETWORK_RECOVERY_REBOOT;
                    LogManager.Instance.Log(NetworkStatus.NetworkStatusID.NETWORK_RECOVERY_REBOOT);

                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    { 
                        if (_iNetworkRecovery != null)
                        {
                            _iNetworkRecovery.ShowNetworkStatus("Network Recovery Reboot", 0);
                        }
                    }));

                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in executing logDisconnectedNetworkStatus: " + e.Message);
            }
        }

        /// <summary>
        /// Always ends in NETWORK_CONNECTED_SUCCESSFULLY; timeout is passed unchanged to
        /// ShowNetworkStatus, 0 by default and 1 after a reboot recovery.
        /// </summary>
        private void SetAndLogNWConnectedSuccessfully(int timeout = 0)
        {
            try
            {
                MachineLocalPreferenceManager.Instance.NWStatus = NetworkStatus.NetworkStatusID.NETWORK_CONNECTED_SUCCESSFULLY;
                System.Diagnostics.Trace.WriteLine("executeNetworkRecoveryProcess :: Set and log NW status NETWORK_CONNECTED_SUCCESSFULLY(1) in local and send it to server and clean logs from local on success");
                LogManager.Instance.Log(NetworkStatus.NetworkStatusID.NETWORK_CONNECTED_SUCCESSFULLY);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    if (_iNetworkRecovery != null)
                    {
                        _iNetworkRecovery.ShowNetworkStatus("Network Connected!", timeout);
                    }
                }));
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in executing SetAndLogNWConnectedSuccessfully: " + e.Message);
            }
        }

        /// <summary>
        /// Branches are tried in order. After a recovery reboot, SUCCESSFUL_REBOOT_RECOVERY is
        /// logged, but the stored status is overwritten by NETWORK_CONNECTED_SUCCESSFULLY straight
        /// after. A status that is already connected, on a check that is not the first, changes
        /// nothing.
        /// </summary>
        public void LogConnectedNetworkStatus()
        {
            
            try
            {
                if (MachineLocalPreferenceManager.Instance.NWStatus== NetworkStatus.NetworkStatusID.UNKNOWN)
                {                    
                    SetAndLogNWConnectedSuccessfully();                    
                }
                else if (MachineLocalPreferenceManager.Instance.NWStatus == NetworkStatus.NetworkStatusID.NETWORK_RECOVERY_REBOOT)
                {
                    // Clearing the first-check flag here keeps the first-check branch below from
                    // logging a second connect on the next call.
                    PlayerApp.Instance.IsFirstNetworkRecoveryCheck = false;

                    MachineLocalPreferenceManager.Instance.NWStatus = NetworkStatus.NetworkStatusID.SUCCESSFUL_REBOOT_RECOVERY;
                    LogManager.Instance.Log(NetworkStatus.NetworkStatusID.SUCCESSFUL_REBOOT_RECOVERY);

                    SetAndLogNWConnectedSuccessfully(1);                    
                }
                else if (PlayerApp.Instance.IsFirstNetworkRecoveryCheck)
                {                    
                    PlayerApp.Instance.IsFirstNetworkRecoveryCheck = false;

                    SetAndLogNWConnectedSuccessfully();                   
                }
                else if (MachineLocalPreferenceManager.Instance.NWStatus == NetworkStatus.NetworkStatusID.NO_NETWORK_DETECTED //Detected disconnection before reboot and player Launched again
                            || MachineLocalPreferenceManager.Instance.NWStatus == NetworkStatus.NetworkStatusID.LOST_NETWORK_DETECTED ////Detected disconnection before reboot and still disconnected
                            || MachineLocalPreferenceManager.Instance.NWStatus == NetworkStatus.NetworkStatusID.NO_NETWORK_DISPLAYED_ON_SCREEN) //Detected disconnection before reboot and player Launched again
                {
                    // Setting this makes later connected checks return early in
                    // ExecuteNetworkRecoveryProcess until a disconnected check clears it.
                    PlayerApp.Instance.IsPreviouslyNetworkRecoveryPerformed = true;
                    System.Diagnostics.Trace.WriteLine("executeNetworkRecoveryProcess :: Set and log NW status NETWORK_RE_CONNECTED_SUCCESSFULLY(2) in local and send it to server and clean logs from local on success");

                    MachineLocalPreferenceManager.Instance.NWStatus = NetworkStatus.NetworkStatusID.NETWORK_RE_CONNECTED_SUCCESSFULLY;
                    LogManager.Instance.Log(NetworkStatus.NetworkStatusID.NETWORK_RE_CONNECTED_SUCCESSFULLY);
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        if (_iNetworkRecovery != null)
                        {
                            _iNetworkRecovery.ShowNetworkStatus("Network re-connected!", 0);
                        }
                    }));

                    // Restarts the disconnection counter so a later outage is measured from zero.
                    PlayerApp.Instance.NWStatusCheckMinutesElapsed = 0;
                    
                }
                    
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in logConnectedNetworkStatus: " + e.Message);
            }
        }

        /// <summary>
        /// Shows any given text with timeout 0, without changing or logging the status.
        /// </summary>
        public void DisplayNetworkStatusUI(string networkStatus)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (_iNetworkRecovery != null)
                {
                    _iNetworkRecovery.ShowNetworkStatus(networkStatus, 0);
                }
            }));

        }

        /// <summary>
        /// Replaces any earlier subscriber; passing null stops the UI updates.
        /// </summary>
        public void SubscribeNetworkRecoveryManager(INetworkRecovery networkRecovery)
        {
            _iNetworkRecovery = networkRecovery;
        }

    }
}
