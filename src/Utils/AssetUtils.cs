/*
 * Collects a snapshot of the local machine into a new Asset object. GetAssetInfo creates the
 * object and passes it through a fixed sequence of fill steps. Each step writes its own group of
 * fields, reading from WMI classes, from NetworkUtils and MachineUtils, or from app-wide
 * singletons, or setting fixed placeholder values. The steps share only the Asset instance, so a
 * later step can overwrite a field an earlier one set, as FillDeviceInfo does with Domain. Monitor
 * data is fetched through the WPF dispatcher.
 */
namespace DorreZo.Utils
{
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Management;
    using System.Windows;

    public class AssetUtils
    {
        /// <summary>
        /// Returns a new Asset on every call. The fill steps only write fields on the object passed
        /// in, so their order decides which value wins when two steps set the same field. No step
        /// catches exceptions, so a WMI or parsing failure in any of them propagates out of here.
        /// </summary>
        public static Asset GetAssetInfo()
        {
            var machineAssetDTO = new Asset();
            FillSoundCardsInfo(machineAssetDTO);
            FillNetworkInfo(machineAssetDTO);
            FillMonitorsInfo(machineAssetDTO);
            FillStorageInfo(machineAssetDTO);
            FillThirdPartySwInfo(machineAssetDTO);
            FillDeviceInfo(machineAssetDTO);
            FillDatetimeZoneInfo(machineAssetDTO);
            return machineAssetDTO;
        }

        /// <summary>
        /// Only the current local clock reading is captured; the timezone field is set to an empty
        /// string and not read from the system.
        /// </summary>
        private static void FillDatetimeZoneInfo(Asset machineAssetDTO)
        {
            machineAssetDTO.MachineTimezone = "";
            machineAssetDTO.MachineCurrentTime = DateTime.Now;
        }

        private static void FillDeviceInfo(Asset machineAssetDTO)
        {
            // Placeholders are written first so each field has a value even when a WMI query below
            // returns no rows; Memory starts as "0" for that reason.
            machineAssetDTO.AssetInfoTime = DateTime.Now;
            machineAssetDTO.LoggedInUser = "";
            machineAssetDTO.Bios = "";
            machineAssetDTO.Cpu = "";
            machineAssetDTO.Memory = "0";

            machineAssetDTO.HostName = Manager.MachineLocalPreferenceManager.Instance.MachineName;

            var win32ComputerSystemManagementObject = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
            // Each returned row overwrites the same fields, so with several rows the last one
            // wins. A null Domain, manufacturer or model property makes ToString throw, which ends
            // the whole asset collection.
            foreach (ManagementObject obj in win32ComputerSystemManagementObject.Get())
            {
                machineAssetDTO.Domain = obj["Domain"].ToString();
                machineAssetDTO.PcManufacturer = obj["manufacturer"].ToString();
                machineAssetDTO.PcModel = obj["model"].ToString();
                // Convert.ToString turns a null property into an empty string instead of throwing.
                // The value is the WMI total physical memory figure, in bytes, kept as text.
                machineAssetDTO.Memory = Convert.ToString(obj["totalphysicalmemory"]);
            }

            var win32OperatingSystemManagementObject = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
            foreach (ManagementObject obj in win32OperatingSystemManagementObject.Get())
            {
                // LastBootUpTime arrives as a CIM datetime string. ParseCIMDateTime yields
                // DateTime.MinValue when the string does not have the expected layout.
                machineAssetDTO.BootTime = DateUtils.ParseCIMDateTime(obj.GetPropertyValue("LastBootUpTime").ToString());
                machineAssetDTO.PcDescription = obj.GetPropertyValue("Description").ToString();
                machineAssetDTO.Os = obj.GetPropertyValue("Caption").ToString();
            }

            machineAssetDTO.RemoteControlPort = 8080;
            machineAssetDTO.ServicePack = "";
            machineAssetDTO.ServiceTag = MachineUtils.SerialNO;
            machineAssetDTO.Channels = new List<Asset.Channel>();
            machineAssetDTO.PlayerAlertReported = Manager.MachineLocalPreferenceManager.Instance.IsAlertMode;
            // Built from the OS caption read above, so it must stay after the
            // Win32_OperatingSystem loop. With no caption the text is "Windows " with a trailing
            // space.
            machineAssetDTO.SOCTechnology = $"Windows {(string.IsNullOrEmpty(machineAssetDTO.Os) ? "" : machineAssetDTO.Os)}";
        }

