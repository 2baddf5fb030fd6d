/*
 * Extends the widget settings with a player's runtime state: a media queue, the current media, and
 * the window and activity objects. Two index properties move CurrentPlayIndex as a side effect of
 * being read. MediaQueue starts empty for each new instance and is not copied from the source
 * settings.
 */
using DorreZo.SolveTraPlayer.UI;
using DorreZo.Models.ResponseData;
using System.Collections.Generic;

namespace DorreZo.Models
{
    public class SolveTraPlayerSettings : SolveTraWidgetSettings
    {
        public List<MediaInfo> MediaQueue { get; } = new List<MediaInfo>();
        public SolveTraPlayerSettings(SolveTraWidgetSettings solveTraWidgetSettings) : base(solveTraWidgetSettings)
        {
        }
        public MediaInfo CurrentMediaInfo { get; set; }
        public SolveTraPlayerWindow SolveTraPlayerWindow { get; set; }
        public SolveTraPlayerActivity SolveTraPlayerActivity { get; set; }

        /// <summary>
        /// Post-increment read: with CurrentPlayIndex at 3, it returns 3 and leaves 4, so every
        /// read advances the index, and nothing bounds it by queue or plan size.
        /// </summary>
        public int GetAndIncrementPlayIndex
        {
            get
            {
                CurrentPlayIndex = CurrentPlayIndex + 1;
                return CurrentPlayIndex - 1;
            }
        }

        /// <summary>
        /// Pre-decrement read: with CurrentPlayIndex at 3, it returns 2 and leaves 2, and nothing
        /// stops it going below 0.
        /// </summary>
        public int DecrementAndGetPlayIndex
        {
            get
            {
                var newValue = CurrentPlayIndex - 1;
                CurrentPlayIndex = newValue;
                return newValue;
            }
        }
    }
}
