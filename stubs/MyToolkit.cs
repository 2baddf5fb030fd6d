// Stand-in for MyToolkit.Multimedia (looks up a YouTube video's stream address on YouTube).
// YouTube cannot be reached here, so no stream is ever found.
using System;
using System.Threading.Tasks;

namespace MyToolkit.Multimedia
{
    public enum YouTubeQuality
    {
        QualityLow,
        QualityHigh
    }

    public class YouTubeUri
    {
        public Uri Uri { get; internal set; }
    }

    public static class YouTube
    {
        /// <summary>
        /// Fails as the library does when no stream in the quality range is found.
        /// </summary>
        public static Task<YouTubeUri> GetVideoUriAsync(string youTubeId, YouTubeQuality minQuality, YouTubeQuality maxQuality)
        {
            return Task.FromException<YouTubeUri>(new Exception("No video stream found for YouTube video " + youTubeId + ": YouTube cannot be reached."));
        }
    }
}
