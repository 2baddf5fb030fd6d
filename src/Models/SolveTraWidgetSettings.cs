/*
 * Holds one widget's placement, scale and playback state within a channel playblock. It can copy
 * that state property by property from another instance, either at construction or later through
 * UpdateSolveTraWidgetSettings. Both paths share one private copy routine, so they copy the same
 * set of properties.
 */
using DorreZo.Models.ResponseData;
using System.Collections.Generic;

namespace DorreZo.Models
{
    public class SolveTraWidgetSettings
    {
        public int ChannelPlayblockID { get; set; }
        public int ChannelID { get; set; }
        public int CurrentPlayIndex { get; set; }
        public bool IsChannelPortrait { get; set; }
        public bool IsUseMediaFromPlayBlock { get; set; }
        /// <summary>
        /// An empty list for the parameterless constructor. The copy constructor replaces it with
        /// the source's list.
        /// </summary>
        public List<MediaInfo> MediaPlan { get; set; } = new List<MediaInfo>();
        public int WidgetID { get; set; }
        public int WidgetPlayblockID { get; set; }
        public double WidgetMaxWidth { get; set; }
        public double WidgetMaxHeight { get; set; }
        public double WidgetScaleX { get; set; }
        public double WidgetScaleY { get; set; }
        public double WidgetX { get; set; }
        public double WidgetY { get; set; }
        public double WidthBeforeScaled { get; set; }
        public double HeightBeforeScaled { get; set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public SolveTraWidgetSettings()
        {
        }

        /// <summary>
        /// Overwrites this instance's widget properties from the argument. Called on a
        /// SolveTraPlayerSettings, it leaves MediaQueue, CurrentMediaInfo, and the window and
        /// activity references untouched.
        /// </summary>
        public void UpdateSolveTraWidgetSettings(SolveTraWidgetSettings solveTraWidgetSettings)
        {
            SetSolveTraWidgetSettings(solveTraWidgetSettings);
        }

        /// <summary>
        /// The field initializers run first, and the copy then overwrites them, including the empty
        /// MediaPlan.
        /// </summary>
        public SolveTraWidgetSettings(SolveTraWidgetSettings solveTraWidgetSettings)
        {
            SetSolveTraWidgetSettings(solveTraWidgetSettings);
        }

        /// <summary>
        /// Copies all twenty properties, and a null argument throws NullReferenceException at the
        /// first read. MediaPlan is assigned by reference, so afterwards both objects share one
        /// list, and an item added through either shows in both.
        /// </summary>
        private void SetSolveTraWidgetSettings(SolveTraWidgetSettings solveTraWidgetSettings)
        {
            ChannelPlayblockID = solveTraWidgetSettings.ChannelPlayblockID;
            ChannelID = solveTraWidgetSettings.ChannelID;
            CurrentPlayIndex = solveTraWidgetSettings.CurrentPlayIndex;
            IsChannelPortrait = solveTraWidgetSettings.IsChannelPortrait;
            IsUseMediaFromPlayBlock = solveTraWidgetSettings.IsUseMediaFromPlayBlock;
            WidgetID = solveTraWidgetSettings.WidgetID;
            WidgetPlayblockID = solveTraWidgetSettings.WidgetPlayblockID;
            WidgetMaxWidth = solveTraWidgetSettings.WidgetMaxWidth;
            WidgetMaxHeight = solveTraWidgetSettings.WidgetMaxHeight;
            WidgetScaleX = solveTraWidgetSettings.WidgetScaleX;
            WidgetScaleY = solveTraWidgetSettings.WidgetScaleY;
            WidgetX = solveTraWidgetSettings.WidgetX;
            WidgetY = solveTraWidgetSettings.WidgetY;
            WidthBeforeScaled = solveTraWidgetSettings.WidthBeforeScaled;
            HeightBeforeScaled = solveTraWidgetSettings.HeightBeforeScaled;
            PositionX = solveTraWidgetSettings.PositionX;
            PositionY = solveTraWidgetSettings.PositionY;
            Width = solveTraWidgetSettings.Width;
            Height = solveTraWidgetSettings.Height;
            MediaPlan = solveTraWidgetSettings.MediaPlan;
        }
    }
}
