/*
 * Keeps the player's log entries in one in-memory list, which is loaded from a file in the archive
 * directory on first use and rewritten in full after every change. The Log overloads build an
 * entry from a message plus a module and method name, taken from the stack frame when not given.
 * SaveLog appends an entry only if the player config enables logging or the entry belongs to
 * network recovery. ReportPlayerLogs uploads the backlog in batches of up to
 * PLAYER_LOG_SEND_BATCH_SIZE, and after each successful upload the sent entries are removed and
 * the next batch is started. Changes to the list take playerLogsLock; nested takes on the same
 * thread succeed because C# locks are re-entrant.
 */
using DorreZo.Models;
using DorreZo.Models.RequestData;
using DorreZo.Service;
using DorreZo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace DorreZo.Manager
{
    class LogManager
    {
        /// <summary>
        /// Lazily created on first access of Instance; construction reads the log file, so the
        /// first use also loads the stored backlog.
        /// </summary>
        private static LogManager _instance;
        public static LogManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LogManager();
                }
                return _instance;
            }
        }     

        /// <summary>
        /// Callers pass these as the stack-frame skip level of Log(string, int), so each is 1:
        /// the caller's own module and method are logged.
        /// </summary>
        public enum PlayerLogPriority { INFO = 1 }
        public enum LOGLEVEL { LOGLEVEL_OFF = 1 }
        public static class LogModule
        {
            public const int ApplicationRunning = 1;
        }

        /// <summary>
        /// Working list. The field is replaced, not copied, by file reads and by SetPlayerLogList,
        /// and GetPlayerLogList hands out this same reference.
        /// </summary>
        private List<PlayerLog> playerLogs = new List<PlayerLog>(); 
        /// <summary>
        /// Guards every read-modify-write of playerLogs and every rewrite of the file.
        /// </summary>
        private readonly object playerLogsLock = new object();
        /// <summary>
        /// Largest number of entries sent in one upload.
        /// </summary>
        public readonly int PLAYER_LOG_SEND_BATCH_SIZE = 100;
        public LogManager()
        {
            InitPlayerLogList();
        }

        /// <summary>
        /// If the file is missing, cannot be read or yields null, the list stays empty; errors are
        /// only traced.
        /// </summary>
        private void InitPlayerLogList()
        {
            try
            {
                FileInfo playerLogFile = new FileInfo(FileUtils.Instance.ArchiveDirectory.FullName +"\\"+ FileUtils.FILENAME_PLAYER_LOGS);

                if (playerLogFile.Exists)
                {
                    List<PlayerLog> tempPlayerLogLst = FileUtils.Instance.GetPlayerLogs();
                    if (tempPlayerLogLst == null)
                    {
                        Trace.WriteLine("PlayerLog read Error");
                        return;
                    }

                    this.playerLogs = tempPlayerLogLst;
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("PlayerLog init Error: " + e.Message); 
            }
        }

        /// <summary>
        /// On a null read the in-memory list is returned unchanged; otherwise the field is replaced
        /// by the file's content and that list is returned. A read exception is traced and the
        /// current list is returned.
        /// </summary>
        public List<PlayerLog> ReadPlayerLogList()
        {
            lock (playerLogsLock)
            {
                try
                {
                    List<PlayerLog> tempLogList = FileUtils.Instance.GetPlayerLogs();
                    if (tempLogList == null)
                    {
                        Trace.WriteLine("PlayerLog read Error");
                        return playerLogs;
                    }
                    this.playerLogs = FileUtils.Instance.GetPlayerLogs();
                }
                catch (Exception e)
                {
                    Trace.WriteLine("PlayerLog read Error: " + e.Message);
                    
                }
            }
            return playerLogs;
            
        }

        /// <summary>
        /// Trims before writing, so the size check sees the file as it was after the previous
        /// write; the whole list is then written in one go.
        /// </summary>
        private void WritePlayerLogList()
        {
            lock (playerLogsLock)
            {
                try
                {
                    RemoveOldestLogsIfFileSizeExceedsLimit();
                    FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_LOGS, playerLogs, false);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("playerLogss write Error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Size is judged from the file on disk, not from the list. Example: a file of 1.2 MB with
        /// 350 entries in memory leaves 250, dropping the first 100, which are the oldest because
        /// entries are appended at the end. With 100 or fewer entries nothing is removed, and when
        /// no file exists nothing is trimmed.
        /// </summary>
        private void RemoveOldestLogsIfFileSizeExceedsLimit()
        {
            try
            {
                lock (playerLogsLock)
                {
                    string playerLogFilePath = FileUtils.Instance.ArchiveDirectory.FullName + "\\" + FileUtils.FILENAME_PLAYER_LOGS;
                    FileInfo playerLogFileInfo = new FileInfo(playerLogFilePath);
                    System.Diagnostics.Trace.WriteLine("playerLogsFile length " + playerLogFileInfo.Length.ToString());
                    if (playerLogFileInfo.Exists)
                    {
                        if (playerLogFileInfo.Length > FileUtils.MB_1) //Is File Greater than 1 MB
                        {
                            // The list in memory is trimmed; it holds every entry on disk and
                            // those added since.
                            if (playerLogs != null && playerLogs.Count > 100)
                            {

                                playerLogs.RemoveRange(0, 100);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in getting fileSize of playerLogsFile:" + e.Message);
            }
        }

        /// <summary>
        /// Returns the shared field, not a copy. The file is only read when the list is null or
        /// empty, or when readFromStorage is true; if the file does not exist, the current list,
        /// possibly empty, is returned as is.
        /// </summary>
        public List<PlayerLog> GetPlayerLogList(bool readFromStorage = false)
        {
            try
            {
                if ((playerLogs== null || playerLogs.Count == 0)|| readFromStorage)
                {
                    FileInfo playerLogFile = new FileInfo(FileUtils.Instance.ArchiveDirectory.FullName +"\\"+ FileUtils.FILENAME_PLAYER_LOGS);

                    if (!playerLogFile.Exists)
                    {
                        return playerLogs; 
                    }
                    else
                    {
                        return ReadPlayerLogList();
                    }
                }
               
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in getting playerLogs:" + e.Message);
            }
            return playerLogs;
        }

        /// <summary>
        /// Takes the given list without copying it and rewrites the file; passing a new empty list,
        /// as the overload below does, leaves an empty list on disk.
        /// </summary>
        public void SetPlayerLogList(List<PlayerLog> playerLogList)
        {
            lock (playerLogsLock)
            {
                playerLogs = playerLogList;
                WritePlayerLogList();
            }
        }

        public void ClearPlayerLogFromLocal()
        {
            SetPlayerLogList(new List<PlayerLog>());
        }
        /// <summary>
        /// The number removed is toIndex minus fromIndex. For example, (0, 100) removes items 0 to
        /// 99.
        /// </summary>
        public void ClearPlayerLogFromLocal(int fromIndex ,int toIndex)
        {
            lock (playerLogsLock)
            {
                try
                {
                    // The list must hold at least toIndex entries, or nothing is removed and only
                    // the rewrite happens.
                    if (playerLogs != null && playerLogs.Count >= toIndex)
                    {
                        System.Diagnostics.Trace.WriteLine("player log size before:: " + playerLogs.Count.ToString());
                        // A fromIndex larger than toIndex gives a negative count; the exception is
                        // traced and the list is kept.
                        playerLogs.RemoveRange(fromIndex, toIndex - fromIndex);
                        System.Diagnostics.Trace.WriteLine("player log size after:: "+ playerLogs.Count.ToString());
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Error in clear player from local: " +e.Message );
                }
            }
            // Runs after the lock is released and takes it again to write the list, trimmed or
            // not, back to the file.
            SetPlayerLogList(playerLogs);
        }
      
               

        /// <summary>
        /// Serialised with Newtonsoft.Json and logged under the network recovery module and method
        /// names, which lets it past the logging switch in SaveLog. LocationID stays at its default
        /// when no machine location is stored. NetworkType is WLAN when NetworkUtils reports Wi-Fi
        /// and LAN otherwise, and NwStatus holds the enum's integer value.
        /// </summary>
        public void Log(NetworkStatus.NetworkStatusID networkStatus)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("networkStatus: " + networkStatus);
                NetworkRecoveryStatusLog networkRecoveryStatusLog = new NetworkRecoveryStatusLog();

                networkRecoveryStatusLog.MachineName = MachineUtils.MachineName;

                Models.ResponseData.MachineLocation machineLocation = FileUtils.Instance.GetMachineLocation();
                if (machineLocation != null)

                    networkRecoveryStatusLog.LocationID = machineLocation.LocationID;

                networkRecoveryStatusLog.NetworkType = NetworkUtils.IsOnWifi ? "WLAN" : "LAN";

                networkRecoveryStatusLog.NwStatus =(int) networkStatus;

                networkRecoveryStatusLog.MachineIP = NetworkUtils.MachineIP;

                Log(Newtonsoft.Json.JsonConvert.SerializeObject(networkRecoveryStatusLog), NetworkRecoveryStatusLog.MODULE_NAME_NETWORK_RECOVERY, NetworkRecoveryStatusLog.METHOD_NAME_NETWORK_RECOVERY);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in player logging::" + e.Message);
            }
        }

        /// <summary>
        /// Entry with explicit module and method names.
        /// </summary>
        public void Log(string logMessage, string moduleName, string methodName)
        {
            SaveLog(logMessage, moduleName, methodName, null);
        }

        /// <summary>
        /// The class name is stored as the module name and the method name is left empty.
        /// </summary>
        public void Log(string logMessage, string className)
        {
            SaveLog(logMessage, null, null, className);
        }

        /// <summary>
        /// Logs with the caller's module and method, as Log(message, 1) does; the priority is not
        /// kept. The caller's frame is one further away here, and an async caller's (MoveNext)
        /// method is the frame that Log(string, int) reaches with 4.
        /// </summary>
        public void Log(string message, Android.Util.LogPriority priority)
        {
            Log(message, new StackFrame(1).GetMethod().Name == "MoveNext" ? 4 : 2);
        }

        /// <summary>
        /// skipLevel counts frames from this method: 0 is Log itself and 1 is its caller. Example:
        /// Foo.Bar calling Log("x") logs Foo's full type name as the module and Bar as the method.
        /// When the frame's method is named MoveNext, as in an async state machine, or has no name,
        /// the call is repeated with 4. If the frame or its method cannot be resolved, or an
        /// exception occurs, empty names are logged and the entry is still saved.
        /// </summary>
        public void Log(string message, int skipLevel = 1)
        {
            string methodName = "";
            string moduleName = "";
            try
            {

                StackFrame stackFrame = new StackFrame(skipLevel, true);

                if (stackFrame != null)
                {
                    var methodBase = stackFrame.GetMethod();
                    if (methodBase != null)
                    {
                        if (methodBase.Name != null && !methodBase.Name.Equals("MoveNext"))
                        {
                            methodName = methodBase.Name;
                        }
                        else
                        {
                            Log(message, 4); // For async methods
                            return;
                        }

                        var classNameInfo = methodBase.DeclaringType;

                        if (classNameInfo != null && classNameInfo.FullName != null)
                        {
                            moduleName = classNameInfo.FullName;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }


            Console.WriteLine(message + " moduleNmae : " + moduleName + " methodName : " + methodName);
            Log(message, moduleName, methodName);
        }


        /// <summary>
        /// Appends at the end of the list, so the oldest entries sit at the front. The append
        /// changes the shared list, and SetPlayerLogList then rewrites the file. Any failure is
        /// traced and the entry is lost.
        /// </summary>
        private void SaveLog(string logMessage, string moduleName, string methodName, string className)
        {
            try
            {
                
                // Network recovery entries are stored even when logging is off in the player
                // config; every other entry needs logging on.
                if (!IsItNetworkRecoveryLog(moduleName, methodName) && !IsLoggingEnabled())
                {
                    Trace.WriteLine("Neither it is a networking recovery log nor logging enabled");
                    return;
                }
                // The entry is added under the same lock as every other change of the list, so
                // an upload that clears or trims it on another thread cannot interleave.
                lock (playerLogsLock)
                {
                    // This returns the field itself, so the Add below changes playerLogs directly;
                    // a null list is replaced by a new one.
                    List<PlayerLog> playerLogs = LogManager.Instance.GetPlayerLogList();
                    if (playerLogs == null)
                    {
                        playerLogs = new List<PlayerLog>();
                    }
               
                    PlayerLog playerLog = new PlayerLog();
                    // A className takes precedence over the module and method names; null names
                    // and messages are stored as empty strings.
                    if (className!=null)
                    {
                        playerLog.MethodName = "";
                        playerLog.ModuleName = className;
                    }
                    else
                    {
                        playerLog.MethodName = (methodName==null)?"":methodName;
                        playerLog.ModuleName = (moduleName == null) ? "" : moduleName;
                    }
                
                    // Local time of the device.
                    playerLog.LogTimeStamp = DateTime.Now;
                    playerLog.LogMessage = (logMessage ==null)? "" : logMessage;
                
                    playerLogs.Add(playerLog);   
                
                    LogManager.Instance.SetPlayerLogList(playerLogs);                
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("error in saving log::"+e.Message);
            } 
        }

        /// <summary>
        /// Read from the stored player config on every call; a missing config or any read error
        /// counts as disabled.
        /// </summary>
        private static bool IsLoggingEnabled()
        {
            try
            {
                Models.ResponseData.PlayerConfig playerConfigFile = FileUtils.Instance.GetPlayerConfig();
                if (playerConfigFile == null || !playerConfigFile.IsLogging())
                    return false;
                else
                    return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in getting isLoggingEnabled::" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// True when either name matches its network recovery constant; a null name never matches.
        /// </summary>
        private static bool IsItNetworkRecoveryLog(string moduleName, string methodName)
        {
            try
            {
                if ((moduleName != null && moduleName.Equals(NetworkRecoveryStatusLog.MODULE_NAME_NETWORK_RECOVERY))
                      || (methodName != null && methodName.Equals(NetworkRecoveryStatusLog.METHOD_NAME_NETWORK_RECOVERY))
                    )
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in getting isItNetworkRecoveryLog::" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Worked example with 250 entries: 100 are sent with toIndex 100. On success those 100 are
        /// cleared and this method runs again, sending the next 100, then the last 50 as a copy
        /// with toIndex 0, after which those 50 are cleared. A failed upload leaves the list as it
        /// is until the next call.
        /// </summary>
        public void ReportPlayerLogs()
        {
            try
            {
                List<PlayerLog> playerLogs = LogManager.Instance.GetPlayerLogList();

                if (playerLogs == null || playerLogs.Count == 0)
                {
                    Trace.WriteLine("No player log found");
                    return;
                }

                Trace.WriteLine(playerLogs.Count.ToString()+ " player logs are left to be sent.");
                // Only the first 100 entries are sent now. toIndex tells the callback how many to
                // clear after success so the next slice can be sent. A smaller backlog is sent as a
                // copy, so entries logged during the upload are neither sent nor cleared.
                if (playerLogs.Count > PLAYER_LOG_SEND_BATCH_SIZE)
                {
                    SendPlayerLogsToServer(playerLogs.GetRange(0,PLAYER_LOG_SEND_BATCH_SIZE), PLAYER_LOG_SEND_BATCH_SIZE);
                }
                else
                {
                    SendPlayerLogsToServer(playerLogs.GetRange(0, playerLogs.Count));
                }          
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in reportPlayerLogs:: " + e.Message);
            }
        }

        /// <summary>
        /// async void, so the caller cannot await it, and ReportPlayerLogs returns before the
        /// upload ends. Nothing is sent without a stored player config; the auth token comes from
        /// local preferences and the machine ID from the config.
        /// </summary>
        private async void SendPlayerLogsToServer(List<PlayerLog> playerLogs , int toIndex =0)
        {

            try
            {
                
                Models.ResponseData.PlayerConfig playerConfig = FileUtils.Instance.GetPlayerConfig();
                if (playerConfig == null)
                {
                    Trace.WriteLine("Player config not found");
                    return;
                }
                // If the upload task faults, reading Result throws inside the continuation and the
                // await rethrows it into the catch below, so nothing is cleared.
                await WcfClient.Instance.SaveLogsToServer(MachineLocalPreferenceManager.Instance.AuthToken,
                    playerConfig.MachineID, playerLogs).ContinueWith(updateStatus =>
                    {
                        if (updateStatus.Result == false)
                        {
                            Trace.WriteLine("Error in reporting network recovery logs::");
                        }
                        else
                        {
                            Trace.WriteLine("Success");
                            // Clearing from index 0 requires the sent entries to still be the
                            // first ones in the list; with toIndex 0 the count of the sent copy is
                            // used instead.
                            if (toIndex > 0)
                            {
                                LogManager.Instance.ClearPlayerLogFromLocal(0, toIndex);
                                ReportPlayerLogs();
                            }
                                
                            else
                                LogManager.Instance.ClearPlayerLogFromLocal(0, playerLogs.Count);
                        }

                    });

            }
            catch (Exception e)
            { 
                Trace.WriteLine("Error in sendPlayerLogsToServer::" + e.Message);
            }
        }

    }
}
