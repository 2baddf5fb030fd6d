/*
 * Every fifteen minutes on a background thread, fetches the service hours for the machine's saved
 * location and writes them to a file, waiting one minute before the first fetch. The server's own
 * 24/7 flag is stored in MachineLocalPreferenceManager, while the saved copy is forced to 24/7
 * when the player config turns screen control off. If a sleep status has been reported and
 * DateUtils.IsWithinServiceHours returns true, the offline content status attribute is set to "0"
 * and the reported flag is cleared.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.CSharp.RuntimeBinder;
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;

namespace DorreZo.Service
{
    public class LocationServiceHoursService
    {
        private static LocationServiceHoursService _instance;
        private bool _isStoppedService;
        private Thread serviceThread;
        /// <summary>
        /// Fourteen minutes in milliseconds. With the one-minute sleep before each fetch, a full
        /// pass takes about fifteen minutes.
        /// </summary>
        private static readonly int REPEAT_DELAY = Convert.ToInt32(TimeSpan.FromMinutes(14).TotalMilliseconds);


        public static LocationServiceHoursService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LocationServiceHoursService();
                }
                return _instance;
            }
        }

        public void StartService()
        {
            Trace.WriteLine("LocationServiceHoursService Started");
            LogManager.Instance.Log("LocationServiceHoursService Started", 1);
            _isStoppedService = false;
            serviceThread = new Thread(OnServiceStart);
            serviceThread.Name = "lshrThread";
            serviceThread.IsBackground = true;
            serviceThread.Start();
        }

        public void StopService()
        {
            try
            {
                Trace.WriteLine("LocationServiceHoursService Stopped");
                LogManager.Instance.Log("LocationServiceHoursService Stopped", 1);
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
                while (!_isStoppedService)
                {
                    // This one-minute wait comes before every fetch, including the first after
                    // start.
                    Thread.Sleep(TimeSpan.FromMinutes(1));
                    GetLocationServiceHour();
                    Thread.Sleep(REPEAT_DELAY);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Thread is intruppted and terminated " + e.Message);
                LogManager.Instance.Log("Thread is intruppted and terminated " + e.Message, 1);
            }
        }

        private async void GetLocationServiceHour()
        {
            MachineLocation machineLocation = FileUtils.Instance.GetMachineLocation();

            // A LocationID of 0 is treated as no location, so no request is made.
            if (machineLocation == null || machineLocation.LocationID == 0)
            {
                Trace.WriteLine("No machine location found");
                return;
            }

            // The request uses the stored AuthToken. If it fails, reading task.Result inside the
            // continuation throws, and the hours are neither stored nor written.
            await WcfClient.Instance.GetLocationServiceHour(MachineLocalPreferenceManager.Instance.AuthToken,
                machineLocation.LocationID).ContinueWith(task =>
            {
                LocationServiceHours locationServiceHours = 
                    Utility.DeserializeObject<LocationServiceHours>(task.Result);

                if (locationServiceHours != null)
                {
                    // Stored before the override below, so preferences keep the server's value
                    // even when the saved copy is forced to 24/7.
                    MachineLocalPreferenceManager.Instance.IsActualLSHR24_7 = locationServiceHours.Is24_7;
                    
                    //if screen control is disabled in the config, treat the service hours as 24/7
                    var playerConfig=FileUtils.Instance.GetPlayerConfig();
                    if (playerConfig!=null && !playerConfig.ScreenControl)
                    {
                        // For example, with ScreenControl false and a server value of false, the
                        // file receives Is24_7 true while IsActualLSHR24_7 stays false.
                        locationServiceHours.Is24_7 = true;
                    }
                    
                    // Evaluated after the override, so when screen control is off the check sees
                    // the forced 24/7 hours.
                    if ((PlayerApp.Instance.IsSleepStatusReported && DateUtils.IsWithinServiceHours(locationServiceHours)))
                    {
                        Utility.SaveMachineAttribute((int)MachineAttribute.MachineOfflineContentStatus, "0");

                        PlayerApp.Instance.IsSleepStatusReported = false;
                    }

                    // The file receives the hours with any 24/7 override applied, and it is
                    // written on every fetch that deserializes to a non-null value.
                    FileUtils.Instance.WriteFile(FileUtils.FILENAME_LOCATION_SERVICE_HOUR, locationServiceHours, false);
                }
            });
        }
    }
}