        private static void FillThirdPartySwInfo(Asset machineAssetDTO)
        {
            var thirdPartySwDto = new Asset.ThirdPartySWDTO
            {
                GarvevioSW = "DorreZo Windows"
            };

            if (PlayerApp.Instance.AppVersion != null)
            {
                // Every "v." in the version string is removed, so a value such as "v.X" becomes
                // "X". When AppVersion is null, Release keeps its default.
                thirdPartySwDto.Release = $"{PlayerApp.Instance.AppVersion.Replace("v.", "")}";
            }

            var thirdPartySwDtoList = new List<Asset.ThirdPartySWDTO>
            {
                thirdPartySwDto
            };

            machineAssetDTO.ThirdPartySW = thirdPartySwDtoList;
        }

        private static void FillStorageInfo(Asset machineAssetDTO)
        {
            // Builds one StorageDTO per physical disk from Win32_DiskDrive, each listing the
            // logical volumes on that disk's partitions.
            var storage = new List<Asset.StorageDTO>();

            using (var win32DiskDrive = new ManagementClass("Win32_DiskDrive"))
            {
                using (var disks = win32DiskDrive.GetInstances())
                {
                    foreach (ManagementObject disk in disks)
                    {
                        var storageDto = new Asset.StorageDTO();
                        var partitions = new List<Asset.StorageDTO.Partition>();

                        var index = disk["Index"]; //0
                        // Disks with no Index, or a non-numeric one, are skipped entirely, because
                        // the index is the only link to their partitions below.
                        if (index == null)
                        {
                            continue;
                        }
                        if (!int.TryParse(index.ToString(), out var currentIndex))
                        {
                            continue;
                        }

                        var size = disk["Size"]; 
                        if (size != null)
                        {
                            // On a failed parse, TryParse sets longSize to 0, so Capacity becomes
                            // 0.
                            long.TryParse(size.ToString(), out long longSize);
                            storageDto.Capacity = longSize;
                        }
                        
                        var caption = disk["Caption"]; //WDC WD10QMVV-73PVGS1 ATA Device
                        if (caption != null)
                            storageDto.PhysicalDisk = caption.ToString();

                        var query = "select * from Win32_LogicalDiskToPartition";

                        // The full partition-to-logical-disk association list is queried again for
                        // every disk and filtered by its text.
                        using (var partitionSearch = new ManagementObjectSearcher(query))
                        {
                            using (var parts = partitionSearch.Get())
                            {
                                foreach (ManagementBaseObject part in parts)
                                {
                                    var antecedent = part["Antecedent"];  //\\\\.\\PHYSICALDRIVE0 => Disk #0, Partition #0
                                    if (antecedent == null || !antecedent.ToString().Contains($"Disk #{currentIndex}"))
                                    {
                                        continue;
                                    }
                                    var dependencyObject = part["Dependent"];//Win32_LogicalDisk.DeviceID="C:"  => c:
                                    if (dependencyObject == null) continue;

                                    var dependency = dependencyObject.ToString();

                                    var dependencyArray = dependency.Split('=');

                                    if (dependencyArray == null && dependencyArray.Length < 2)
                                    {
                                        continue;
                                    }

                                    // The second half of the split is the quoted DeviceID.
                                    // Stripping the quotes leaves the drive identifier, which is
                                    // used both as the query key and as the start of the partition
                                    // label.
                                    var rawVolume = dependencyArray[1].Replace("\"", "");

                                    // Backslashes and single quotes are escaped so the identifier
                                    // can sit inside the single-quoted WQL string literal of the
                                    // next query.
                                    var escapedVolume = rawVolume.Replace("\\", "\\\\").Replace("'", "\\'");
                                    query = $"select * from Win32_LogicalDisk where DeviceID = '{escapedVolume}'";

                                    using (var diskSearch = new ManagementObjectSearcher(query))
                                    {
                                        using (var volumes = diskSearch.Get())
                                        {
                                            foreach (ManagementObject volume in volumes)
                                            {
                                                var partitionDto = new Asset.StorageDTO.Partition();
                                                var volumeName = volume["VolumeName"]; //OS
                                                // The label is the device ID, followed by a
                                                // backslash and the volume name when one exists; for
                                                // example, C: with the name Data gives C:\Data.
                                                partitionDto.Volumes = rawVolume;
                                                if (volumeName!=null)
                                                {
                                                    partitionDto.Volumes += $"\\{volumeName.ToString()}";
                                                }

                                                var freeSpace = volume["FreeSpace"];
                                                if (freeSpace != null)
                                                {
                                                    long.TryParse(freeSpace.ToString(), out long longFreeSpace);
                                                    partitionDto.FreeSize = longFreeSpace;
                                                }

                                                var totalSpace = volume["Size"];
                                                if (totalSpace != null)
                                                {
                                                    long.TryParse(totalSpace.ToString(), out long longTotalSpace);
                                                    partitionDto.TotalSize = longTotalSpace;
                                                }

                                                partitions.Add(partitionDto);
                                            }

                                        }
                                    }
                                }
                            }
                        }

                        // A disk whose partitions matched no logical disk is still reported, with
                        // an empty Partitions list.
                        storageDto.Partitions = partitions;

                        storage.Add(storageDto);
                    }
                }
            }

            machineAssetDTO.Storage = storage;
        }

