using System.IO;
using System.Linq;
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Models.RequestData;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorreZo.Tests
{
    /// <summary>
    /// Under Mono NetworkRecoveryManager's status steps (ExecuteNetworkRecoveryProcess,
    /// LogConnected/LogDisconnectedNetworkStatus) cannot run: each names
    /// System.Windows.Application, so the call fails as a whole. This drives the record every
    /// step writes, LogManager.Log(NetworkStatusID); the NWStatus it keeps is in
    /// LocalPreferencesTests.
    /// </summary>
    public class NetworkRecoveryTests : JobTestBase
    {
        [Fact]
        public void StatusStepIsKeptInPlayerLogsEvenWithLoggingOff()
        {
            File.Delete(FileUtils.Instance.ArchiveDirectory.FullName + "\\" + FileUtils.FILENAME_PLAYER_LOGS);
            MachineLocalPreferenceManager.Instance.MachineName = "PLAYER-1";
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig { IsNetworkRecovery = true, Logging = "0" });
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_MACHINE_LOCATION, new MachineLocation { LocationID = 42 });

            LogManager.Instance.Log(NetworkStatus.NetworkStatusID.NO_NETWORK_DETECTED);

            PlayerLog entry = FileUtils.Instance.GetPlayerLogs().Single();
            Assert.Equal("NetworkRecovery", entry.ModuleName);
            Assert.Equal("NetworkRecovery", entry.MethodName);
            JObject record = JObject.Parse(entry.LogMessage);
            Assert.Equal("PLAYER-1", (string)record["MachineName"]);
            Assert.Equal(42, (int)record["LocationID"]);
            Assert.Equal((int)NetworkStatus.NetworkStatusID.NO_NETWORK_DETECTED, (int)record["NwStatus"]);
            Assert.Contains((string)record["NetworkType"], new[] { "LAN", "WLAN" });
        }
    }
}
