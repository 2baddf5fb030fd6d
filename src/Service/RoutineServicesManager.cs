/*
 * Starts and stops the application's background services as a group through one lazily created
 * singleton. Starting first stops every service, so a second call acts as a restart rather than a
 * plain start.
 */
using System.Diagnostics;
using DorreZo.Manager;

namespace DorreZo.Service
{
    public class RoutineServicesManager
    {
        private static RoutineServicesManager _instance;

        public static RoutineServicesManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RoutineServicesManager();
                }
                return _instance;
            }
        }

        public void StartRoutineServices()
        {
            // Stopping first makes this method usable as a restart.
            StopRoutineServices();
            Trace.WriteLine("start all routine services");
            LogManager.Instance.Log("start all routine services", LOG_TYPE.CONFIG);

            MediaPlanUpdateService.Instance.StartService();
            ScreenDesignsService.Instance.StartService();
            LocationServiceHoursService.Instance.StartService();
            ReportMediaFilePlayedStatusListService.Instance.StartService();
            HeartbeatService.Instance.StartService();
            AssetSaveService.Instance.StartService();
            CommandsService.Instance.StartService();
            // HubConnection is set to null before the SignalR service starts, as it is before the
            // service stops.
            SignalRService.Instance.HubConnection = null;
            SignalRService.Instance.StartService();
            ApplicationUpdateService.Instance.StartService();
            OperationService.Instance.StartService();
        }

        public void StopRoutineServices()
        {
            Trace.WriteLine("Stop all running services");
            LogManager.Instance.Log("Stop all running services", LOG_TYPE.CONFIG);

            // Services are stopped in the same order they are started.
            MediaPlanUpdateService.Instance.StopService();
            ScreenDesignsService.Instance.StopService();
            LocationServiceHoursService.Instance.StopService();
            ReportMediaFilePlayedStatusListService.Instance.StopService();
            HeartbeatService.Instance.StopService();
            AssetSaveService.Instance.StopService();
            CommandsService.Instance.StopService();
            SignalRService.Instance.HubConnection = null;
            SignalRService.Instance.StopService();
            ApplicationUpdateService.Instance.StopService();
            OperationService.Instance.StopService();
        }
    }
}
