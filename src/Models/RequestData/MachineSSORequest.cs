/*
 * Holds a machine sign-on request as four data members: AuthCode, the SSOType value, MAC and SN.
 */
using System.Runtime.Serialization;

namespace DorreZo.Models.RequestData
{
    public class MachineSSORequest
    {
        [DataMember] public string AuthCode { get; set; }
        [DataMember] public SSOType SSOType { get; set; }
        [DataMember] public string MAC { get; set; }
        [DataMember] public string SN { get; set; }
    }
}
