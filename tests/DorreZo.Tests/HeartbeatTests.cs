using DorreZo.Manager;
using DorreZo.Service;
using Xunit;

namespace DorreZo.Tests
{
    public class HeartbeatTests : JobTestBase
    {
        [Fact]
        public void HeartbeatReportsTheMachineToTheServer()
        {
            MachineLocalPreferenceManager.Instance.MachineName = "PLAYER-1";
            Reply("UpdatePlayerStatus", "{\"Status\": true}");

            HeartbeatService.Instance.StartService();
            try
            {
                WaitUntil(() => Sent("UpdatePlayerStatus").Count > 0);
            }
            finally
            {
                // In finally so the heartbeat thread stops even when the wait fails.
                HeartbeatService.Instance.StopService();
            }

            Assert.Contains("\"machineName\":\"PLAYER-1\"", Sent("UpdatePlayerStatus")[0].Body);
        }

        [Fact]
        public void AHeartbeatTheServerDoesNotTakeReadsAsNotSent()
        {
            // No reply is set for the heartbeat here, so the server does not take it.
            Assert.False(WcfClient.Instance.SendOMHeartBeatScreen("PLAYER-1", null).Result);
        }
    }
}
