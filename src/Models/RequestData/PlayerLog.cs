/*
 * Holds one player log entry: its timestamp, the module and method it names, and the message text.
 */
using System;
using System.Runtime.Serialization;

namespace DorreZo.Models.RequestData
{
    public class PlayerLog
    {
        [DataMember] public DateTime LogTimeStamp;
        [DataMember] public string ModuleName;
        [DataMember] public string MethodName;
        [DataMember] public string LogMessage;
    }
}
