using System.IO;
using DorreZo.Models.ResponseData;
using Xunit;

namespace DorreZo.Tests
{
    public class MediaInfoTests : JobTestBase
    {
        /// <summary>
        /// The type ID wins first, so 20 gives DB_BROADCAST despite .mp4. Links come next, then the
        /// last extension, in any case ("clip.final.MP4" is VIDEO). With no extension the type is
        /// UNKNOWN.
        /// </summary>
        [Theory]
        [InlineData(10, "song", MediaInfo.MediaType.TIDAL)]
        [InlineData(20, "x.mp4", MediaInfo.MediaType.DB_BROADCAST)]
        [InlineData(0, "rtsp://cam/live", MediaInfo.MediaType.RTSP)]
        [InlineData(0, "https://host/ytplayer?v=1", MediaInfo.MediaType.YOUTUBE)]
        [InlineData(0, "https://host/page.html", MediaInfo.MediaType.LINK)]
        [InlineData(0, "clip.final.MP4", MediaInfo.MediaType.VIDEO)]
        [InlineData(0, "movie.flv", MediaInfo.MediaType.FLV)]
        [InlineData(0, "photo.JPG", MediaInfo.MediaType.IMAGE)]
        [InlineData(0, "doc.pdf", MediaInfo.MediaType.PDF)]
        [InlineData(0, "noext", MediaInfo.MediaType.UNKNOWN)]
        public void MediaTypeComesFromTypeIdThenLinkThenExtension(int mediaTypeId, string fileName, MediaInfo.MediaType expected)
        {
            var mediaInfo = new MediaInfo { MediaTypeID = mediaTypeId, FileName = fileName };

            Assert.Equal(expected, mediaInfo.GetMediaType());
        }

        /// <summary>An item that may play every day at any time, with its file of 4 bytes.</summary>
        private static MediaInfo Playable(int mediaId, string fileName)
        {
            return new MediaInfo
            {
                MediaID = mediaId, FileName = fileName, FileSize = 4, MFFromTime = 0, MFToTime = 86400,
                Monday = true, Tuesday = true, Wednesday = true, Thursday = true, Friday = true, Saturday = true, Sunday = true,
            };
        }

        [Fact]
        public void LocalFilesThatAreMissingOrPartialAreNotPlayed()
        {
            // Two bytes against a FileSize of 4 make this file partial, so it must not be played.
            File.WriteAllText(Playable(2, "partial.mp3").GetLocalPath(), "ab");
            File.WriteAllText(Playable(4, "whole.mp3").GetLocalPath(), "abcd");

            Assert.Null(MediaInfo.GetValidMediaToBePlayed(Playable(1, "missing.mp3")));
            Assert.Null(MediaInfo.GetValidMediaToBePlayed(Playable(2, "partial.mp3")));
            Assert.Null(MediaInfo.GetValidMediaToBePlayed(Playable(3, "missing.mp4")));
            Assert.NotNull(MediaInfo.GetValidMediaToBePlayed(Playable(4, "whole.mp3")));
        }
    }
}
