/*
 * Describes one widget on a screen layout: identifiers tying it to a playblock, its placement and
 * size, and colours and opacities for body, head and background. It also holds settings for the
 * date and time, countdown, RSS, image, weather, text and font kinds of widget. Almost every
 * instance property carries DataMember. CountDate and LastUpdatedOn are backed by fields that
 * start fifty years before construction time. ContainerID, SubContainerID and the SolveTra group
 * hold extra state without DataMember, and a few static strings name widget types and a channel.
 */
using System;
using System.Runtime.Serialization;

namespace DorreZo.Models.ResponseData
{
    public class ScreenDesign
    {
        [DataMember] public int ScreenDesignID { get; set; }
        /// <summary>
        /// ID is a string kept apart from the integer ScreenDesignID, and nothing in this class
        /// relates the two.
        /// </summary>
        [DataMember] public string ID { get; set; }
        [DataMember] public int PlayblockID { get; set; }
        [DataMember] public string WidgetType { get; set; }
        /// <summary>
        /// Known WidgetTypeID values. Being static, they belong to the type and are not part of any
        /// instance's data.
        /// </summary>
        public static readonly string WIDGET_TYPE_ID_SOLVETRA = "channelmedia";
        public static readonly string WIDGET_TYPE_ID_GLOBAL_CHANNEL = "globalchannel";
        public static readonly string WIDGET_TYPE_ID_NRK_CHANNEL = "nrktv";
        [DataMember] public string WidgetTypeID { get; set; }
        /// <summary>
        /// Nothing here derives one coordinate or size from another. X, Y, X2, Y2, Width, Height
        /// and Proportion are stored independently, so any consistency between them is up to the
        /// code that sets them.
        /// </summary>
        [DataMember] public double X { get; set; }
        [DataMember] public double Y { get; set; }
        [DataMember] public double X2 { get; set; }
        [DataMember] public double Y2 { get; set; }
        [DataMember] public double Width { get; set; }
        [DataMember] public double Height { get; set; }
        [DataMember] public double Proportion { get; set; }
        [DataMember] public bool IsResizable { get; set; }
        [DataMember] public bool IsSettingEnable { get; set; }
        [DataMember] public string FontColor { get; set; }
        [DataMember] public double FontOpacity { get; set; }
        [DataMember] public bool IsShowBG { get; set; }
        [DataMember] public string BGColor { get; set; }
        [DataMember] public double BGOpacity { get; set; }


        [DataMember] public string BodyBGColor { get; set; }
        [DataMember] public string BodyFontColor { get; set; }
        [DataMember] public bool IsShowBodyBG { get; set; }


        [DataMember] public string HeadBGColor { get; set; }
        [DataMember] public string HeadFontColor { get; set; }
        [DataMember] public bool IsShowHeadBG { get; set; }
        [DataMember] public bool IsHeadColor { get; set; }

        [DataMember] public int DigitalType { get; set; }
        [DataMember] public bool IsShowDate { get; set; }
        [DataMember] public bool IsShowTime { get; set; }

        [DataMember] public string CountTitle { get; set; }
        [DataMember] public string CountTrailText { get; set; }
        /// <summary>
        /// Each new instance starts with the local time at construction minus 50 years, not null.
        /// For an object built at time T, CountDate reads T less 50 years until it is set.
        /// </summary>
        private DateTime? _countDate = DateTime.Now.AddYears(-50);

        /// <summary>
        /// The property only stores and returns the field, so any setter call replaces the default
        /// with the value given, null included.
        /// </summary>
        [DataMember]
        public DateTime? CountDate
        {
            get { return _countDate; }
            set { _countDate = value; }
        }

        [DataMember] public bool IsYear { get; set; }
        [DataMember] public string YearText { get; set; }
        [DataMember] public bool IsMonth { get; set; }
        [DataMember] public string MonthText { get; set; }
        [DataMember] public bool IsDay { get; set; }
        [DataMember] public string DayText { get; set; }
        [DataMember] public bool IsHours { get; set; }
        [DataMember] public string HoursText { get; set; }
        [DataMember] public bool IsMinutes { get; set; }
        [DataMember] public string MinutesText { get; set; }
        [DataMember] public bool IsSeconds { get; set; }
        [DataMember] public string SecondsText { get; set; }
        [DataMember] public bool IsTrailingText { get; set; }
        [DataMember] public string TrailingText { get; set; }
        [DataMember] public bool IsCountBGTransparent { get; set; }
        /// <summary>
        /// These counts are stored as given and are not computed from CountDate.
        /// </summary>
        [DataMember] public int Weeks { get; set; }
        [DataMember] public int Days { get; set; }
        [DataMember] public int Hours { get; set; }
        [DataMember] public int Minutes { get; set; }
        [DataMember] public int Seconds { get; set; }

