/*
 * Carries DRM authentication data for a device ID, along with an error message string.
 */
using System.Runtime.Serialization;

namespace DorreZo.Models.ResponseData
{
    public class DrmInfo
    {
        [DataMember]
        public string AuthenticationData { get; set; }

        [DataMember]
        public string DeviceID { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
