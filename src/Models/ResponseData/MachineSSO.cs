/*
 * Carries a single sign-on result for a machine: token, machine name, error message, claim object
 * and login type, with only the first three marked DataMember.
 */
using System.Runtime.Serialization;

namespace DorreZo.Models.ResponseData
{
    public class MachineSSO
    {
        [DataMemberAttribute]
        public double OmniAuthToken { get; set; }
        [DataMemberAttribute]
        public string MachineName { get; set; }
        [DataMemberAttribute]
        public string ErrorMessage { get; set; }
        public SSOClaimDTO SSOClaimDTO { get; set; }
        public string LoginType { get; set; }
    }
}
