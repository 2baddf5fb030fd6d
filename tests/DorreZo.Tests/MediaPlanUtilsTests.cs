using System.Collections.Generic;
using System.Linq;
using DorreZo.Models.ResponseData;
using DorreZo.Utils;
using Xunit;

namespace DorreZo.Tests
{
    public class MediaPlanUtilsTests
    {
        private static MediaInfo Item(string name, int playBlockSequence, int playBlockId, int mediaBlockId, int noMediaFiles)
        {
            return new MediaInfo { FileName = name, PlayBlockSequence = playBlockSequence, PlayBlockId = playBlockId, MediaBlockId = mediaBlockId, NoMediaFiles = noMediaFiles };
        }

        [Fact]
        public void PlayListRotatesEachMediaBlockAcrossRefills()
        {
            // Play block 2 comes first by sequence; media block 7 gives two of its three files a
            // pass, media block 8 (NoMediaFiles 0) all of its files.
            var plan = new List<MediaInfo>
            {
                Item("A", 2, 20, 7, 2), Item("B", 2, 20, 7, 2), Item("C", 2, 20, 7, 2),
                Item("X", 1, 10, 8, 0), Item("Y", 1, 10, 8, 0),
            };
            // The same dictionary is passed to both calls; it carries each media block's rotation
            // from one refill to the next.
            var offsets = new Dictionary<long, int>();

            var first = MediaPlanUtils.GeneratePlayList(plan, offsets).Select(m => m.FileName);
            var second = MediaPlanUtils.GeneratePlayList(plan, offsets).Select(m => m.FileName);

            // Block 8 comes first by sequence with all its files, X Y; block 7 gives two of three:
            // A B.
            Assert.Equal(new[] { "X", "Y", "A", "B" }, first);
            // On the refill block 7 moves on by two: C, then wraps to A.
            Assert.Equal(new[] { "X", "Y", "C", "A" }, second);
            // Making the play list leaves the plan itself unchanged.
            Assert.Equal(5, plan.Count);
        }
    }
}
