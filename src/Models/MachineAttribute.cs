namespace DorreZo.Models
{
    /// <summary>
    /// Endpoint for getting attributes and details of player, its pertinent to notion that data represented in key pairs
    /// </summary>
    class MachineAttribute
    {

        /// <summary>
        /// The numbers are attribute keys used for key-value player attributes, not sequential
        /// values.
        /// </summary>
        public enum MachineAttributeID { SCREEN_SAVER = 10014, SCREEN_SAVER_TIMEOUT = 10039, SLEEP_STATUS = 10013, VOLUME = 1125, AUDIO_DEVICE = 1130 }

        /// <summary>
        /// Reported as "1" when the player shows its out-of-service-hours screen: the sleep status,
        /// which LocationServiceHoursService reports back as "0" once within service hours.
        /// </summary>
        public const MachineAttributeID MachineOfflineContentStatus = MachineAttributeID.SLEEP_STATUS;

    }

}
