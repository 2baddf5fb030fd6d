using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.Service;
using DorreZo.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorreZo.Tests
{
    /// <summary>B6: ReportMediaFilePlayedStatusListService's report (the method its loop calls).</summary>
    public class PlayedStatusTests : JobTestBase
    {
        public PlayedStatusTests()
        {
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig { MachineApplicationId = 42 });
            // Only MediaID 1 is local, yet the test expects 3 files with 1 missing, so the URL
            // entry counts toward the total but not as missing.
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_MEDIA_PLAN, new List<MediaInfo>
            {
                new MediaInfo { MediaID = 1, FileName = "a.mp4", IsExistsOnServer = true, IsExistsLocal = true },
                new MediaInfo { MediaID = 2, FileName = "b.mp4", IsExistsOnServer = true },
                new MediaInfo { MediaID = 3, FileName = "http://example.com/page", IsExistsOnServer = true },
            });
            // This pending entry, MediaID 11, is what the played report must send.
            PlayerApp.Instance.LastMediaPlayedStatusList = new List<MediaFileStatus> { new MediaFileStatus { MachineApplicationID = 42, MediaID = 11 } };
        }

        private static void ReportMediaFilePlayedStatusList()
        {
            // The method is private and found by name, so renaming it makes GetMethod return null
            // and the test fail at run time.
            typeof(ReportMediaFilePlayedStatusListService).GetMethod("ReportMediaFilePlayedStatusList", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(ReportMediaFilePlayedStatusListService.Instance, null);
        }

        [Fact]
        public void PlayedListIsSentAndClearedThenMissingFilesAreCounted()
        {
            Reply("db_reportmediafileplaystatus", "{}");
            Reply("db_reportmediaplanfilesstatus", "{}");

            ReportMediaFilePlayedStatusList();

            // Only the counts request is waited for, because the played request is expected to
            // have been sent before it.
            WaitUntil(() => Sent("db_reportmediaplanfilesstatus").Count > 0);
            JObject played = JObject.Parse(Sent("db_reportmediafileplaystatus")[0].Body);
            Assert.Equal(11, (int)played["mediaFileStatusDTOs"][0]["MediaID"]);
            // The list is cleared only after the played report has been answered.
            Assert.Empty(PlayerApp.Instance.LastMediaPlayedStatusList);
            JObject counts = JObject.Parse(Sent("db_reportmediaplanfilesstatus")[0].Body);
            Assert.Equal(42, (int)counts["machineApplicationId"]);
            Assert.Equal(3, (int)counts["totalFiles"]);
            Assert.Equal(1, (int)counts["missingFiles"]);
        }

        [Fact]
        public void MediaPlayedWhileTheReportIsUnderwayIsKeptForTheNextReport()
        {
            Reply("db_reportmediafileplaystatus", "{}");
            Reply("db_reportmediaplanfilesstatus", "{}");
            // The stand-in records each request under this lock before it answers, so holding the
            // lock holds the answer back.
            object requests = Backend.GetType().GetField("_requests", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Backend);
            lock (requests)
            {
                // The request is now held, so the entry added below arrives after the list was
                // read for sending.
                ReportMediaFilePlayedStatusList();
                List<MediaFileStatus> played = PlayerApp.Instance.LastMediaPlayedStatusList;
                played.Add(new MediaFileStatus { MachineApplicationID = 42, MediaID = 12 });
                // Writing the list back through the setter makes the addition count even if the
                // getter returns a copy.
                PlayerApp.Instance.LastMediaPlayedStatusList = played;
            }

            WaitUntil(() => Sent("db_reportmediaplanfilesstatus").Count > 0);
            Assert.Equal(11, (int)JObject.Parse(Sent("db_reportmediafileplaystatus")[0].Body)["mediaFileStatusDTOs"].Single()["MediaID"]);
            // Only the sent entry is removed; 12 must survive for the next report.
            Assert.Equal(12, Assert.Single(PlayerApp.Instance.LastMediaPlayedStatusList).MediaID);
        }

        [Fact]
        public void PlayedListIsKeptWhenTheServerDoesNotAnswer()
        {
            // No reply is registered here, so the played report gets no answer.
            ReportMediaFilePlayedStatusList();

            WaitUntil(() => Sent("db_reportmediafileplaystatus").Count > 0);
            // This gives the report time to act on the missing answer before the test checks that
            // nothing was cleared.
            Thread.Sleep(500);
            Assert.Equal(11, Assert.Single(PlayerApp.Instance.LastMediaPlayedStatusList).MediaID);
        }
    }
}
