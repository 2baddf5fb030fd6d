/*
 * Holds a location's service hours as flat per-day values: seven open/closed flags, each with an
 * opening and closing time kept as strings, plus an all-hours flag and a single
 * Day/FromTime/ToTime span. Two static defaults give fallback times as ISO 8601 durations.
 */
using System.Runtime.Serialization;

namespace DorreZo.Models.ResponseData
{
    public class LocationServiceHours
    {
        [DataMemberAttribute]
        public int ServiceHourID { get; set; }
        [DataMemberAttribute]
        public bool IsMonOpen { get; set; }
        [DataMemberAttribute]
        public bool IsTueOpen { get; set; }
        [DataMemberAttribute]
        public bool IsWedOpen { get; set; }
        [DataMemberAttribute]
        public bool IsThuOpen { get; set; }
        [DataMemberAttribute]
        public bool IsFriOpen { get; set; }
        [DataMemberAttribute]
        public bool IsSatOpen { get; set; }
        [DataMemberAttribute]
        public bool IsSunOpen { get; set; }
        /// <summary>
        /// Times are plain strings with no parsing or checking here, so their format is whatever
        /// the producer supplies; nothing ties them to the matching IsXxxOpen flag.
        /// </summary>
        [DataMemberAttribute]
        public string MonOpenTime { get; set; }
        [DataMemberAttribute]
        public string MonCloseTime { get; set; }
        [DataMemberAttribute]
        public string TueOpenTime { get; set; }
        [DataMemberAttribute]
        public string TueCloseTime { get; set; }
        [DataMemberAttribute]
        public string WedOpenTime { get; set; }
        [DataMemberAttribute]
        public string WedCloseTime { get; set; }
        [DataMemberAttribute]
        public string ThuOpenTime { get; set; }
        [DataMemberAttribute]
        public string ThuCloseTime { get; set; }
        [DataMemberAttribute]
        public string FriOpenTime { get; set; }
        [DataMemberAttribute]
        public string FriCloseTime { get; set; }
        [DataMemberAttribute]
        public string SatOpenTime { get; set; }
        [DataMemberAttribute]
        public string SatCloseTime { get; set; }
        [DataMemberAttribute]
        public string SunOpenTime { get; set; }
        [DataMemberAttribute]
        public string SunCloseTime { get; set; }
        /// <summary>
        /// Is24_7 stands on its own; nothing in this class clears or checks the per-day times when
        /// it is set.
        /// </summary>
        [DataMemberAttribute]
        public bool Is24_7 { get; set; }
        /// <summary>
        /// Day, FromTime and ToTime hold one span apart from the seven per-day pairs, and the class
        /// does not keep them in step.
        /// </summary>
        [DataMemberAttribute]
        public string Day { get; set; }
        [DataMemberAttribute]
        public string FromTime { get; set; }
        [DataMemberAttribute]
        public string ToTime { get; set; }
        /// <summary>
        /// "PT7H" is an ISO 8601 duration of seven hours; as a static member it belongs to the
        /// type, so it never travels with a serialized instance, and assigning it changes the value
        /// for every later reader in the process.
        /// </summary>
        public static string DEFAULT_FROM_TIME_IN_ISO = "PT7H";
        /// <summary>
        /// "PT23H" is twenty-three hours in the same format, so the default span runs from the
        /// seven-hour mark to the twenty-three-hour mark, sixteen hours apart.
        /// </summary>
        public static string DEFAULT_TO_TIME_IN_ISO = "PT23H";
    }
}
