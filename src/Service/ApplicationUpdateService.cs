/*
 * Polls a remote endpoint every five minutes on a background thread for a JSON description of an
 * updater executable and hands it to OPPackageUpdaterExeDownloader. When the downloader calls back
 * with a finished download, the updater is launched only if three things hold: the player config's
 * IsAutoAppUpdate flag is set, today's failed-attempt count in MachineLocalPreferenceManager is
 * under three, and a second remote JSON reports a package version newer than the running assembly.
 * The attempt count and last-attempt time are the shared state. They are increased just before
 * each launch and cleared when the app is already current or a new day has begun. StartService
 * begins polling, and StopService sets the stop flag and interrupts the sleeping thread.
 */
using Newtonsoft.Json;
using DorreZo.DownloadClient;
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Utils;
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;

namespace DorreZo.Service
{
    class ApplicationUpdateService : IOPPackageUpdaterExeDownloader
    {
        /// <summary>
        /// Read once when the type is initialised, using the AppSettings key if present and the
        /// built-in address otherwise. Each request appends DateTime.Now.Ticks after the trailing
        /// "v=", so every poll has a distinct query string.
        /// </summary>
        private static readonly string OP_UPDATER_VERSION_URL = System.Configuration.ConfigurationManager.AppSettings["OP_UPDATER_VERSION_URL"] ?? "https://updates.example/opwin/op_updater_version.txt?v=";
        private static readonly string OP_PACKAGE_VERSION_URL = System.Configuration.ConfigurationManager.AppSettings["OP_PACKAGE_VERSION_URL"] ?? "https://updates.example/opwin/op_package_version.txt?v=";
        private const string OP_UPDATER_VERSION_LOCAL_URL = "http://192.168.0.105/op_updater_version.txt?v=";
        private const string OP_PACKAGE_VERSION_LOCAL_URL = "http://192.168.0.105/op_package_version.txt?v=";

        /// <summary>
        /// Five minutes in milliseconds, 300000, used as the pause between polls in OnServiceStart.
        /// </summary>
        private static int REPEAT_DELAY = Convert.ToInt32(TimeSpan.FromMinutes(5).TotalMilliseconds);
        /// <summary>
        /// Written by StartService and StopService and read by the polling loop on the worker
        /// thread. The loop sees a change only when it returns to the while check, unless Interrupt
        /// ends the sleep first.
        /// </summary>
        private bool _isStoppedService;
        private Thread serviceThread;

        /// <summary>
        /// Lazily created single instance handed out by Instance.
        /// </summary>
        private static ApplicationUpdateService _instance;
        /// <summary>
        /// Overwritten by every poll that deserializes to a non-null value, just before that value
        /// is passed to the downloader.
        /// </summary>
        private OPPackageUpdaterExeInfo _opPackageUpdaterExeInfo;

        public static ApplicationUpdateService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ApplicationUpdateService();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Each call creates a new background thread, which does not keep the process alive at
        /// exit. A second call without StopService starts another polling loop, and serviceThread
        /// then refers only to the newer thread.
        /// </summary>
        public void StartService()
        {
            Trace.WriteLine("ApplicationUpdateService Started");
            LogManager.Instance.Log("ApplicationUpdateService Started", 1);
            _isStoppedService = false;
            serviceThread = new Thread(OnServiceStart);
            serviceThread.Name = "auThread";
            serviceThread.IsBackground = true;
            serviceThread.Start();
        }

