/*
 * Holds a player's configuration: ids for the application, machine, channel and location, along
 * with playback and media type settings, audio levels and screen position. It also covers side and
 * bottom panel styling, screensaver, licence, touch and sync settings. Many of the switches are
 * strings rather than bools. Two members compute results from the stored values: IsLogging reads
 * Logging, and IsScreenSaverModeOn combines IsScreenSaver, ContentType and the two touch flags.
 */
using System;

using System.Runtime.Serialization;


namespace DorreZo.Models.ResponseData
{
    /// <summary>
    /// [Serializable] opts the whole class into runtime serialization of all its fields, backing
    /// fields included. This is separate from the DataMember marks on the properties.
    /// </summary>
    [Serializable]
    public class
        PlayerConfig
    {
        #region DataMembers

        [DataMember] public int ApplicationId { get; set; }
        [DataMember] public int MachineApplicationId { get; set; }
        [DataMember] public int ChannelId { get; set; }
        [DataMember] public string ChannelName { get; set; }
        [DataMember] public int LocationID { get; set; }
        [DataMember] public int TypeID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string UID { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string PlayerId { get; set; }
        /// <summary>
        /// WebTiming through AutoAudioReport, and many later settings, are strings rather than
        /// bools or numbers. Only Logging's expected form, "1" for on, is shown here, in IsLogging.
        /// </summary>
        [DataMember] public string WebTiming { get; set; }
        [DataMember] public string Imagetypes { get; set; }
        [DataMember] public string AudioTypes { get; set; }
        [DataMember] public string MovieTypes { get; set; }
        [DataMember] public string GeneralTypes { get; set; }
        [DataMember] public string PlChangeMode { get; set; }
        [DataMember] public string AutoAudioFade { get; set; }
        [DataMember] public string VideoPreload { get; set; }
        [DataMember] public string Logging { get; set; }
        [DataMember] public string LogDebug { get; set; }
        [DataMember] public string StatusReport { get; set; }
        [DataMember] public string AutoAudioReport { get; set; }
        [DataMember] public string BackgroundColor { get; set; }
        [DataMember] public string BackgroundSrc { get; set; }
        /// <summary>
        /// Position and size here are strings, unlike the double panel sizes below, so callers must
        /// parse them before doing arithmetic.
        /// </summary>
        [DataMember] public string PositionX { get; set; }
        [DataMember] public string PositionY { get; set; }
        [DataMember] public string PositionW { get; set; }
        [DataMember] public string PositionH { get; set; }
        [DataMember] public string PlayList { get; set; }
        [DataMember] public string AutoAudioList { get; set; }
        [DataMember] public string PlayListID { get; set; }
        [DataMember] public string Audiolevel { get; set; }
        [DataMember] public string AutoaudioLevel { get; set; }
        [DataMember] public string Balance { get; set; }
        [DataMember] public string AutoBalance { get; set; }
        [DataMember] public string RandomPlay { get; set; }
        [DataMember] public string AudioDevice { get; set; }
        [DataMember] public string Audio { get; set; }
        [DataMember] public string TypeOfPlayer { get; set; }
        [DataMember] public string DMDirectory { get; set; }
        [DataMember] public string ApplicationStage { get; set; }
        [DataMember] public string LastFilePlayed { get; set; }
        [DataMember] public string CSVersion { get; set; }
        [DataMember] public bool AutoDisplayOn2 { get; set; }
        [DataMember] public bool ScreenControl { get; set; }
        [DataMember] public int Port { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public int StretchMode { get; set; }
        [DataMember] public bool MainContentIsReduced { get; set; }
        [DataMember] public bool IsSidePanel { get; set; }
        [DataMember] public string SidePanelType { get; set; }
        [DataMember] public string SidePanelBGColor { get; set; }
        [DataMember] public bool SidePanelIsBGImage { get; set; }
        [DataMember] public bool SidePanelIsTransparent { get; set; }
        [DataMember] public string SidePanelBGImageTitle { get; set; }
        /// <summary>
        /// Byte arrays are returned by reference, so a caller that changes the array's contents
        /// changes this configuration too. The property stays null until it is set.
        /// </summary>
        [DataMember] public byte[] SidePanelBGImage { get; set; }
        [DataMember] public string SidePanelRss { get; set; }
        [DataMember] public double SidePanelWidth { get; set; }
        [DataMember] public bool IsBottomPanel { get; set; }
        [DataMember] public string BottomPanelType { get; set; }
        [DataMember] public string BottomPanelBGColor { get; set; }
        [DataMember] public bool BottomPanelIsTransparent { get; set; }
        [DataMember] public bool BottomPanelIsBGImage { get; set; }
        [DataMember] public string BottomPanelBGImageTitle { get; set; }
        [DataMember] public byte[] BottomPanelBGImage { get; set; }
        [DataMember] public double BottomPanelHeight { get; set; }
        [DataMember] public bool SidePanelShowImage { get; set; }
        [DataMember] public bool IsDownloadInServiceHours { get; set; }
        [DataMember] public bool IsAllowStreaming { get; set; }
        [DataMember] public string ProductionSince { get; set; }
        [DataMember] public int WakeUpTimer { get; set; }
        [DataMember] public bool IsChannelProtected { get; set; }
        [DataMember] public bool ChannelOrientation { get; set; }
        [DataMember] public string InputPort { get; set; }
        [DataMember] public bool IsScreenSaver { get; set; }
        [DataMember] public int SSDelay { get; set; }
        [DataMember] public string SSOverlayText { get; set; }
        [DataMember] public int SSChannelId { get; set; }
        [DataMember] public int MusicChannelId { get; set; }
        [DataMember] public int BGChannelId { get; set; }
        [DataMember] public bool IsRemoteControl { get; set; }
        [DataMember] public bool IsMobileReport { get; set; }
        [DataMember] public bool IsMobilePassword { get; set; }
        [DataMember] public int LicenceType { get; set; }
        [DataMember] public string LicenceUserName { get; set; }
        [DataMember] public string LicencePassword { get; set; }
        [DataMember] public string ReserveChannels { get; set; }
        [DataMember] public bool IsExplicitContent { get; set; }
        [DataMember] public string ContentType { get; set; }
        [DataMember] public bool IsPowerSwitch { get; set; }
        [DataMember] public string PowerSwitchNumber { get; set; }
        [DataMember] public int ScreensaverTimeout { get; set; }
        [DataMember] public bool IsTouch { get; set; }
        [DataMember] public bool IsSimpleTouch { get; set; }
        [DataMember] public long SyncGroupID { get; set; }
        [DataMember] public PlayerFamily PlayerFamily { get; set; }
        [DataMember] public int ChannelTargetHeight { get; set; }
        [DataMember] public int ChannelTargetWidth { get; set; }
        [DataMember] public string ChannelFor { get; set; }
        [DataMember] public bool IsAutoAppUpdate { get; set; }
        [DataMember] public bool IsCache { get; set; }
        [DataMember] public int MachineID { get; set; }
        [DataMember] public bool IsNetworkRecovery { get; set; }

        #endregion

        #region UtilityFunctions
        /// <summary>
        /// Returns true only when Logging is exactly "1". A null or empty value returns false
        /// before Equals is reached, so a missing value never throws. Any other text, such as "0",
        /// "true" or " 1", also returns false. Ignoring case has no effect on a digit.
        /// </summary>
        public bool IsLogging()
        {
            return !string.IsNullOrEmpty(Logging) && Logging.Equals("1", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// This value is computed, not stored, and has no DataMember. It is true when IsScreenSaver
        /// is set and the screensaver is not blocked. It is blocked only when ContentType equals
        /// "V" in any case and at least one of IsTouch or IsSimpleTouch is set. For example,
        /// IsScreenSaver true with ContentType "v" and IsTouch true gives false. The same with both
        /// touch flags false gives true. ContentType null or "A" gives true whatever the touch
        /// flags are.
        /// </summary>
        public bool
            IsScreenSaverModeOn
        {
            get
            {
                return (IsScreenSaver &&
                        ((ContentType == null || !ContentType.Equals("V", StringComparison.OrdinalIgnoreCase)) ||
                         (!IsTouch && !IsSimpleTouch)));
            }
            // The setter writes IsScreenSaver only. After setting true, the getter can still
            // return false when ContentType is "V" and a touch flag is set. Setting false always
            // makes the getter false.
            set { IsScreenSaver = value; }
        }

        #endregion
    }
}
