namespace DorreZo.Utils
{
    using Models.ResponseData;
    using System.Collections.Generic;
    using System.Linq;

    public static class MediaPlanUtils
    {
        /// <summary>
        /// Builds one pass of the plan's play order as a new list; the plan itself is not changed.
        /// Play blocks play in PlayBlockSequence order (plan order for equal sequences). Within a
        /// play block, its media blocks follow one another in plan order, and each gives
        /// NoMediaFiles of its files (all of them when NoMediaFiles is 0 or less, or more than the
        /// block holds). The files are taken in plan order, in rotation, starting at
        /// offsets[MediaBlockId]; the offset then moves past the files taken, so the next call
        /// carries on with the following files. Example: a media block of files A, B, C with
        /// NoMediaFiles 2 gives A B, then C A, then B C.
        /// </summary>
        public static List<MediaInfo> GeneratePlayList(List<MediaInfo> mediaPlan, Dictionary<long, int> offsets)
        {
            var playList = new List<MediaInfo>();

            var playBlocks = mediaPlan
                .GroupBy(m => new { m.PlayBlockSequence, m.PlayBlockId })
                .OrderBy(g => g.Key.PlayBlockSequence);

            foreach (var playBlock in playBlocks)
            {
                foreach (var mediaBlock in playBlock.GroupBy(m => m.MediaBlockId))
                {
                    List<MediaInfo> files = mediaBlock.ToList();

                    int count = files[0].NoMediaFiles;
                    if (count <= 0 || count > files.Count)
                        count = files.Count;

                    offsets.TryGetValue(mediaBlock.Key, out int offset);
                    offset %= files.Count;

                    for (int i = 0; i < count; i++)
                    {
                        playList.Add(files[(offset + i) % files.Count]);
                    }

                    offsets[mediaBlock.Key] = (offset + count) % files.Count;
                }
            }

            return playList;
        }
    }
}