        public void StopService()
        {
            try
            {
                Trace.WriteLine("ApplicationUpdateService Stopped");
                LogManager.Instance.Log("ApplicationUpdateService Stopped", 1);
                _isStoppedService = true;
                // Interrupt makes a blocked Thread.Sleep in OnServiceStart throw
                // ThreadInterruptedException, which its catch logs, so the loop ends at once
                // rather than after up to five minutes.
                if (serviceThread != null) serviceThread.Interrupt();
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
                Trace.WriteLine("ApplicationUpdateService OnServiceStart");
                LogManager.Instance.Log("ApplicationUpdateService OnServiceStart", 1);
                // The loop fetches first and sleeps afterwards, so the first check happens as soon
                // as the thread starts.
                while (!_isStoppedService)
                {
                    // GetOPUpdaterExeInfo catches its own exceptions, so a failed poll does not
                    // end the loop; only an exception from Sleep, such as an interrupt, does.
                    GetOPUpdaterExeInfo();
                    Thread.Sleep(REPEAT_DELAY);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Thread is intruppted and terminated " + e.Message);
                LogManager.Instance.Log("Thread is intruppted and terminated " + e.Message, 1);
            }
        }

        private void GetOPUpdaterExeInfo()
        {
            try
            {
                Trace.WriteLine("ApplicationUpdateService GetOPUpdaterExeInfo");
                LogManager.Instance.Log("ApplicationUpdateService GetOPUpdaterExeInfo", 1);
                string playerJsonCont = string.Empty;
                using (var webClient = new WebClient())
                {
                    // DownloadString blocks this worker thread until the response arrives. A
                    // network failure throws, and the outer catch logs it, leaving the next poll
                    // to retry.
                    playerJsonCont = webClient.DownloadString(OP_UPDATER_VERSION_URL + DateTime.Now.Ticks.ToString());
                    Trace.WriteLine("ApplicationUpdateService GetOPUpdaterExeInfo " + playerJsonCont);
                    LogManager.Instance.Log("ApplicationUpdateService GetOPUpdaterExeInfo " + playerJsonCont, 1);
                }
                if (string.IsNullOrEmpty(playerJsonCont))
                {
                    Trace.WriteLine("ApplicationUpdateService Getting package info:  \nStatus: No package info found");
                    LogManager.Instance.Log("ApplicationUpdateService Getting package info:  \nStatus: No package info found", 1);
                    return;
                }
                // JSON that deserializes to null stops at the next check, while malformed JSON
                // throws and is logged by the catch below.
                _opPackageUpdaterExeInfo = JsonConvert.DeserializeObject<OPPackageUpdaterExeInfo>(playerJsonCont);
                if (_opPackageUpdaterExeInfo == null)
                {
                    return;
                }
                // Registers this instance for the completion and error callbacks before starting
                // the download, and does so again on every poll.
                OPPackageUpdaterExeDownloader.Instance.SubscribeDownloader(this);
                OPPackageUpdaterExeDownloader.Instance.StartDownload(_opPackageUpdaterExeInfo);
            }
            catch (Exception e)
            {
                Trace.WriteLine("ApplicationUpdateService Error in getting op update exe info" + e.Message);
                LogManager.Instance.Log("ApplicationUpdateService Error in getting op update exe info" + e.Message, 1);
            }
        }

        /// <summary>
        /// Called by the downloader once the updater file is ready. A missing player config is
        /// handled like auto-update being off, so nothing is launched.
        /// </summary>
        public void OnOPPackageUpdaterExeDownloadCompleted(OPPackageUpdaterExeInfo oPPackageUpdaterExeInfo)
        {
            Trace.WriteLine("ApplicationUpdateService OnOPPackageUpdaterExeDownloadCompleted");
            LogManager.Instance.Log("ApplicationUpdateService OnOPPackageUpdaterExeDownloadCompleted", 1);
            var playerConfig = FileUtils.Instance.GetPlayerConfig();
            if (playerConfig == null || !playerConfig.IsAutoAppUpdate)
            {
                Trace.WriteLine("IsAutoAppUpdate is disabled in config");
                LogManager.Instance.Log("IsAutoAppUpdate is disabled in config", 1);
            }
            else ExecuteApplicationUpdateProcess(oPPackageUpdaterExeInfo);
        }

        /// <summary>
        /// Only logs the failure; the null-conditional keeps a null info object from throwing, and
        /// the next poll tries again.
        /// </summary>
        public void OnOPPackageUpdaterExeDownloadError(OPPackageUpdaterExeInfo oPPackageUpdaterExeInfo)
        {
            Trace.WriteLine("Error in downloading op update exe:: " + oPPackageUpdaterExeInfo?.Error);
            LogManager.Instance.Log("Error in downloading op update exe:: " + oPPackageUpdaterExeInfo?.Error, 1);
        }

        /// <summary>
        /// Overload that takes just a message and likewise only logs it.
        /// </summary>
        public void OnOPPackageUpdaterExeDownloadError(string error)
        {
            Trace.WriteLine("Error in downloading op update exe:: " + error);
            LogManager.Instance.Log("Error in downloading op update exe:: " + error, 1);
        }

        /// <summary>
        /// Stamps the attempt time with the current ticks and adds one to the stored failed-attempt
        /// count, so 2 becomes 3. It runs just before the updater is launched, so every launch
        /// counts as failed until StartAppUpdateProcess later finds the app current and clears the
        /// count. Errors from the preference store are logged and swallowed, and the launch still
        /// goes ahead.
        /// </summary>
        private void UpdateAppUpdateAttemptCounter()
        {
            try
            {
                MachineLocalPreferenceManager.Instance.LastAppUpdateAttemptTime = DateTime.Now.Ticks;
                var appUpdateFailedAttemptCount = MachineLocalPreferenceManager.Instance.AppUpdateFailedAttemptCount;
                Trace.WriteLine("App update status info : before appUpdateFailedAttemptCount: " + appUpdateFailedAttemptCount);
                LogManager.Instance.Log("App update status info : before appUpdateFailedAttemptCount: " + appUpdateFailedAttemptCount, 1);
                //increment the appUpdateFailedAttemptCount by 1
                appUpdateFailedAttemptCount = appUpdateFailedAttemptCount + 1;
                //save value in local preference
                MachineLocalPreferenceManager.Instance.AppUpdateFailedAttemptCount = appUpdateFailedAttemptCount;
                Trace.WriteLine("App update status info : after appUpdateFailedAttemptCount: " + appUpdateFailedAttemptCount);
                LogManager.Instance.Log("App update status info : after appUpdateFailedAttemptCount: " + appUpdateFailedAttemptCount, 1);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in updating app update count:: " + e.Message);
                LogManager.Instance.Log("Error in updating app update count:: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Applies a daily cap before launching. With no recorded attempt time (0 or less) it goes
        /// straight to StartAppUpdateProcess. Otherwise a count above zero whose attempt time falls
        /// on a different day than today is cleared, and a count of 3 or more then blocks the
        /// launch.
        /// </summary>
        private void ExecuteApplicationUpdateProcess(OPPackageUpdaterExeInfo oPPackageUpdaterExeInfo)
        {
            //get last attempt time
            try
            {
                var lastAppUpdateAttemptTime = MachineLocalPreferenceManager.Instance.LastAppUpdateAttemptTime;
                //if more than a day has passed since the last attempt,
                //reset the appUpdateFailedAttemptCount to zero
                //if appUpdateFailedAttemptCount is < 3 ,then execute updateprocess
                //else return
                if (lastAppUpdateAttemptTime <= 0)
                {
                    Trace.WriteLine("App update status info :  lastAppUpdateAttemptTime: " + 0);
                    LogManager.Instance.Log("App update status info :  lastAppUpdateAttemptTime: " + 0, 1);
                    StartAppUpdateProcess(oPPackageUpdaterExeInfo);
                    return;
                }
                var appUpdateFailedAttemptDoneCountForToday = MachineLocalPreferenceManager.Instance.AppUpdateFailedAttemptCount;
                Trace.WriteLine("App update status info :  appUpdateFailedAttemptDoneCountForToday: " + appUpdateFailedAttemptDoneCountForToday);
                LogManager.Instance.Log("App update status info :  appUpdateFailedAttemptDoneCountForToday: " + appUpdateFailedAttemptDoneCountForToday, 1);
                // Both times pass through DateUtils.StartOfDay before the difference is taken, and
                // Math.Abs ignores the sign, so a stored time on a later day than today also
                // triggers the reset.
                if (appUpdateFailedAttemptDoneCountForToday > 0 && Math.Abs((DateUtils.StartOfDay(DateTime.Now) - DateUtils.StartOfDay(new DateTime(lastAppUpdateAttemptTime))).TotalDays) >= 1)
                {
                    Trace.WriteLine("App update status info : reset before appUpdateFailedAttemptDoneCountForToday: " + appUpdateFailedAttemptDoneCountForToday);
                    LogManager.Instance.Log("App update status info : reset before appUpdateFailedAttemptDoneCountForToday: " + appUpdateFailedAttemptDoneCountForToday, 1);
                    appUpdateFailedAttemptDoneCountForToday = 0;
                    Trace.WriteLine("4 resetting AppUpdateFailedAttemptCount");
                    LogManager.Instance.Log("4 resetting AppUpdateFailedAttemptCount", 1);
                    // Clearing the time to 0 as well means later completed downloads take the
                    // first branch above until UpdateAppUpdateAttemptCounter stamps a new time.
                    MachineLocalPreferenceManager.Instance.LastAppUpdateAttemptTime = 0;
                    MachineLocalPreferenceManager.Instance.AppUpdateFailedAttemptCount = 0;
                    Trace.WriteLine("App update status info : after before appUpdateFailedAttemptDoneCountForToday: " + appUpdateFailedAttemptDoneCountForToday);
                    LogManager.Instance.Log("App update status info : after before appUpdateFailedAttemptDoneCountForToday: " + appUpdateFailedAttemptDoneCountForToday, 1);
                }
                // Greater than 2 means three launches have already been counted; for example, a
                // count of 3 returns here without fetching the package version.
                if (appUpdateFailedAttemptDoneCountForToday > 2)
                {
                    Trace.WriteLine("App update status info : Attempt update count: " + appUpdateFailedAttemptDoneCountForToday + " App failed attempt done for today");
                    LogManager.Instance.Log("App update status info : Attempt update count: " + appUpdateFailedAttemptDoneCountForToday + " App failed attempt done for today", 1);
                    return;
                }
                Trace.WriteLine("App update status info : Attempt update count: " + appUpdateFailedAttemptDoneCountForToday);
                LogManager.Instance.Log("App update status info : Attempt update count: " + appUpdateFailedAttemptDoneCountForToday, 1);
                StartAppUpdateProcess(oPPackageUpdaterExeInfo);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in exectuing application update process: " + e.Message);
                LogManager.Instance.Log("Error in exectuing application update process: " + e.Message, 1);
            }
        }

        /// <summary>
        /// Fetches the package-version JSON and compares its Version with the executing assembly's
        /// version. If the remote version is newer, the counter is increased and the downloaded
        /// updater at PackageLocalURL is started as a separate process. If not, the attempt time
        /// and count are cleared.
        /// </summary>
        private void StartAppUpdateProcess(OPPackageUpdaterExeInfo oPPackageUpdaterExeInfo)
        {
            try
            {
                string playerJsonCont = string.Empty;
                using (var webClient = new WebClient())
                {
                    playerJsonCont = webClient.DownloadString(OP_PACKAGE_VERSION_URL + DateTime.Now.Ticks.ToString());
                }
                if (string.IsNullOrEmpty(playerJsonCont))
                {
                    Trace.WriteLine("ApplicationUpdateService Getting package info:  \nStatus: No package info found");
                    LogManager.Instance.Log("ApplicationUpdateService Getting package info:  \nStatus: No package info found", 1);
                    return;
                }
                var opApplicationUpdatePackageInfo = JsonConvert.DeserializeObject<OPApplicationUpdatePackageInfo>(playerJsonCont);
                // A missing Version counts as no update information, so it is never compared.
                if (opApplicationUpdatePackageInfo == null ||
                    string.IsNullOrEmpty(opApplicationUpdatePackageInfo.Version))
                {
                    Trace.WriteLine("ApplicationUpdateService Application update info not available");
                    LogManager.Instance.Log("ApplicationUpdateService Application update info not available", 1);
                    return;
                }
                // Utility.IsVersionGreater gets the remote version first and the assembly version
                // second, and the launch branch runs only when it returns true.
                if (!string.IsNullOrEmpty(Assembly.GetExecutingAssembly().GetName().Version.ToString()) &&
                    Utility.IsVersionGreater(opApplicationUpdatePackageInfo.Version, Assembly.GetExecutingAssembly().GetName().Version.ToString()))
                {
                    // The counter is increased before Start, so a launch that throws still counts
                    // toward the limit of three.
                    UpdateAppUpdateAttemptCounter();
                    Process opUpdaterProcess = null;
                    try
                    {
                        opUpdaterProcess = new Process();
                        opUpdaterProcess.StartInfo.FileName = oPPackageUpdaterExeInfo.PackageLocalURL;
                        // The updater process is not waited on, and this method returns right
                        // after starting it.
                        opUpdaterProcess.Start();
                    }
                    catch (Exception e)
                    {
                        // A launch failure is logged with the path and leaves the increased
                        // counter in place.
                        Trace.WriteLine("ApplicationUpdateService: Error in launching the op updater exe::" + e.Message + "  " + oPPackageUpdaterExeInfo.PackageLocalURL);
                        LogManager.Instance.Log("ApplicationUpdateService: Error in launching the op updater exe::" + e.Message + "  " + oPPackageUpdaterExeInfo.PackageLocalURL, 1);
                    }
                    finally
                    {
                    }
                }
                else
                {
                    Trace.WriteLine("App is up to date, will start player, resetting the app update count for the next version available");
                    LogManager.Instance.Log("App is up to date, will start player, resetting the app update count for the next version available", 1);
                    Trace.WriteLine("Resetting AppUpdateFailedAttemptCount");
                    // Clearing both values restores the full daily allowance for the next newer
                    // version.
                    MachineLocalPreferenceManager.Instance.LastAppUpdateAttemptTime = 0;
                    MachineLocalPreferenceManager.Instance.AppUpdateFailedAttemptCount = 0;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in getting op update exe info" + e.Message);
                LogManager.Instance.Log("Error in getting op update exe info" + e.Message, 1);
            }
        }
    }
}
