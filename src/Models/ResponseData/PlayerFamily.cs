using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace DorreZo.Models.ResponseData
{
    /// <summary>
    /// Values are sent as numbers, so existing ones must not change; zero is the default an unset
    /// field deserializes to.
    /// </summary>
    public enum PlayerFamily
    {
        #region Normal_as_zero_is_not_acceptable
        /// <summary>
        /// Normal
        /// </summary>
        [EnumMember]
        NORMAL = 0,
        #endregion Normal_as_zero_is_not_acceptable
        /// <summary>
        /// Player connected to a Door Sign (As name says for Door Sign)
        /// </summary>
        [EnumMember]
        DOORSIGN_TYPE = 1
    }
}
