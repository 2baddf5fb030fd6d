using System;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using Xunit;

namespace DorreZo.Tests
{
    public class UtilsTests : JobTestBase
    {
        [Fact]
        public void UsAddressShowsAStreetRangeOnlyWhenTheNumbersDiffer()
        {
            // Both spaces after the range are part of the expected format.
            Assert.Equal("10 - 20  Main St Springfield 12345 USA", Utility.GetLocationAddress(new MachineLocation { Country = "USA", From = "10", To = "20", Address = "Main St", City = "Springfield", Zip = "12345" }));
            // With equal From and To, a single number is shown.
            Assert.Equal("10  Main St Springfield 12345 USA", Utility.GetLocationAddress(new MachineLocation { Country = "USA", From = "10", To = "10", Address = "Main St", City = "Springfield", Zip = "12345" }));
        }

        [Fact]
        public void HeartbeatThatTheServerRefusesIsLogged()
        {
            MachineLocalPreferenceManager.Instance.MachineName = "PLAYER-1";
            // No reply is registered for UpdatePlayerStatus; the failure must be logged, not
            // thrown on the context.
            CatchingSyncContext context = CatchingSyncContext.Run(() => Utility.SendScreenshot(false));

            // The test waits until queued work has finished, so late exceptions are in Thrown.
            WaitUntil(() => context.IsIdle);
            Assert.NotEmpty(Sent("UpdatePlayerStatus"));
            Assert.Empty(context.Thrown);
        }
    }
}
