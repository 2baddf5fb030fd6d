/*
 * Records the play state of one media item for a machine application, keyed by media, media block,
 * playblock and channel IDs. The nullable flags and times let a missing value stay null instead of
 * becoming false or DateTime.MinValue.
 */
using System.Runtime.Serialization;

namespace DorreZo.Models
{
    public class MediaFileStatus
    {
        [DataMember]
        public int MachineApplicationID { get; set; }

        [DataMember]
        public int MediaID { get; set; }

        [DataMember]
        public bool? IsLocal { get; set; }

        [DataMember]
        public System.DateTime? LastPlayed { get; set; }

        [DataMember]
        public bool? IsPlayIncrement { get; set; }

        [DataMember]
        public System.DateTime? StartTime { get; set; }

        [DataMember]
        public int MediaBlockID { get; set; }

        [DataMember]
        public int PlayblockID { get; set; }

        [DataMember]
        public int ChannelID { get; set; }
    }
}
