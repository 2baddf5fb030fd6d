using System;
using System.Collections.Generic;
using System.IO;
using DorreZo.Models;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using Xunit;

namespace DorreZo.Tests
{
    public class MediaCleanupTests : JobTestBase
    {
        private static string OldMediaFile(string name)
        {
            string path = Path.Combine(FileUtils.Instance.MediaDirectory.FullName, name);
            File.WriteAllText(path, "media");
            // A last write 40 days back is past the 30 days in the method's name, so only the plan
            // or the current download can keep a file.
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-40));
            return path;
        }

        [Fact]
        public void CleanupOfAnAudioChannelKeepsPlannedAndDownloadingFilesAndDeletesOldOnes()
        {
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_PLAYER_CONFIG, new PlayerConfig { ContentType = "A" });
            FileUtils.Instance.WriteFile(FileUtils.FILENAME_MEDIA_PLAN, new List<MediaInfo> { new MediaInfo { FileName = "song.mp3" } });
            string planned = OldMediaFile("song.mp3");
            string downloading = OldMediaFile("next.mp3");
            string expired = OldMediaFile("gone.mp3");
            // This file is neither planned nor new, so only its being the current download keeps
            // it.
            PlayerApp.Instance.CurrentDownloadingMediaFileName = "next.mp3";

            FileUtils.Instance.DeleteExpiredMediaFiles30DaysOld();

            Assert.True(File.Exists(planned));
            Assert.True(File.Exists(downloading));
            Assert.False(File.Exists(expired));
            // The cleanup also marks the planned item as present locally in the saved plan.
            Assert.True(FileUtils.Instance.GetMediaPlan()[0].IsExistsLocal);
        }
    }
}
