/*
 * Runs a FileUtils cleanup of expired media files on a background thread once every 30 minutes
 * until stopped. The single instance is created on first use of Instance. StartService builds and
 * starts the thread. StopService sets the stop flag and interrupts the thread. The thread sleeps
 * before each cleanup, so the first cleanup runs 30 minutes after the start, not at once.
 */
using DorreZo.Manager;
using DorreZo.UI.Player;
using DorreZo.Utils;
using System;
using System.Diagnostics;
using System.Threading;


namespace DorreZo.Service
{
    class OperationService
    {

        /// <summary>
        /// 30 minutes as milliseconds: 30 × 60 × 1000 = 1,800,000, well inside the int range that
        /// Thread.Sleep takes.
        /// </summary>
        static readonly int REPEAT_DELAY = Convert.ToInt32(TimeSpan.FromMinutes(30).TotalMilliseconds);

        private static OperationService _instance;
        public static OperationService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OperationService();
                }
                return _instance;
            }
        }

        private bool _isStoppedService;
        private Thread serviceThread;

        public void StartService()
        {
            Trace.WriteLine("OperationService Started");
            LogManager.Instance.Log("OperationService Started", (int)LogManager.PlayerLogPriority.INFO);
            _isStoppedService = false;
            serviceThread = new Thread(OnServiceStart)
            {
                Name = "OPThread",
                IsBackground = true
            };
            serviceThread.Start();
        }

        public void StopService()
        {
            try
            {
                Trace.WriteLine("OperationService Stopped");
                _isStoppedService = true;
                // Interrupt raises ThreadInterruptedException in the sleeping thread at once, so
                // stopping does not wait out the rest of the 30 minute sleep.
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
                // The flag is checked only after each sleep and cleanup; an interrupt ends the
                // loop through the catch below.
                while (!_isStoppedService)
                {
                    Thread.Sleep(REPEAT_DELAY);
                    FileUtils.Instance.DeleteExpiredMediaFiles30DaysOld();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Thread is intruppted and terminated [OperationService]" + e.Message);
                LogManager.Instance.Log("Thread is intruppted and terminated [OperationService]" + e.Message, (int)LogManager.PlayerLogPriority.INFO);
            }
        }
    }
}
