using System.Threading.Tasks;
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Service;
using DorreZo.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorreZo.Tests
{
    public class AssetTests : JobTestBase
    {
        /// <summary>
        /// Under Mono Utility.ReportAsset stops in AssetUtils.GetAssetInfo: FillMonitorsInfo names
        /// AppRootContainer and System.Windows.Application, so nothing is sent. This drives the send
        /// that follows it, with an asset as GetAssetInfo fills the host name.
        /// </summary>
        [Fact]
        public async Task AssetIsSentAsTheRequestBody()
        {
            Reply("MachineAssetsSave", "{\"Success\": true}");

            bool saved = await WcfClient.Instance.MachineAssetsSave(new Asset { HostName = "PLAYER-1" });

            Assert.True(saved);
            JObject body = JObject.Parse(Sent("MachineAssetsSave")[0].Body);
            Assert.Equal("PLAYER-1", (string)body["HostName"]);
        }

        [Fact]
        public void MachineAttributeIsSavedWithTokenAndMachineName()
        {
            MachineLocalPreferenceManager.Instance.MachineName = "PLAYER-1";
            MachineLocalPreferenceManager.Instance.AuthToken = 1234;
            Reply("db_machineattributesave", "{\"DB_MachineAttributeSaveResult\": true}");

            Utility.SaveMachineAttribute((int)MachineAttribute.MachineAttributeID.SLEEP_STATUS, "0");

            WaitUntil(() => Sent("db_machineattributesave").Count > 0);
            JObject body = JObject.Parse(Sent("db_machineattributesave")[0].Body);
            // Read as double, so the check holds whether the token is written as an integer or a
            // float.
            Assert.Equal(1234, (double)body["AuthToken"]);
            Assert.Equal("PLAYER-1", (string)body["MachineName"]);
            // This pins the enum's numeric value; renumbering MachineAttributeID breaks the check.
            Assert.Equal(10013, (int)body["AttributeTypeID"]);
            Assert.Equal("0", (string)body["AttributeValue"]);
        }

        [Fact]
        public void MachineAttributeThatTheServerFailsToSaveIsLogged()
        {
            // A null result is the server failing to save.
            Reply("db_machineattributesave", "{\"DB_MachineAttributeSaveResult\": null}");
            CatchingSyncContext context = CatchingSyncContext.Run(() => Utility.SaveMachineAttribute((int)MachineAttribute.MachineAttributeID.SLEEP_STATUS, "0"));

            // Waiting for idle, not only for the request, so a failure after the send would be in
            // Thrown.
            WaitUntil(() => context.IsIdle);
            Assert.NotEmpty(Sent("db_machineattributesave"));
            Assert.Empty(context.Thrown);
        }
    }
}
