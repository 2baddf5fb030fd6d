/*
 * Holds one network recovery status entry: the machine's name and IP, its location, network type
 * and an integer NwStatus, plus two static names that are both "NetworkRecovery".
 */
using System.Runtime.Serialization;

namespace DorreZo.Models.RequestData
{
    internal class NetworkRecoveryStatusLog
    {
        public static readonly string METHOD_NAME_NETWORK_RECOVERY = "NetworkRecovery";
        [DataMember] public string MachineName;
        public static readonly string MODULE_NAME_NETWORK_RECOVERY = "NetworkRecovery";
        [DataMember] public int LocationID;
        [DataMember] public string NetworkType;
        [DataMember] public string MachineIP;
        [DataMember] public int NwStatus;
    }
}
