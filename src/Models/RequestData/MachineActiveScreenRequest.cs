using System.Runtime.Serialization;

namespace DorreZo.Models.RequestData
{
    /// <summary>
    /// Player status sent with the heartbeat: the machine's name and a base64 JPEG of its screen,
    /// or null when no screenshot goes with it.
    /// </summary>
    public class MachineActiveScreenRequest
    {
        [DataMember] public string machineName { get; set; }
        [DataMember] public string screenData { get; set; }
    }
}
