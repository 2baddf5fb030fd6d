/*
 * Holds a machine's locally kept preferences and state: an auth token, heartbeat and app-update
 * timing, audio, alert and override flags, the last played index and a network status code, with
 * no behaviour of its own.
 */
using System;
using System.Runtime.Serialization;

namespace DorreZo.Models
{
    public class MachineLocalPreference
    {
        /// <summary>
        /// The token is typed as a double, so it holds a number rather than text.
        /// </summary>
        [DataMember]
        public double AuthToken { get; set; }

        [DataMember]
        public DateTime LastHeartbeat { get; set; }

        [DataMember]
        public bool IsPlayerAudio { get; set; }

        [DataMember]
        public string LoginType { get; set; }

        [DataMember]
        public string MachineName { get; set; }

        [DataMember]
        public bool IsLiveOverride { get; set; }

        [DataMember]
        public bool IsAlertMode { get; set; }

        [DataMember]
        public bool IsActualLSHR24_7 { get; set; }

        [DataMember]
        public int LastPlayedIndex { get; set; }

        /// <summary>
        /// Unlike LastHeartbeat, these two times are longs rather than DateTime, so the writer
        /// decides their unit.
        /// </summary>
        [DataMember]
        public long LastValidDatetime { get; set; }

        [DataMember]
        public long LastAppUpdateAttemptTime { get; set; }

        [DataMember]
        public int AppUpdateFailedAttemptCount { get; set; }

        [DataMember]
        public int NwStatus { get; set; }
    }
}
