/*
 * Holds one media item of a play schedule along with the rules for when it may play. It classifies
 * the item from MediaTypeID and FileName into a MediaType, and most other members branch on that
 * type. GetValidMediaToBePlayed is the main entry point. It runs the item through live-override,
 * local file, streaming, alert, date, weekday and time, content, temperature and rain checks in
 * that order, and returns the same instance or null. When it finds a fully downloaded file that is
 * not yet flagged, it sets IsExistsLocal and writes the item into the play queue and the saved
 * media plan or its SolveTra widget plan. Equality and hash code use only MediaID, so every list
 * lookup in those updates matches by MediaID rather than by reference.
 */
using DorreZo.Manager;
using DorreZo.Player.Manager;
using DorreZo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace DorreZo.Models.ResponseData
{
    [Serializable]
    public class MediaInfo
    {
        /// <summary>
        /// A SHA-1 digest written as hex has 40 characters.
        /// </summary>
        public static readonly int SHA1_LENGTH = 40;
        /// <summary>
        /// GetMediaType checks MediaTypeID values 10 and 11 before it looks at FileName, so these
        /// ids win over any URL or extension.
        /// </summary>
        public static readonly int TIDAL_MEDIATYPEID = 10;
        public static readonly int FRY_MEDIATYPEID = 11;

        /// <summary>
        /// GetMediaType maps these ids to DB_BROADCAST (20), DB_DRM (21) and DB_ISM (22); the
        /// stream id yields DB_ISM.
        /// </summary>
        private static readonly int DB_BROADCAST_MEDIA_TYPE_ID = 20;
        private static readonly int DB_DRM_MEDIA_TYPE_ID = 21;
        private static readonly int DB_STREAM_MEDIA_TYPE_ID = 22;

        private static readonly string EXTENSION_PDF = "pdf";
        private static readonly string EXTENSION_SWF = "swf";
        private static readonly string EXTENSION_FLV = "flv";

        /// <summary>
        /// GetMediaType treats a link whose extension is "mpd", "isml" or "isml/" as DRM.
        /// </summary>
        public static readonly string EXTENSION_MPD = "mpd";
        private static readonly string EXTENSION_ISML = "isml";

        /// <summary>
        /// Suffix strings for manifest URLs that request an MPD manifest in time-based format. The
        /// ENC variants add cenc encryption and the MPD variants below leave it out.
        /// </summary>
        public static readonly string EXTENSION_FORMAT_ENC = "(format=mpd-time-csf,encryption=cenc)";
        /// <summary>
        /// The slash variants exist because GetFileExtension keeps everything after the last dot,
        /// so a URL ending "video.isml/" yields "isml/".
        /// </summary>
        public static readonly string EXTENSION_ISML_WITH_SLASH = "isml/";
        public static readonly string EXTENSION_ISM_WITH_SLASH = "ism/";

        public static readonly string EXTENSION_MANIFEST = "manifest";
        public static readonly string EXTENSION_MANIFEST_WITH_FORMAT_ENC = "manifest(format=mpd-time-csf,encryption=cenc)";
        public static readonly string EXTENSION_MANIFEST_WITH_FORMAT_WITH_SLASH_ENC = "/manifest(format=mpd-time-csf,encryption=cenc)";


        public static readonly string EXTENSION_FORMAT_MPD = "(format=mpd-time-csf)";
        public static readonly string EXTENSION_MANIFEST_WITH_FORMAT_MPD = "manifest(format=mpd-time-csf)";
        public static readonly string EXTENSION_MANIFEST_WITH_FORMAT_WITH_SLASH_MPD = "/manifest(format=mpd-time-csf)";

        /// <summary>
        /// A link whose lowercased FileName ends with "ism" is classed as ISM. A local file with
        /// this extension falls into VIDEO_TYPES and becomes VIDEO.
        /// </summary>
        public static readonly string EXTENSION_ISM = "ism";
        /// <summary>
        /// This text is matched anywhere in a link, not only in the host. Any URL containing it
        /// becomes YOUTUBE unless it starts with rtsp or rtp.
        /// </summary>
        private static readonly string YOUTUBE_PLAYER = "ytplayer";
        /// <summary>
        /// Protocol prefixes are lowercase because they are compared with FileName.ToLower().
        /// </summary>
        private static readonly string PROTOCOL_RTSP = "rtsp://";
        private static readonly string PROTOCOL_RTP = "rtp://";
        private static readonly string PROTOCOL_UDP = "udp://";
        private static readonly string PROTOCOL_RTMP = "rtmp://";
        /// <summary>
        /// Public suffixes for URLs that end in an MPD manifest file.
        /// </summary>
        public static readonly string MPD_SUFFIX = "manifest.mpd";
        public static readonly string MPD_SUFFIX_WITH_SLASH = "/manifest.mpd";
        /// <summary>
        /// Extensions are compared exactly with the lowercased text after the last dot, so "MP4"
        /// matches but "mp4 " with a trailing space does not. GetMediaType tries the document,
        /// audio, video and image lists in that order, so an extension listed twice takes the first
        /// list that holds it.
        /// </summary>
        private static readonly string[] VIDEO_TYPES = new string[] { "wmv", "mpg", "mov", "avi", "mp4", "mpeg", "vob", "m2ts", "ism", "flv", "swf", "ism", "mkv" };

        private static readonly string[] AUDIO_TYPES = new string[] { "mpa", "wma", "wav", "mp3", "m4a" };

        private static readonly string[] IMAGE_TYPES = new string[] { "jpg", "png", "jpeg" };
        private static readonly string[] DOCUMENT_TYPES = new string[] { "pdf" };

        /// <summary>
        /// UNKNOWN is 0, so a default MediaType is UNKNOWN. Later members take implicit increasing
        /// values, so inserting a member renumbers every member after it.
        /// </summary>
        public enum MediaType
        {
            UNKNOWN = 0,
            IMAGE,
            AUDIO,
            VIDEO,
            LINK,
            YOUTUBE,
            PDF,
            SWF,
            FLV,
            ISM,
            TIDAL,
            FRY,
            RTSP,
            UDP,
            DRM,
            DB_ISM,
            DB_DRM,
            DB_BROADCAST,
            RTMP,
        };

        /// <summary>
        /// This must equal the isLiveOverride argument of GetValidMediaToBePlayed. A mismatch
        /// rejects the item, whether or not an override was requested.
        /// </summary>
        [DataMember]
        public bool IsLiveOverride;

        [DataMember]
        public int PlayBlockId { get; set; }

        [DataMember]
        public string PlayBlockTitle { get; set; }

        [DataMember]
        public bool OnTime { get; set; }

        [DataMember]
        public int MediaBlockId { get; set; }

        [DataMember]
        public int NoMediaFiles { get; set; }

        [DataMember]
        public string PlayOrderDescription { get; set; }

        [DataMember]
        public int PlayBlockSequence { get; set; }

        [DataMember]
        public int MediaID { get; set; }

        [DataMember]
        public string MediaBarCode { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string Audio { get; set; }

        [DataMember]
        public string AudioSource { get; set; }

        [DataMember]
        public int MediaTypeID { get; set; }

        [DataMember]
        public int TvBugId { get; set; }

        [DataMember]
        public int RssId { get; set; }

        [DataMember]
        public int OverLayID { get; set; }

        [DataMember]
        public decimal CueStartPoint { get; set; }

        [DataMember]
        public decimal CueEndPoint { get; set; }

        [DataMember]
        public bool Rs232Comm { get; set; }

        [DataMember]
        public string BeforeAfterSource { get; set; }

        [DataMember]
        public bool BeforeAfter { get; set; }

        [DataMember]
        public int MediaRotation { get; set; }

        [DataMember]
        public int PlayOnly { get; set; }

        /// <summary>
        /// Each instance starts fifty years before its construction time, so an unset created or
        /// modified date sorts far in the past in GetLastChanged.
        /// </summary>
        private DateTime _fileCreatedDate = DateTime.Now.AddYears(-50);
        [DataMember]
        public DateTime FileCreatedDate
        {
            get
            {
                return _fileCreatedDate;
            }

            set
            {
                _fileCreatedDate = value;
            }
        }

        private DateTime _fileModifiedDate = DateTime.Now.AddYears(-50);
        [DataMember]
        public DateTime FileModifiedDate
        {
            get
            {
                return _fileModifiedDate;
            }

            set
            {
                _fileModifiedDate = value;
            }
        }

        [DataMember]
        public string MediaTitle { get; set; }

        /// <summary>
        /// Stays null until Duration is first set, because only the setter normalizes the value.
        /// </summary>
        private string _duration;

        [DataMember]
        public string Duration
        {
            get { return _duration; }
            set
            {
                // The value is parsed with the current culture and stored in canonical form. For
                // example, "12.50" becomes "12.5", while null, empty or text such as "abc" becomes
                // "5".
                double durationValue;
                if (double.TryParse(value, out durationValue))
                {
                    _duration = Convert.ToString(durationValue);
                }
                else
                {
                    _duration = "5";
                }
            }

        }

        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public bool IsExistsOnServer { get; set; }

        [DataMember]
        public bool Monday { get; set; }

        [DataMember]
        public bool Tuesday { get; set; }

        [DataMember]
        public bool Wednesday { get; set; }

        [DataMember]
        public bool Thursday { get; set; }

        [DataMember]
        public bool Friday { get; set; }

        [DataMember]
        public bool Saturday { get; set; }

        [DataMember]
        public bool Sunday { get; set; }

        /// <summary>
        /// TimeCheck compares this window with DateUtils.GetSecondOfDay, inclusive at both ends.
        /// </summary>
        [DataMember]
        public int MFFromTime { get; set; }

        [DataMember]
        public int MFToTime { get; set; }

        /// <summary>
        /// Returns the later of FileCreatedDate and FileModifiedDate, or FileModifiedDate when the
        /// two are equal. It carries no DataMember attribute.
        /// </summary>
        public DateTime GetLastChanged
        {
            get
            {
                if (this.FileModifiedDate < this.FileCreatedDate)
                    return FileCreatedDate;
                else
                    return FileModifiedDate;
            }

            // Assignments are accepted and discarded, so the value always comes from the two
            // dates.
            set
            {
            }
        }

        [DataMember]
        public int StretchMode { get; set; }

        /// <summary>
        /// Like the file dates, defaults to fifty years before construction, which puts an unset
        /// release date in the past.
        /// </summary>
        private DateTime _releaseDate = DateTime.Now.AddYears(-50);
        [DataMember]
        public DateTime ReleaseDate
        {
            get
            {
                return _releaseDate;
            }

            set
            {
                _releaseDate = value;
            }
        }

        /// <summary>
        /// Defaults to a fixed far-future date parsed with the current culture, so an unset
        /// expiration lets the item play.
        /// </summary>
        private DateTime _expirationDate = DateTime.Parse("1/1/2099");
        [DataMember]
        public DateTime ExpirationDate
        {
            get
            {
                return _expirationDate;
            }

            set
            {
                _expirationDate = value;
            }
        }

        [DataMember]
        public bool IsTemperatureControl { get; set; }

        [DataMember]
        public bool IsTemperatureGTEqual { get; set; }

        /// <summary>
        /// Threshold for CanPlayMediaWithTemperature; IsTemperatureGTEqual picks which side of it
        /// may play.
        /// </summary>
        [DataMember]
        public int Temperature { get; set; }

        [DataMember]
        public bool IsRainControl { get; set; }

        /// <summary>
        /// When IsRainControl is set, chooses whether the item plays in rain (true) or only in dry
        /// weather (false).
        /// </summary>
        [DataMember]
        public bool IsOnRain { get; set; }

        [DataMember]
        public string ISFileName { get; set; }

        [DataMember]
        public bool IsPlayblockAlert { get; set; }

        [DataMember]
        public bool IsPlayblockExclusive { get; set; }

        [DataMember]
        public bool IsExistsLocal { get; set; }

        [DataMember]
        public bool UseAudio { get; set; }

        [DataMember]
        public string UrlNote { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
		public int? LiveOverrideType { get; set; }

        [DataMember]
        public DateTime? LiveOverrideScheduleFromTime { get; set; }

        [DataMember]
        public DateTime? LiveOverrideScheduleToTime { get; set; }

        /// <summary>
        /// The numeric values match those stored in Availability, which
        /// GetPlayblockIDByAvailability compares after casting.
        /// </summary>
        public enum AvailabilityType
        {
            TOUCH_MENU = 7,
            SHOW_REEL = 8,
        }

        [DataMember]
        public int Availability { get; set; }

		/// <summary>
		/// IsMediaExistsInLocal and the TIDAL/FRY streaming check test this path with File.Exists.
		/// It is distinct from GetLocalPath, which builds a path from MediaDirectory and FileName.
		/// </summary>
		[DataMember]
		public string LocalFilePath { get; set; } 

        [DataMember]
        public bool IsExplict { get; set; }

        [DataMember]
        public string TrackPopularity { get; set; }

        /// <summary>
        /// Not a DataMember. It is passed as the SolveTra flag to UpdateMediaInfoInLocal when a
        /// local file is verified.
        /// </summary>
        public bool IsSolveTraMedia { get; set; }

        [DataMember]
        public string ISMFileName { get; set; }

        /// <summary>
        /// A non-zero id routes queue and plan updates to that widget's MediaPlan instead of the
        /// primary queue and plan.
        /// </summary>
        public int SolveTraWidgetID { get; internal set; }
        public int SolveTraChannelID { get; internal set; }

        #region Public Methods

        public bool IsLink()
        {
            return FileName.ToLower().StartsWith("http://") ||
                FileName.ToLower().StartsWith("https://") ||
                FileName.ToLower().StartsWith("rtsp://") ||
                FileName.ToLower().StartsWith("rtp://") ||
                FileName.ToLower().StartsWith("udp://")||
                FileName.ToLower().StartsWith("rtmp://");
        }

        /// <summary>
        /// True for the listed types, which carry sound. TIDAL and FRY are not listed, so they fall
        /// through to false here.
        /// </summary>
        public bool HasAudio()
        {
            switch (GetMediaType())
            {
                case MediaType.AUDIO:
                case MediaType.VIDEO:
                case MediaType.YOUTUBE:
                case MediaType.SWF:
                case MediaType.FLV:
                case MediaType.ISM:
                case MediaType.RTSP:
                case MediaType.RTMP:
                case MediaType.UDP:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Path.Combine returns FileName alone when FileName is rooted, so an absolute FileName
        /// bypasses the media directory.
        /// </summary>
        public string GetLocalPath()
        {
            return Path.Combine(FileUtils.Instance.MediaDirectory.FullName, FileName);
        }

        public MediaType GetMediaType()
        {
            if (MediaTypeID == TIDAL_MEDIATYPEID)
                return MediaType.TIDAL;
            else if (MediaTypeID == FRY_MEDIATYPEID)
                return MediaType.FRY;
            else if (MediaTypeID == DB_STREAM_MEDIA_TYPE_ID)
                return MediaType.DB_ISM;
            else if (MediaTypeID == DB_BROADCAST_MEDIA_TYPE_ID)
                return MediaType.DB_BROADCAST;
            else if (MediaTypeID == DB_DRM_MEDIA_TYPE_ID)
                return MediaType.DB_DRM;
            else if (IsLink())
            {
                // rtp is grouped with rtsp, and both yield RTSP.
                if (FileName.ToLower().StartsWith(PROTOCOL_RTSP) || FileName.ToLower().StartsWith(PROTOCOL_RTP))
                {
                    return MediaType.RTSP;
                }
                else if (FileName.ToLower().Contains(YOUTUBE_PLAYER))
                {
                    return MediaType.YOUTUBE;
                }
                else if (FileName.ToLower().EndsWith(EXTENSION_ISM))
                {
                    // Reached only when the link neither starts with rtsp or rtp nor contains
                    // "ytplayer".
                    return MediaType.ISM;
                }
                else if (FileName.ToLower().StartsWith(PROTOCOL_UDP))
                {
                    return MediaType.UDP;
                }
                else if (FileName.ToLower().StartsWith(PROTOCOL_RTMP))
                {
                    return MediaType.RTMP;
                }
                else if (GetFileExtension().ToLower() == EXTENSION_ISML || GetFileExtension().ToLower() == EXTENSION_ISML_WITH_SLASH || GetFileExtension().ToLower() == EXTENSION_MPD)
                {
                    return MediaType.DRM;
                }
                else
                    return MediaType.LINK;
            }
            else
            {
                // Local names are classified by extension only. "clip.MKV" gives "mkv" and VIDEO,
                // while a name with no dot gives "" and UNKNOWN.
                string extension = GetFileExtension().ToLower();

                // for documents
                if (DOCUMENT_TYPES.Contains(extension))
                {
                    // DOCUMENT_TYPES holds only pdf. Any other entry added there falls through to
                    // UNKNOWN unless it is mapped here.
                    if (extension == EXTENSION_PDF)
                    {
                        return MediaType.PDF;
                    }
                }
                // for audio
                else if (AUDIO_TYPES.Contains(extension))
                {
                    return MediaType.AUDIO;
                }
                // for videos
                else if (VIDEO_TYPES.Contains(extension))
                {
                    // swf and flv are in VIDEO_TYPES but get their own types. Every other video
                    // extension, including a local "ism", gives VIDEO.
                    if (extension == EXTENSION_SWF)
                    {
                        return MediaType.SWF;
                    }
                    else if (extension == EXTENSION_FLV)
                    {
                        return MediaType.FLV;
                    }
                    else
                        return MediaType.VIDEO;
                }
                // for images
                else if (IMAGE_TYPES.Contains(extension))
                {
                    return MediaType.IMAGE;
                }

                return MediaType.UNKNOWN;
            }
        }

        public string GetFileExtension()
        {
            int extensionIndex = FileName.LastIndexOf(".");
            if (extensionIndex == -1)
            {
                return "";
            }
            return FileName.Substring(extensionIndex + 1);
        }

        /// <summary>
        /// Define Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Because GetType() is compared exactly, an instance of a derived type never equals a
            // MediaInfo with the same MediaID.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            MediaInfo mediaInfo = (MediaInfo)obj;
            // Only MediaID counts, so List.Contains, IndexOf and Remove on MediaInfo lists match
            // any item with the same MediaID.
            return (MediaID == mediaInfo.MediaID);
        }


        /// <summary>
        /// Define GetHashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Kept consistent with Equals, so hash-based collections group items by MediaID.
            return MediaID.GetHashCode();
        }

        /// <summary>
        /// True when at least one item is both alert and exclusive. An empty list gives false and a
        /// null list throws.
        /// </summary>
        public static bool HasExclusive(List<MediaInfo> mediaInfos)
        {
            int exclusiveCount = 0;
            foreach (MediaInfo mediaInfo in mediaInfos)
            {
                if (mediaInfo.IsPlayblockAlert &&
                    mediaInfo.IsPlayblockExclusive)
                {
                    exclusiveCount++;
                }
            }

            return exclusiveCount > 0;
        }

        /// <summary>
        /// Uses the same prefixes as IsLink, but TIDAL, FRY and YOUTUBE items count as not web.
        /// GetValidMediaToBePlayed therefore applies its local-file and streaming checks to them.
        /// </summary>
        public bool IsWebOrNetworkURL()
        {
            if (GetMediaType() == MediaType.TIDAL ||
                GetMediaType() == MediaType.FRY ||
                GetMediaType() == MediaType.YOUTUBE)
                return false;

            return FileName.ToLower().StartsWith("http://") ||
                FileName.ToLower().StartsWith("https://") ||
                FileName.ToLower().StartsWith("rtsp://") ||
                FileName.ToLower().StartsWith("rtp://") ||
                FileName.ToLower().StartsWith("udp://") ||
                FileName.ToLower().StartsWith("rtmp://");
        }

        /// <summary>
        /// These three types need streaming, and GetValidMediaToBePlayed rejects them when
        /// PlayerConfig.IsAllowStreaming is false.
        /// </summary>
        public bool IsStreamingAllowedMediaFile()
        {
            if ((GetMediaType() == MediaType.YOUTUBE || GetMediaType() == MediaType.DB_BROADCAST || GetMediaType() == MediaType.DB_DRM))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks the argument's LocalFilePath, not this instance's. File.Exists returns false for
        /// null or empty paths.
        /// </summary>
        public bool IsMediaExistsInLocal(MediaInfo mediaInfo)
        {
          return File.Exists(mediaInfo.LocalFilePath);
                	
        }

        /// <summary>
        /// True only for FLV and VIDEO, which come from local extensions; SWF, ISM and all link
        /// types give false.
        /// </summary>
        public bool IsVideoMediaFile()
        {
            if (GetMediaType() == MediaType.DB_DRM ||
                GetMediaType() == MediaType.DB_BROADCAST)
                return false;

            return GetMediaType() == MediaType.FLV || GetMediaType() == MediaType.VIDEO;
        }

        /// <summary>
        /// Based only on MediaTypeID 10 or 11, not on the AUDIO type derived from file extensions.
        /// </summary>
        public bool IsAudioMediaFile()
        {
            return GetMediaType() == MediaType.FRY || GetMediaType() == MediaType.TIDAL;
        }

        public string GetYouTubeVideoId()
        {
            if (!IsLink())
            {
                return null;
            }

            int indexOfV = FileName.IndexOf("v=");
            return FileName.Substring(indexOfV + 2);
        }

        /// <summary>
        /// The flag for today's weekday must be set, and the current time must lie in the MF
        /// window. With every weekday flag false, the item never passes.
        /// </summary>
        public static bool CanPlayWithDay(MediaInfo mediaInfo)
        {
            bool dayMatched;

            switch (DateTime.Now.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    dayMatched = mediaInfo.Monday;
                    break;
                case DayOfWeek.Tuesday:
                    dayMatched = mediaInfo.Tuesday;
                    break;
                case DayOfWeek.Wednesday:
                    dayMatched = mediaInfo.Wednesday;
                    break;
                case DayOfWeek.Thursday:
                    dayMatched = mediaInfo.Thursday;
                    break;
                case DayOfWeek.Friday:
                    dayMatched = mediaInfo.Friday;
                    break;
                case DayOfWeek.Saturday:
                    dayMatched = mediaInfo.Saturday;
                    break;
                case DayOfWeek.Sunday:
                    dayMatched = mediaInfo.Sunday;
                    break;
                // DayOfWeek has only seven values, and all of them are handled above.
                default:
                    dayMatched = true;
                    break;
            }

            return dayMatched && TimeCheck(mediaInfo);
        }

        /// <summary>
        /// For example, From 3600 and To 7200 allow 3600 through 7200 inclusive. A window with
        /// MFFromTime greater than MFToTime matches no value, so it cannot span midnight.
        /// </summary>
        private static bool TimeCheck(MediaInfo mediaInfo)
        {
            return DateUtils.GetSecondOfDay() >= mediaInfo.MFFromTime && DateUtils.GetSecondOfDay() <= mediaInfo.MFToTime;
        }

        private static int GetCurrentTemperature()
        {
            return 0;
        }

        /// <summary>
        /// Returns true when temperature control is off. Otherwise it compares the reading with
        /// Temperature using a strict greater-than.
        /// </summary>
        public static bool CanPlayMediaWithTemperature(MediaInfo mediaInfo)
        {
            Trace.WriteLine("Temperature control: " + mediaInfo.IsTemperatureControl + ", " + mediaInfo.Temperature + (mediaInfo.IsTemperatureGTEqual ? " and above" : " bellow"));
            LogManager.Instance.Log("Temperature control: " + mediaInfo.IsTemperatureControl + ", " + mediaInfo.Temperature + (mediaInfo.IsTemperatureGTEqual ? " and above" : " bellow"));
            if (!mediaInfo.IsTemperatureControl)
                return true;

            // GetCurrentTemperature always returns 0, so the -9999 case never occurs and
            // the threshold is compared against 0.
            int currentTemp = GetCurrentTemperature();
            Trace.WriteLine("Current location temperature: " + currentTemp);
            if (currentTemp == -9999)
                return false;

            //If the Greater or Equal (>=) checkbox is set to checked, and current temperature is lower than the temperature as entered in the box, then do not play media.
            //If the Greater or Equal (>=) checkbox is set to unchecked and current temperature is higher than the temperature as entered in the box, then do not play media.
            //Otherwise, continue to play media if media passes other validation rules.

            if (mediaInfo.IsTemperatureGTEqual && !(currentTemp > mediaInfo.Temperature))
            {
                // With GTEqual set and Temperature 5, a reading of 0 gives !(0 > 5), so the item
                // is blocked; with Temperature -3 it plays. Temperature 0 also blocks, because the
                // comparison is strict.
                Trace.WriteLine(String.Format("Temperature {0} is higher than requested {1}", currentTemp, mediaInfo.Temperature));
                return false;
            }
            if (!mediaInfo.IsTemperatureGTEqual && currentTemp > mediaInfo.Temperature)
            {
                // With GTEqual clear and a reading of 0, the item is blocked only when Temperature
                // is below 0, for example -3.
                Trace.WriteLine(String.Format("Temperature {0} is lower than requested {1}", currentTemp, mediaInfo.Temperature));
                return false;
            }
            return true;

        }

        /// <summary>
        /// isRaining is set to false below. With rain control on, an item set to play on rain is
        /// therefore blocked, and one set for dry weather plays.
        /// </summary>
        public static bool CanPlayMediaWithRain(MediaInfo mediaInfo)
        {
            Trace.WriteLine("Rain control: " + mediaInfo.IsRainControl + ", on rain: " + mediaInfo.IsOnRain);
            if (!mediaInfo.IsRainControl)
                return true;

            bool isRaining = false;

            if (mediaInfo.IsOnRain && !isRaining)
            {
                Trace.WriteLine("It's not raining now.");
                return false;
            }

            // The non-short-circuit & on two bools gives the same result as &&.
            if (!mediaInfo.IsOnRain & isRaining)
            {
                Trace.WriteLine("It's raining now.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the same instance when every check passes and null at the first failure, so
        /// callers treat null as skip. It can also change state: the file check may set
        /// IsExistsLocal and write the item into the queue and the saved plan.
        /// </summary>
        public static MediaInfo GetValidMediaToBePlayed(MediaInfo mediaInfo, bool isLoginBackgroundMedia = false, bool isLiveOverride = false, PlayerConfig playerConfig = null, bool hasExclusive = false)
        {
            Trace.WriteLine("Validating media started..");

			LogManager.Instance.Log("Validating media started..");

            // A null config is replaced by a new PlayerConfig with streaming allowed, so
            // validating without a config does not block streamed types.
            if (playerConfig == null)
            {
                playerConfig = new PlayerConfig();
                playerConfig.IsAllowStreaming = true;
            }

            // The item's own flag must match the mode. In override mode only override items pass;
            // otherwise override items are rejected.
            if (isLiveOverride)
            {
                if (!mediaInfo.IsLiveOverride)
                {
                    Trace.WriteLine("Media is not live override");
                    return null;
                }
            }
            else
            {
                if (mediaInfo.IsLiveOverride)
                {
                    Trace.WriteLine("Media is live override but not allowed to override");
                    return null;
                }
            }

            // The block below runs only for items that are not plain web or network URLs, which
            // includes TIDAL, FRY and YOUTUBE.
            if (!mediaInfo.IsWebOrNetworkURL())
            {
                if (mediaInfo.IsStreamingAllowedMediaFile() && !(playerConfig.IsAllowStreaming))
                {
                    return null;
                }

                // Login background media skips the file check. For PDF, image, audio and video
                // items, the check runs when the file is missing or the item is not yet flagged as
                // local.
                if (
                    (!isLoginBackgroundMedia && ((mediaInfo.GetMediaType() == MediaType.PDF || mediaInfo.GetMediaType() == MediaType.IMAGE ||
                    mediaInfo.GetMediaType() == MediaType.AUDIO || mediaInfo.IsVideoMediaFile()) && (!File.Exists(mediaInfo.GetLocalPath()) || !mediaInfo.IsExistsLocal)))
                )
                {
                    // The file must exist with a length above zero that equals FileSize. For
                    // FileSize 1048576, a partly written file of 524288 bytes is rejected, and a
                    // FileSize of 0 rejects any file.
                    FileInfo fileInfo = new FileInfo(mediaInfo.GetLocalPath());
                    if (fileInfo != null && fileInfo.Exists && fileInfo.Length > 0 && fileInfo.Length == mediaInfo.FileSize)
                    {
                        // Only the first verification records the file. Once IsExistsLocal is true
                        // and the file exists, the outer block is skipped entirely.
                        if (!mediaInfo.IsExistsLocal)
                        {
                            mediaInfo.IsExistsLocal = true;
                            // The queue is updated first, then the saved plan or the SolveTra
                            // widget plan chosen by IsSolveTraMedia, so both hold this instance
                            // with the flag set.
                            UpdateMediaQueuePlaying(mediaInfo);
                            UpdateMediaInfoInLocal(mediaInfo, mediaInfo.IsSolveTraMedia);


                        }
                    }
                    else
                    {
                        return null;
                    }
                }


                // TIDAL and FRY items with no file at LocalFilePath can only play streamed, so
                // they need IsAllowStreaming.
                if (mediaInfo.IsAudioMediaFile() && !File.Exists(mediaInfo.LocalFilePath))
                {
                    if (!playerConfig.IsAllowStreaming)
                    {
                        return null;
                    }
                }
            }

            // Read from the machine preference on each call, so a mode change applies to the next
            // validation.
            bool isAlertMode = MachineLocalPreferenceManager.Instance.IsAlertMode;

            if (isAlertMode)
            {
                Trace.WriteLine("Player is in Alert mode.");

                // hasExclusive comes from the caller, for example from HasExclusive over the
                // candidate list. When it is set in alert mode, only exclusive items pass.
                if (hasExclusive)
                {
                    Trace.WriteLine("Exclusive enabled.");
                    if (!mediaInfo.IsPlayblockExclusive)
                    {
                        Trace.WriteLine("Media is not exclusive, skipping.");
                        return null;
                    }
                }
            }
            else
            {
                // Outside alert mode, any item marked alert or exclusive is held back.
                if ((mediaInfo.IsPlayblockAlert || mediaInfo.IsPlayblockExclusive))
                {
                    Trace.WriteLine("Player is not in Alert mode.");
                    return null;
                }
            }

            // Runs only when DateUtils.Timestamp of the release date is above zero. The item is
            // blocked while DateUtils.IsBefore holds for that date.
            if (DateUtils.Timestamp(mediaInfo.ReleaseDate) > 0 && DateUtils.IsBefore(mediaInfo.ReleaseDate))
            {
                Trace.WriteLine("Release date hasn't come: " + mediaInfo.ReleaseDate);
                LogManager.Instance.Log("Release date hasn't come: " + mediaInfo.ReleaseDate);
                return null;
            }

            // Likewise guarded by a positive timestamp, and blocks once DateUtils.IsAfter holds.
            // The far-future default keeps unset items playable.
            if (DateUtils.Timestamp(mediaInfo.ExpirationDate) > 0 && DateUtils.IsAfter(mediaInfo.ExpirationDate))
            {
                Trace.WriteLine("Media is expired: " + mediaInfo.ExpirationDate);
                LogManager.Instance.Log("Media is expired: " + mediaInfo.ExpirationDate);
                return null;
            }

            // Applies the weekday flags and the MFFromTime to MFToTime window through
            // CanPlayWithDay.
            if (!MediaInfo.CanPlayWithDay(mediaInfo))
            {
                Trace.WriteLine("Media can't be played at this day."+mediaInfo.MediaTitle);
                LogManager.Instance.Log("Media can't be played at this day." + mediaInfo.MediaTitle);
                return null;
            }

            if (mediaInfo.GetMediaType() != MediaType.UNKNOWN)
            {
                // An explicit TIDAL track needs IsExplicitContent on the config.
                if (mediaInfo.GetMediaType() == MediaType.TIDAL && !playerConfig.IsExplicitContent && mediaInfo.IsExplict)
                {
                    Trace.WriteLine("Media can't be played with explicit content.");
                    return null;
                }

                // A TrackPopularity from 1 to 30 blocks a TIDAL track, for example "25", while "0"
                // and "31" pass. Non-numeric text makes Convert.ToInt32 throw, and nothing in this
                // method catches it.
                if (mediaInfo.GetMediaType() == MediaType.TIDAL && !String.IsNullOrEmpty(mediaInfo.TrackPopularity) && Convert.ToInt32(mediaInfo.TrackPopularity)> 0 && Convert.ToInt32(mediaInfo.TrackPopularity) <= 30)
                {
                    Trace.WriteLine("Media can't be played with rating less than or equal than one");
                    LogManager.Instance.Log("Media can't be played with rating less than or equal than one");
                    return null;
                }

            }


            // Temperature and rain run last, so their Trace output appears only for items that
            // passed every earlier check.
            if (!CanPlayMediaWithTemperature(mediaInfo))
                return null;

            if (!CanPlayMediaWithRain(mediaInfo))
                return null;

            return mediaInfo;
        }

        /// <summary>
        /// Replaces the queued entry with the same MediaID, or appends the item if it is not
        /// queued. An empty queue is left untouched, so the item is not added. Items that belong to
        /// a SolveTra widget update that widget's plan instead.
        /// </summary>
        public static void UpdateMediaQueuePlaying(MediaInfo mediaInfo)
        {
            if (mediaInfo.SolveTraWidgetID != 0)
            {
                UpdateSolveTraMediaPlanInfo(mediaInfo);

            }
            else
            {
                List<MediaInfo> mediaQueue = PlayerApp.Instance.MediaQueue;

                if (mediaQueue.Count == 0)
                    return;

                // The lookup is by MediaID; with duplicates, only the first match is replaced.
                MediaInfo item = mediaQueue.Where(i => i.MediaID == mediaInfo.MediaID).FirstOrDefault();
                if (item != null)
                {
                    // IndexOf uses Equals, which also compares MediaID, so it finds the same first
                    // matching slot.
                    int index = mediaQueue.IndexOf(item);
                    if (index == -1)
                    {
                        return;
                    }

                    // Swapping in the new instance keeps the queue position while data such as
                    // IsExistsLocal becomes current.
                    mediaQueue[index] = mediaInfo;
                }
                else
                {
                    mediaQueue.Add(mediaInfo);
                }
            }               
        }

        /// <summary>
        /// Replaces the widget plan entry that matches by MediaID. An item absent from the plan, or
        /// a widget id with no settings, changes nothing. No WriteFile call is made here.
        /// </summary>
        private static void UpdateSolveTraMediaPlanInfo(MediaInfo mediaInfo)
        {
            List<SolveTraWidgetSettings> solvetraWidgets = SolveTraWidgetManager.Instance.SolveTraWidgetsSettings;
            if(solvetraWidgets!=null && solvetraWidgets.Count > 0)
            {
                SolveTraWidgetSettings solvetraWidgetSettings = SolveTraWidgetManager.GetSolveTraWidgetSettingsByWidgetID(solvetraWidgets, mediaInfo.SolveTraWidgetID);
                if(solvetraWidgetSettings!=null && solvetraWidgetSettings.MediaPlan != null && solvetraWidgetSettings.MediaPlan.Contains(mediaInfo))
                {
                    solvetraWidgetSettings.MediaPlan[solvetraWidgetSettings.MediaPlan.IndexOf(mediaInfo)] = mediaInfo;
                    // Writes the settings object back at its own index in the widget list.
                    solvetraWidgets[solvetraWidgets.IndexOf(solvetraWidgetSettings)] = solvetraWidgetSettings;
                }
            }
        }

        /// <summary>
        /// The non-SolveTra path replaces or appends by MediaID, unlike the queue update it also adds to
        /// an empty plan, and then saves the whole plan. The save is started asynchronously and is
        /// not awaited here. Errors are logged and swallowed, so callers cannot tell the save
        /// failed. With the SolveTra flag but SolveTraWidgetID 0, nothing happens.
        /// </summary>
        public static void UpdateMediaInfoInLocal(MediaInfo mediaInfo, bool isThisSolveTraMediaDownload = false)
        {
            try
            {
                // A SolveTra item with widget id 0 leaves every plan untouched.
                if (isThisSolveTraMediaDownload)
                {
                    if (mediaInfo.SolveTraWidgetID != 0)
                    {
                        UpdateSolveTraMediaPlanInfo(mediaInfo);
                    }
                }
                else
                {
                    // The plan returned by FileUtils is modified and then passed whole to
                    // WriteFile below.
                    List<MediaInfo> mediaPlan = FileUtils.Instance.GetMediaPlan();

                    if (mediaPlan.Count == 0)
                    {
                        mediaPlan.Add(mediaInfo);
                    }
                    else
                    {
                        // Uses the same replace-or-append rule as the queue: the first match by
                        // MediaID is replaced, otherwise the item is appended.
                        MediaInfo item = mediaPlan.Where(i => i.MediaID == mediaInfo.MediaID).FirstOrDefault();
                        if (item != null)
                        {
                            int index = mediaPlan.IndexOf(item);
                            if (index == -1)
                            {
                                return;
                            }

                            mediaPlan[index] = mediaInfo;
                        }
                        else
                        {
                            mediaPlan.Add(mediaInfo);
                        }
                    }

                    // Only the primary path calls WriteFile; the SolveTra path makes no such call.
                    FileUtils.Instance.WriteFile(FileUtils.FILENAME_MEDIA_PLAN, mediaPlan);
                }
            }
            catch(Exception e)
            {
                // Only the exception message is logged; the stack trace is dropped.
                Trace.WriteLine("Error in update media in local: " + e.Message);
                LogManager.Instance.Log("Error in update media in local: " + e.Message);
                
            }
        }


        /// <summary>
        /// SolveTra widget plans come first, then the primary plan. Duplicates across them are not
        /// removed. On an exception, the items gathered so far are returned.
        /// </summary>
        public static List<MediaInfo> GetAllMediaPlanInfos()
        {
            List<MediaInfo> mediaInfos = new List<MediaInfo>();

            try
            {
                // Widget settings that are null or have null or empty plans are skipped.
                List<SolveTraWidgetSettings> solvetraWidgets = SolveTraWidgetManager.Instance.SolveTraWidgetsSettings;

                if(solvetraWidgets!=null && solvetraWidgets.Count >0)
                {
                    foreach (SolveTraWidgetSettings solvetraSettings in solvetraWidgets)
                    {
                        if (solvetraSettings != null && solvetraSettings.MediaPlan != null && solvetraSettings.MediaPlan.Count > 0)
                        {
                            mediaInfos.AddRange(solvetraSettings.MediaPlan);
                        }
                    }

                    // The logged count covers only SolveTra items, because the primary plan is
                    // added afterwards.
                    Trace.WriteLine("Total no. of SolveTra media files:" + mediaInfos.Count);
                    LogManager.Instance.Log("Total no. of SolveTra media files:" + mediaInfos.Count);
                }


                // A null or empty primary plan adds nothing.
                List<MediaInfo> primaryMediaPlan = FileUtils.Instance.GetMediaPlan();
                if (primaryMediaPlan != null && primaryMediaPlan.Count > 0)
                {
                    mediaInfos.AddRange(primaryMediaPlan);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error in getting primary media plan" + e.Message);
                LogManager.Instance.Log("Error in getting primary media plan" + e.Message);
                return mediaInfos;
            }
            

            return mediaInfos;
        }


        /// <summary>
        /// Returns a new list of the items with the given PlayBlockId, in source order. A null
        /// source list throws inside the try and yields an empty list, so callers never get null.
        /// </summary>
        public static List<MediaInfo> GetMediaInfosByPBID(List<MediaInfo> mediaInfos, int pbID)
        {
            List<MediaInfo> matchedMediaInfos = null;

            try
            {
                matchedMediaInfos = mediaInfos.FindAll(x => x.PlayBlockId == pbID);
            }
            catch(Exception e)
            {
                Trace.WriteLine("Error in filtering media infos by PBID " + e.Message);
            }
            
            return (matchedMediaInfos == null ? new List<MediaInfo>() : matchedMediaInfos);
        }

        /// <summary>
        /// Returns the PlayBlockId of the first item whose Availability equals the enum value, for
        /// example 8 for SHOW_REEL. A null or empty list, or no match, gives 0, the same result as
        /// a match whose PlayBlockId is 0.
        /// </summary>
        public static int GetPlayblockIDByAvailability(List<MediaInfo> mediaInfos, MediaInfo.AvailabilityType availabilityType)
        {
            try
            {
                if (mediaInfos == null || mediaInfos.Count == 0)
                    return 0;

                MediaInfo matchedMediaInfo = mediaInfos.Find(x => x.Availability == (int)availabilityType);
                if (matchedMediaInfo != null)
                    return matchedMediaInfo.PlayBlockId;
            }
            catch(Exception e)
            {
                Trace.WriteLine("Error in getting PBID by availability: " + e.Message);
            }
            
            return 0;
        }

        #endregion
    }
}
