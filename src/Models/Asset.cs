/*
 * Describes one player machine as a flat, serializable snapshot: its hardware (CPU, memory, BIOS,
 * audio cards, monitors, storage), network settings, OS and time settings, plus lists of channels
 * and third-party software. The nested types only give shape to those lists, and none of the
 * classes has logic, so whatever collects or deserializes the data fills every value. No list
 * property has an initializer, so on a newly constructed Asset every list is null until assigned,
 * and readers must null-check before iterating.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DorreZo.Models
{
    public class Asset
    {

        /// <summary>
        /// Unset DateTime properties here hold DateTime.MinValue, not null, so an absent time
        /// cannot be told apart from that value.
        /// </summary>
        [DataMember]
        public DateTime AssetInfoTime { get; set; }

        [DataMember]
        public List<AudioCard> AudioCards { get; set; }

        [DataMember]
        public string Bios { get; set; }

        [DataMember]
        public DateTime BootTime { get; set; }

        [DataMember]
        public List<Channel> Channels { get; set; }

        [DataMember]
        public bool PlayerAlertReported { get; set; }

        [DataMember]
        public string Cpu { get; set; }

        [DataMember]
        public string Memory { get; set; }

        [DataMember]
        public string Dhcp { get; set; }

        [DataMember]
        public string Dns { get; set; }

        [DataMember]
        public string MachineTimezone { get; set; }

        [DataMember]
        public DateTime MachineCurrentTime { get; set; }

        [DataMember]
        public string SOCTechnology { get; set; }

        [DataMember]
        public string Domain { get; set; }

        [DataMember]
        public string Gateway { get; set; }

        [DataMember]
        public string HostName { get; set; }

        [DataMember]
        public string Ip { get; set; }

        [DataMember]
        public string Mac { get; set; }

        [DataMember]
        public bool IsPlayerAlertReported { get; set; }

        [DataMember]
        public bool IsWifi { get; set; }

        [DataMember]
        public string LoggedInUser { get; set; }

        /// <summary>
        /// The setter is internal, so only code in the same assembly can assign Mask, while any
        /// caller can read it.
        /// </summary>
        [DataMember]
        public string Mask { get; internal set; }

        [DataMember]
        public List<MonitorInfo> Monitors { get; set; }

        [DataMember]
        public string Os { get; set; }

        [DataMember]
        public string PcDescription { get; set; }

        [DataMember]
        public string PcManufacturer { get; set; }

        [DataMember]
        public string PcModel { get; set; }

        /// <summary>
        /// Unset int properties here, such as this port and WAUOptions, read as 0.
        /// </summary>
        [DataMember]
        public int RemoteControlPort { get; set; }

        [DataMember]
        public string ServicePack { get; set; }

        [DataMember]
        public string ServiceTag { get; set; }

        [DataMember]
        public List<StorageDTO> Storage { get; set; }

        [DataMember]
        public List<ThirdPartySWDTO> ThirdPartySW { get; set; }

        [DataMember]
        public int WAUOptions { get; set; }

        [DataMember]
        public bool IsTimezoneAutoSet { get; set; }

        [DataMember]
        public bool IsTimeAutoSet { get; set; }

        /// <summary>
        /// Groups SoundCards under one name; like the outer lists, SoundCards is null until
        /// assigned.
        /// </summary>
        public class AudioCard
        {
            [DataMember]
            public string Name { get; set; }
            [DataMember]
            public List<SoundCard> SoundCards { get; set; }


            /// <summary>
            /// Inside SoundCard, the name AudioCard refers to its own string property, which hides
            /// the enclosing AudioCard type. Code in this class that needs the type must write it
            /// as Asset.AudioCard.
            /// </summary>
            public class SoundCard
            {
                [DataMember]
                public int Id { get; set; }

                [DataMember]
                public string DeviceId { get; set; }

                [DataMember]
                public string AudioDevice { get; set; }

                [DataMember]
                public int ChannelMask { get; set; }

                [DataMember]
                public string AudioCard { get; set; }
            }
        }

        /// <summary>
        /// This nested Channel has no members and hides DorreZo.Models.ResponseData.Channel inside
        /// Asset, so Channels serializes as a list of empty objects.
        /// </summary>
        public class Channel
        {
        }

        /// <summary>
        /// Resolution is split into two separate int properties, with no combined form and no range
        /// check.
        /// </summary>
        public class MonitorInfo
        {
            [DataMember]
            public string GPU { get; set; }

            [DataMember]
            public int Monitor { get; set; }

            [DataMember]
            public int VResolution { get; set; }

            [DataMember]
            public int HResolution { get; set; }
        }

        /// <summary>
        /// Sizes here and in Partition are long, so values above int.MaxValue (2,147,483,647) fit.
        /// Partitions is null until assigned.
        /// </summary>
        public class StorageDTO
        {
            [DataMember]
            public bool Active { get; set; }

            [DataMember]
            public long AllocatedSpace { get; set; }

            [DataMember]
            public long Capacity { get; set; }

            [DataMember]
            public long CurrentSize { get; set; }

            [DataMember]
            public string HttpPath { get; set; }

            [DataMember]
            public List<Partition> Partitions { get; set; }

            /// <summary>
            /// Nested inside StorageDTO, so code outside Asset names it Asset.StorageDTO.Partition.
            /// </summary>
            public class Partition
            {
                [DataMember]
                public long FreeSize { get; set; }
                [DataMember]
                public long TotalSize { get; set; }
                [DataMember]
                public string Volumes { get; set; }
            }

            [DataMember]
            public string PhysicalDisk { get; set; }

            [DataMember]
            public string ServerIp { get; set; }

            [DataMember]
            public string ServerName { get; set; }

            [DataMember]
            public int StorageId { get; set; }

            [DataMember]
            public string StorageTypeName { get; set; }

            [DataMember]
            public string UncPath { get; set; }
        }

        /// <summary>
        /// Pairs a software name with its release, both free text with no format enforced.
        /// </summary>
        public class ThirdPartySWDTO
        {
            [DataMember]
            public string GarvevioSW { get; set; }

            [DataMember]
            public string Release { get; set; }
        }
    }


}
