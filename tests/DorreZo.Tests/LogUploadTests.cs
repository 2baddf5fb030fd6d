using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorreZo.Manager;
using DorreZo.Models.RequestData;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorreZo.Tests
{
    /// <summary>B11: LogManager keeps log entries and ReportPlayerLogs (called by CommandsService's loop) uploads them.</summary>
    public class LogUploadTests : JobTestBase
    {
        public LogUploadTests()
        {
            FileUtils.Instance.WriteFileAsync(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig { MachineID = 7, Logging = "1" });
        }

        /// <summary>Reads the kept log file without touching LogManager's list; a file being rewritten counts as kept.</summary>
        private static bool AnyEntryKept()
        {
            List<PlayerLog> kept = FileUtils.Instance.GetPlayerLogs();
            return kept == null || kept.Any(l => l.LogMessage.StartsWith("entry "));
        }

        [Fact]
        public void KeptLogsAreUploadedInBatchesOfHundredAndCleared()
        {
            for (int i = 0; i < 150; i++)
                LogManager.Instance.Log("entry " + i, 1);
            Reply("saveplayerlogs", "{}");

            LogManager.Instance.ReportPlayerLogs();

            WaitUntil(() => !AnyEntryKept());
            Assert.Equal(2, Sent("saveplayerlogs").Count);
            JObject first = JObject.Parse(Sent("saveplayerlogs")[0].Body);
            JObject second = JObject.Parse(Sent("saveplayerlogs")[1].Body);
            Assert.Equal(7, (int)first["MachineID"]);
            Assert.Equal(100, first["Logs"].Count());
            Assert.Equal("entry 0", (string)first["Logs"][0]["LogMessage"]);
            Assert.Equal("entry 100", (string)second["Logs"][0]["LogMessage"]);
        }

        [Fact]
        public void LogsAreKeptWhenTheUploadFails()
        {
            LogManager.Instance.Log("entry 0", 1);

            LogManager.Instance.ReportPlayerLogs();

            WaitUntil(() => Sent("saveplayerlogs").Count > 0);
            Thread.Sleep(500);
            Assert.True(AnyEntryKept());
        }
    }
}
