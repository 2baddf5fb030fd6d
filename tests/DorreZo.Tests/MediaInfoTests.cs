using DorreZo.Models.ResponseData;
using Xunit;

namespace DorreZo.Tests
{
    public class MediaInfoTests
    {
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
    }
}
