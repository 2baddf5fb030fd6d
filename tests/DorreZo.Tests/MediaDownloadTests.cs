using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using DorreZo.DownloadClient;
using DorreZo.Listener;
using DorreZo.Manager;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.Service;
using DorreZo.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorreZo.Tests
{
    /// <summary>
    /// Under Mono, MediaDownloadService.StartService stops at PrepareNextDownload and the completion
    /// at OnDownloadCompleted (both name PlayerActivity), so the tests drive what these call:
    /// the downloader (subscribed as StartService does) and the status report.
    /// </summary>
    public class MediaDownloadTests : JobTestBase
    {
        private const string StatusTemplate = "db_reportmediafilestatus";
        /// <summary>
        /// FileSize 4 matches the four bytes served for MediaID 5; IsExistsOnServer is true so a
        /// download is attempted.
        /// </summary>
        private readonly MediaInfo _item = new MediaInfo { MediaID = 5, FileName = "clip.mp4", FileSize = 4, IsExistsOnServer = true, MediaBlockId = 8, PlayBlockId = 9 };

        public MediaDownloadTests()
        {
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig { MachineApplicationId = 31, ChannelId = 7 });
        }

        [Fact]
        public void QueuedMediaIsDownloadedIntoTheMediaFolderAndReported()
        {
            // The test server serves media/<MediaID> from the data folder; the 4 bytes here are
            // what the download must save.
            File.WriteAllBytes(Path.Combine(DataFolder, "media", "5"), new byte[] { 1, 2, 3, 4 });
            MachineLocalPreferenceManager.Instance.AuthToken = 4711;
            string file = Path.Combine(FileUtils.Instance.MediaDirectory.FullName, "clip.mp4");

            // The service is subscribed as StartService does. Its completion stops under Mono, so
            // the status report is called directly below.
            Downloader.Instance.SubscribeDownloader(MediaDownloadService.Instance);
            CatchingSyncContext.Run(() => Downloader.Instance.StartDownload(_item));
            WaitUntil(() => File.Exists(file));
            MediaDownloadService.Instance.ReportDownloadFileStatus(_item);
            WaitUntil(() => Sent(StatusTemplate).Count > 0);

            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(file));
            // No .tmp file may be left behind once the download has been moved to its final name.
            Assert.False(File.Exists(file + ".tmp"));
            JObject report = JObject.Parse(Sent(StatusTemplate)[0].Body);
            Assert.Equal(4711d, (double)report["authToken"]);
            // MediaID, MediaBlockID and PlayblockID come from the item; MachineApplicationID 31
            // and ChannelID 7 come from the player config.
            Assert.Equal(new[] { 5, 31, 7, 8, 9 }, new[] { "MediaID", "MachineApplicationID", "ChannelID", "MediaBlockID", "PlayblockID" }.Select(k => (int)report["mediaFileStatusDTO"][k]));
        }

        /// <summary>Keeps what the downloader tells its listener, in order.</summary>
        private sealed class Listener : IDownload
        {
            public readonly List<string> Events = new List<string>();
            public void OnDownloadStarted(MediaInfo mediaInfo) { }
            /// <summary>
            /// Downloader callbacks may arrive on other threads while the test reads Events.
            /// </summary>
            public void OnDownloadProgress(DownloadProgressChangedEventArgs progress, MediaInfo mediaInfo) { lock (Events) Events.Add("progress " + mediaInfo.FileName); }
            public void OnDownloadCompleted(MediaInfo mediaInfo) { lock (Events) Events.Add("completed " + mediaInfo.FileName); }
            public void OnDownloadError(MediaInfo mediaInfo) { lock (Events) Events.Add("error " + mediaInfo.FileName); }
        }

        [Fact]
        public void MediaMissingOnTheServerIsAnErrorAndIsNotSaved()
        {
            var listener = new Listener();
            Downloader.Instance.SubscribeDownloader(listener);

            Downloader.Instance.StartDownload(_item);

            WaitUntil(() => listener.Events.Count > 0);
            // The wait gives any later event time to arrive, so the list must hold the error
            // alone.
            Thread.Sleep(500);
            Assert.Equal(new[] { "error clip.mp4" }, listener.Events);
            Assert.False(File.Exists(Path.Combine(FileUtils.Instance.MediaDirectory.FullName, "clip.mp4")));
        }

        [Fact]
        public void AFailedCompletionDoesNotSilenceTheNextDownloadsProgress()
        {
            // A folder at the final name makes moving the downloaded file into place fail.
            string blocked = Path.Combine(FileUtils.Instance.MediaDirectory.FullName, "blocked.mp4");
            Directory.CreateDirectory(blocked);
            File.WriteAllBytes(Path.Combine(DataFolder, "media", "5"), new byte[] { 1, 2, 3, 4 });
            // A larger file, whose download the test expects to report progress after the failed
            // one.
            File.WriteAllBytes(Path.Combine(DataFolder, "media", "6"), new byte[200000]);
            var listener = new Listener();
            Downloader.Instance.SubscribeDownloader(listener);
            try
            {
                Downloader.Instance.StartDownload(new MediaInfo { MediaID = 5, FileName = "blocked.mp4", FileSize = 4 });
                WaitUntil(() => listener.Events.Contains("error blocked.mp4"));
                Downloader.Instance.StartDownload(new MediaInfo { MediaID = 6, FileName = "next.mp4", FileSize = 200000 });
                WaitUntil(() => listener.Events.Contains("completed next.mp4"));
            }
            finally
            {
                // The folder is removed so that it does not stay in the media directory after this
                // test.
                Directory.Delete(blocked, true);
            }

            Assert.Contains("progress next.mp4", listener.Events);
        }

        [Fact]
        public void StatusReportIsDeliveredOnlyWhenTheServerTakesIt()
        {
            // With no reply set, the report is not taken and the result is false.
            Assert.False(WcfClient.Instance.ReportMediaDownloadFileStatus(4711, new MediaFileStatus()).Result);

            Reply(StatusTemplate, "{}");
            Assert.True(WcfClient.Instance.ReportMediaDownloadFileStatus(4711, new MediaFileStatus()).Result);
        }

        [Fact]
        public void NoStatusIsReportedWithoutAnAuthToken()
        {
            MachineLocalPreferenceManager.Instance.AuthToken = 0;

            MediaDownloadService.Instance.ReportDownloadFileStatus(_item);

            // An absence can only be checked after waiting; with AuthToken 0 no request may go out
            // within that second.
            Thread.Sleep(1000);
            Assert.Empty(Sent(StatusTemplate));
        }
    }
}