        [DataMember] public int RSSType { get; set; }
        [DataMember] public string RSSFeed { get; set; }
        [DataMember] public bool IsNotShowOlder { get; set; }
        [DataMember] public bool IsShowPictures { get; set; }

        [DataMember] public string TemplateToTake { get; set; }
        [DataMember] public int NoOfItems { get; set; }
        [DataMember] public string LocatePosition { get; set; }


        [DataMember] public string Title { get; set; }
        [DataMember] public string ImageBase64 { get; set; }
        [DataMember] public string ImageUrl { get; set; }
        [DataMember] public string Filename { get; set; }
        /// <summary>
        /// ImageHeight and ImageWidth are strings, unlike the double Width and Height above.
        /// </summary>
        [DataMember] public string ImageHeight { get; set; }
        [DataMember] public string ImageWidth { get; set; }
        [DataMember] public bool IsNoDisplay { get; set; }
        [DataMember] public string UUID { get; set; }

        [DataMember] public bool ShowCity { get; set; }
        [DataMember] public bool ShowVertical { get; set; }
        [DataMember] public int WeatherFor { get; set; }
        [DataMember] public int WeatherFormat { get; set; }

        [DataMember] public string UserText { get; set; }


        [DataMember] public int FontSize { get; set; }
        [DataMember] public string FontName { get; set; }

        /// <summary>
        /// These are five independent alignment flags, and nothing here stops several of them being
        /// true at once.
        /// </summary>
        [DataMember] public bool IsLeft { get; set; }
        [DataMember] public bool IsTop { get; set; }
        [DataMember] public bool IsCenter { get; set; }
        [DataMember] public bool IsRight { get; set; }
        [DataMember] public bool IsBottom { get; set; }


        [DataMember] public int LastUpdatedBy { get; set; }
        /// <summary>
        /// Follows the same default rule as _countDate: construction time minus 50 years until any
        /// set replaces it, null included.
        /// </summary>
        private DateTime? _lastUpdatedOn = DateTime.Now.AddYears(-50);

        [DataMember]
        public DateTime? LastUpdatedOn
        {
            get { return _lastUpdatedOn; }
            set { _lastUpdatedOn = value; }
        }

        [DataMember] public bool DoDelete { get; set; }

        [DataMember] public string JsonString { get; set; }

        /// <summary>
        /// The internal setters let only code in the same assembly assign these two values. Unlike
        /// most properties here, they carry no DataMember mark.
        /// </summary>
        public string ContainerID { get; internal set; }
        public string SubContainerID { get; internal set; }

        /// <summary>
        /// The SolveTra fields below are runtime layout state for a widget shown inside an embedded
        /// channel. They are not marked DataMember.
        /// </summary>
        public int
            SolveTraChannelPlayblockID { get; set; }
        public bool
            IsSolveTraChannelPortrait { get; set; }
        public bool
            IsSolveTraUseMediaFromPlayBlock { get; set; }
        public int
            SolveTraWidgetID { get; set; }
        public int
            SolveTraWidgetPlayblockID { get; set; }
        public double
            SolveTraWidgetMaxWidth { get; set; }
        public double
            SolveTraWidgetMaxHeight { get; set; }
        public double
            SolveTraWidgetScaleX { get; set; }
        public double
            SolveTraWidgetScaleY { get; set; }
        public double
            SolveTraWidgetX { get; set; }
        public double
            SolveTraWidgetY { get; set; }
        /// <summary>
        /// These SolveTra position and size values are strings, while the scale and max values
        /// above are doubles, so combining them needs parsing.
        /// </summary>
        public string
            SolveTraPositionWBeforeScaled { get; set; }
        public string
            SolveTraPositionHBeforeScaled { get; set; }
        public string
            SolveTraPositionX { get; set; }
        public string
            SolveTraPositionY { get; set; }
        public string
            SolveTraWidth { get; set; }
        public string
            SolveTraHeight { get; set; }

        /// <summary>
        /// A static string value for a channel, kept on the type rather than on each instance.
        /// </summary>
        public static readonly string
            WIDGET_CHANNEL_FOR_VGTV = "VGTV";
    }
}
