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
            // Logging "1" makes LogManager keep entries; MachineID 7 is expected in each upload
            // body.
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig { MachineID = 7, Logging = "1" });
        }

        /// <summary>Reads the kept log file without touching LogManager's list; a file being rewritten counts as kept.</summary>
        private static bool AnyEntryKept()
        {
            List<PlayerLog> kept = FileUtils.Instance.GetPlayerLogs();
            // A null read is taken as kept, so a file caught mid-rewrite never ends the wait
            // early.
            return kept == null || kept.Any(l => l.LogMessage.StartsWith("entry "));
        }

        [Fact]
        public void KeptLogsAreUploadedInBatchesOfHundredAndCleared()
        {
            // 150 entries make two uploads: 100 in the first, entries 100 to 149 in the second.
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
        public void LogsAddedDuringAnUploadAreKept()
        {
            LogManager.Instance.Log("entry 0", 1);
            Reply("saveplayerlogs", "{}");

            LogManager.Instance.ReportPlayerLogs();
            LogManager.Instance.Log("entry 1", 1);

            // The file is read once, after the answer has cleared the sent entries, so the read
            // cannot block that write.
            WaitUntil(() => Sent("saveplayerlogs").Count > 0);
            // The wait lets the clearing of the sent entry finish before the file is read, once.
            Thread.Sleep(500);
            List<string> kept = FileUtils.Instance.GetPlayerLogs().Select(l => l.LogMessage).ToList();
            Assert.DoesNotContain("entry 0", kept);
            Assert.Contains("entry 1", kept);
            Assert.Single(Sent("saveplayerlogs"));
        }

        [Fact]
        public void SavingOverAMegabyteTrimsTheOldestAndKeepsTheNewEntry()
        {
            string text = new string('x', 500);
            // 2500 entries of over 500 characters each make about 1.26 MB. One more entry drops
            // the oldest 100, leaving 2400 old ones plus the new: 2401.
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_LOGS, Enumerable.Range(0, 2500).Select(i => new PlayerLog { LogMessage = "old " + i + text }).ToList());

            LogManager.Instance.Log("entry new", 1);

            List<PlayerLog> kept = FileUtils.Instance.GetPlayerLogs();
            Assert.Equal(2401, kept.Count);
            Assert.StartsWith("old 100", kept[0].LogMessage);
            Assert.Equal("entry new", kept.Last().LogMessage);
        }

        [Fact]
        public void LogsFromTwoThreadsAreAllKeptAndEveryWriteSucceeds()
        {
            var listener = new StringTraceListener();
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                var other = new Thread(() => { for (int i = 0; i < 150; i++) LogManager.Instance.Log("entry b" + i, 1); });
                other.Start();
                for (int i = 0; i < 150; i++)
                    LogManager.Instance.Log("entry a" + i, 1);
                other.Join();
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(listener);
            }

            // Writes racing on the same log file would show up as this trace message.
            Assert.DoesNotContain("Error in writing file [" + FileUtils.FILENAME_PLAYER_LOGS, listener.Text.ToString());
            Assert.Equal(300, FileUtils.Instance.GetPlayerLogs().Count);
        }

        private sealed class StringTraceListener : System.Diagnostics.TraceListener
        {
            public readonly System.Text.StringBuilder Text = new System.Text.StringBuilder();
            /// <summary>
            /// Trace output can come from both logging threads at once.
            /// </summary>
            public override void Write(string message) { lock (Text) Text.Append(message); }
            public override void WriteLine(string message) { lock (Text) Text.AppendLine(message); }
        }

        [Fact]
        public void LogsAreKeptWhenTheUploadFails()
        {
            LogManager.Instance.Log("entry 0", 1);

            // No reply is set for saveplayerlogs, so the upload fails and the entry has to stay.
            LogManager.Instance.ReportPlayerLogs();

            WaitUntil(() => Sent("saveplayerlogs").Count > 0);
            Thread.Sleep(500);
            Assert.True(AnyEntryKept());
        }
    }
}
