using System.IO;
using System.Linq;
using System.Threading;
using DorreZo.DownloadClient;
using DorreZo.Manager;
using DorreZo.Models.ResponseData;
using DorreZo.Service;
using DorreZo.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorreZo.Tests
{
    /// <summary>
    /// Under Mono, MediaDownloadService.StartService stops at PrepareNextDownload and the completion
    /// at OnDownloadComepleted (both name PlayerActivity), so the tests drive what these call:
    /// the downloader (subscribed as StartService does) and the status report.
    /// </summary>
    public class MediaDownloadTests : JobTestBase
    {
        private const string StatusTemplate = "db_reportmediafilestatus";
        private readonly MediaInfo _item = new MediaInfo { MediaID = 5, FileName = "clip.mp4", FileSize = 4, IsExistsOnServer = true, MediaBlockId = 8, PlayBlockId = 9 };

        public MediaDownloadTests()
        {
            FileUtils.Instance.WriteFileAsync(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig { MachineApplicationId = 31, ChannelId = 7 });
        }

        [Fact]
        public void QueuedMediaIsDownloadedIntoTheMediaFolderAndReported()
        {
            File.WriteAllBytes(Path.Combine(DataFolder, "media", "5"), new byte[] { 1, 2, 3, 4 });
            MachineLocalPreferenceManager.Instance.AuthToken = 4711;
            string file = Path.Combine(FileUtils.Instance.MediaDirectory.FullName, "clip.mp4");

            Downloader.Instance.SubscribeDownloader(MediaDownloadService.Instance);
            CatchingSyncContext.Run(() => Downloader.Instance.StartDownload(_item));
            WaitUntil(() => File.Exists(file));
            MediaDownloadService.Instance.ReportDownloadFileStatus(_item);
            WaitUntil(() => Sent(StatusTemplate).Count > 0);

            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(file));
            Assert.False(File.Exists(file + ".tmp"));
            JObject report = JObject.Parse(Sent(StatusTemplate)[0].Body);
            Assert.Equal(4711d, (double)report["authToken"]);
            Assert.Equal(new[] { 5, 31, 7, 8, 9 }, new[] { "MediaID", "MachineApplicationID", "ChannelID", "MediaBlockID", "PlayblockID" }.Select(k => (int)report["mediaFileStatusDTO"][k]));
        }

        [Fact]
        public void NoStatusIsReportedWithoutAnAuthToken()
        {
            MachineLocalPreferenceManager.Instance.AuthToken = 0;

            MediaDownloadService.Instance.ReportDownloadFileStatus(_item);

            Thread.Sleep(1000);
            Assert.Empty(Sent(StatusTemplate));
        }
    }
}
