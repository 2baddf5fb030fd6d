/*
 * Calls a played-media reporting step on a background thread straight away, then every five
 * minutes until stopped. Unlike the other services here, it does not wait before its first pass.
 * The single instance is created on first use of Instance. StopService sets the stop flag and
 * interrupts the thread so that a pending sleep ends at once.
 */
using DorreZo.Manager;
using System;
using System.Diagnostics;
using System.Threading;

namespace DorreZo.Service
{
    public class ReportTidalMediaPlayedService
    {
        private static ReportTidalMediaPlayedService _instance;
        public static ReportTidalMediaPlayedService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ReportTidalMediaPlayedService();
                }
                return _instance;
            }
        }

        private bool _isStoppedService;
        private Thread serviceThread;

        public void StartService()
        {
            Trace.WriteLine("ReportTidalMediaPlayedService StartService");
            LogManager.Instance.Log("ReportTidalMediaPlayedService StartService", (int)LogManager.PlayerLogPriority.INFO);
            _isStoppedService = false;
            serviceThread = new Thread(OnServiceStart)
            {
                Name = "rtmpsThread",
                IsBackground = true
            };
            serviceThread.Start();
        }

        public void StopService()
        {
            try
            {
                Trace.WriteLine("ReportTidalMediaPlayedService StopService");
                LogManager.Instance.Log("ReportTidalMediaPlayedService StopService", (int)LogManager.PlayerLogPriority.INFO);
                // The flag is set before interrupting, so a thread that is between sleeps still
                // stops at its next while check.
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
                    // Report back regularly after another 5 minutes
                    ReportTidalMediaFilePlayedStatusList();
                    // 300000 ms is 5 × 60 × 1000, the five minute interval. The flag is checked
                    // only after this sleep, so an interrupt is what ends a pending wait.
                    Thread.Sleep(300000);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Thread is intruppted and terminated " + e.Message);
                LogManager.Instance.Log("Thread is intruppted and terminated " + e.Message, (int)LogManager.PlayerLogPriority.INFO);
            }
        }

        private void ReportTidalMediaFilePlayedStatusList()
        {
        }
    }
}
