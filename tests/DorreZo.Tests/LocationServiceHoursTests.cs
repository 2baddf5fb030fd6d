using System.Reflection;
using System.Threading;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Service;
using DorreZo.Utils;
using Xunit;

namespace DorreZo.Tests
{
    /// <summary>B5: LocationServiceHoursService's fetch (the method its loop calls).</summary>
    public class LocationServiceHoursTests : JobTestBase
    {
        /// <summary>
        /// IsSleepStatusReported starts true so that a test can see the fetch clear it or leave it
        /// set.
        /// </summary>
        public LocationServiceHoursTests()
        {
            MachineLocalPreferenceManager.Instance.MachineName = "PLAYER-1";
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_MACHINE_LOCATION, new MachineLocation { LocationID = 5 });
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig { ScreenControl = false });
            PlayerApp.Instance.IsSleepStatusReported = true;
        }

        private static void GetLocationServiceHour()
        {
            // The private fetch is called directly through reflection, once, without the service
            // loop.
            typeof(LocationServiceHoursService).GetMethod("GetLocationServiceHour", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(LocationServiceHoursService.Instance, null);
        }

        [Fact]
        public void HoursAreSavedAsAllDayWithoutScreenControlAndTheAwakeStatusIsReported()
        {
            // Preset to true so that the fetch is seen resetting it to false.
            MachineLocalPreferenceManager.Instance.IsActualLSHR24_7 = true;
            Reply("location_locationservicehoursget", "{\"Location_LocationServiceHoursGetResult\":{\"ServiceHourID\":3,\"Is24_7\":false}}");
            Reply("db_machineattributesave", "{\"DB_MachineAttributeSaveResult\":true}");

            GetLocationServiceHour();

            WaitUntil(() => FileUtils.Instance.GetLocationServiceHour() != null && Sent("db_machineattributesave").Count > 0);
            Assert.Contains("\"LocationID\":5", Sent("location_locationservicehoursget")[0].Body);
            LocationServiceHours saved = FileUtils.Instance.GetLocationServiceHour();
            Assert.Equal(3, saved.ServiceHourID);
            // The reply says Is24_7 false, yet the hours are saved as all day because
            // ScreenControl is false in the player config.
            Assert.True(saved.Is24_7);
            Assert.False(MachineLocalPreferenceManager.Instance.IsActualLSHR24_7);
            string attribute = Sent("db_machineattributesave")[0].Body;
            Assert.Contains("\"MachineName\":\"PLAYER-1\"", attribute);
            // The saved attribute carries the machine name, type 10013 and the value "0", which
            // this test takes as the awake status.
            Assert.Contains("\"AttributeTypeID\":10013", attribute);
            Assert.Contains("\"AttributeValue\":\"0\"", attribute);
            Assert.False(PlayerApp.Instance.IsSleepStatusReported);
        }

        [Fact]
        public void AnErrorReplySavesNothing()
        {
            Reply("location_locationservicehoursget", "{\"IsError\":true}");

            GetLocationServiceHour();

            WaitUntil(() => Sent("location_locationservicehoursget").Count > 0);
            // An absence can only be checked after a wait; 500 ms leaves time for any save or
            // report that would follow the error reply.
            Thread.Sleep(500);
            Assert.Null(FileUtils.Instance.GetLocationServiceHour());
            Assert.Empty(Sent("db_machineattributesave"));
            Assert.True(PlayerApp.Instance.IsSleepStatusReported);
        }
    }
}
