/*
 * Runs Utility.ReportAsset on a background thread every thirty minutes until stopped. StartService
 * starts the loop, and StopService sets the stop flag and interrupts the thread so that a pending
 * sleep ends at once.
 */
using System;
using System.Diagnostics;
using System.Threading;
using DorreZo.Manager;
using DorreZo.Utils;

namespace DorreZo.Service
{
    public class AssetSaveService
    {
        /// <summary>
        /// Thirty minutes in milliseconds, 1800000.
        /// </summary>
        private static int REPEAT_DELAY =  Convert.ToInt32(TimeSpan.FromMinutes(30).TotalMilliseconds);
        private bool _isStoppedService;
        private Thread serviceThread;

        private static AssetSaveService _instance;

        public static AssetSaveService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AssetSaveService();
                }
                return _instance;
            }
        }

        public void StartService()
        {
            Trace.WriteLine("AssetSaveService Started");
            LogManager.Instance.Log("AssetSaveService Started", 1);
            // The flag is cleared before the thread starts, so a service stopped earlier can be
            // started again.
            _isStoppedService = false;
            serviceThread = new Thread(OnServiceStart);
            serviceThread.Name = "asThread";
            serviceThread.IsBackground = true;
            serviceThread.Start();
        }

        public void StopService()
        {
            try
            {
                Trace.WriteLine("AssetSaveService Stopped");
                LogManager.Instance.Log("AssetSaveService Stopped", 1);
                _isStoppedService = true;
                // Interrupting wakes the sleeping thread with ThreadInterruptedException, which
                // the loop's catch logs, instead of waiting up to thirty minutes.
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
                while (!_isStoppedService)
                {
                    // The loop reports before it sleeps, so the first report goes out as soon as
                    // the service starts. Any exception from ReportAsset also ends the loop
                    // through the catch around it.
                    Utility.ReportAsset();
                    Thread.Sleep(REPEAT_DELAY);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Thread is intruppted and terminated " + e.Message);
                LogManager.Instance.Log("Thread is intruppted and terminated " + e.Message, 1);
            }
        }
    }
}