        /// <summary>
        /// Monitor data is read on the UI thread, and the caller waits for it. Monitors stays null
        /// when AppRootContainer.Instance is null.
        /// </summary>
        private static void FillMonitorsInfo(Asset machineAssetDTO)
        {
            if (AppRootContainer.Instance != null)
            {
                // When this already runs on the UI thread, Invoke executes the delegate directly
                // instead of queuing it.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    machineAssetDTO.Monitors = MachineUtils.GetMonitors();
                }));
            }
        }

        private static void FillNetworkInfo(Asset machineAssetDTO)
        {
            // Values come from NetworkUtils properties. Dhcp, Dns and Mask are filled with empty
            // strings and are not read.
            var isOnWiFi = NetworkUtils.IsOnWifi;

            machineAssetDTO.Dhcp = "";
            machineAssetDTO.Dns = "";
            // FillDeviceInfo runs after this step, so it replaces this fixed domain whenever
            // Win32_ComputerSystem returns a row.
            machineAssetDTO.Domain = "garvevio.net";
            machineAssetDTO.Gateway = NetworkUtils.GatewayAddress;
            machineAssetDTO.Ip = NetworkUtils.MachineIP;
            machineAssetDTO.IsWifi = isOnWiFi;
            machineAssetDTO.Mac = NetworkUtils.UniqueMAC;
            machineAssetDTO.Mask = "";
        }

        private static void FillSoundCardsInfo(Asset machineAssetDTO)
        {
            #region Default sound card
            // No audio hardware is queried. The result is a single Default audio card holding a
            // single Default sound card with id 0, a zero channel mask and empty device strings.
            var soundCardDtoDefault = new Asset.AudioCard.SoundCard
            {
                Id = 0,
                AudioCard = "Default",
                AudioDevice = "",
                ChannelMask = 0,
                DeviceId = "",
            };

            var audioCardDtoListDefault = new List<Asset.AudioCard.SoundCard>
            {
                soundCardDtoDefault
            };
            #endregion

            #region Default audio card
            var audioCardDefault = new Asset.AudioCard
            {
                Name = "Default",
                SoundCards = audioCardDtoListDefault,
            };

            var audioCardListDefault = new List<Asset.AudioCard>
            {
                audioCardDefault
            };
            #endregion
            machineAssetDTO.AudioCards = audioCardListDefault;
        }
    }
}
