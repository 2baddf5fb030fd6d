/*
 * Sends a heartbeat by calling Utility.SendScreenshot(false) on a background thread, with a
 * one-second pause before each send and four minutes after it. The loop runs until StopService
 * sets the stop flag and interrupts the thread.
 */
using DorreZo.Manager;
using DorreZo.Utils;
using System;
using System.Diagnostics;
using System.Threading;

namespace DorreZo.Service
{
    public class HeartbeatService
    {
        /// <summary>
        /// Four minutes in milliseconds, 240000. Together with the one-second pause, each cycle
        /// takes about four minutes and one second plus the time spent sending.
        /// </summary>
        private static int REPEAT_DELAY = Convert.ToInt32(TimeSpan.FromMinutes(4).TotalMilliseconds);
        private bool _isStoppedService;
        private static HeartbeatService _instance;
        private Thread serviceThread;

        public static HeartbeatService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new HeartbeatService();
                }
                return _instance;
            }
        }

        public void StartService()
        {
            Trace.WriteLine("HeartbeatService Started");
            _isStoppedService = false;
            serviceThread = new Thread(OnServiceStart);
            serviceThread.Name = "hsThread";
            serviceThread.IsBackground = true;
            serviceThread.Start();
        }

        public void StopService()
        {
            try
            {
                Trace.WriteLine("HeartbeatService Stopped");
                LogManager.Instance.Log("HeartbeatService Stopped", 1);
                _isStoppedService = true;
                // Interrupting ends whichever of the two sleeps is pending, and the loop then
                // exits through its catch.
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
                while (!_isStoppedService)
                {
                    // The first heartbeat goes out one second after the thread starts.
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                    SendHB();
                    Thread.Sleep(REPEAT_DELAY);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Thread is intruppted and terminated " + e.Message);
                LogManager.Instance.Log("Thread is intruppted and terminated " + e.Message, 1);
            }
        }

        private void SendHB()
        {
            // An exception thrown here ends the heartbeat loop, because the only catch surrounds
            // the whole loop.
            Utility.SendScreenshot(false);
        }
    }
}
