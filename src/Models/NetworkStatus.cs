/*
 * Shared constants for showing network state: status captions, hex text colors, wifi and LAN icon
 * file names in three colors, and an enum of status identifiers.
 */
namespace DorreZo.Models
{
    public class NetworkStatus
    {

        /// <summary>
        /// Caption texts for the four states the screen can show.
        /// </summary>
        public const string SHOW_NETWORK_RECOVERY_REBOOT_COUNT_DOWN = "Network Recovery Reboot";
        public const string SHOW_NETWORK_CONNECTED_STATUS = "Network Connected!";
        public const string SHOW_NETWORK_RE_CONNECTED_STATUS = "Network re-connected!";
        public const string SHOW_NO_NETWORK_STATUS = "No Network!";

        ///////////////////////////////////////////////////////////
        // For both test: success or failure of the reboot recovery
        // display reset text to blue
        ///////////////////////////////////////////////////////////
        public const string NETWORK_STATUS_TEXT_COLOR_BLUE = "#00a8f3";

        ///////////////////////////////////////////////////////////
        // For network disconnect status, display reset text to red
        // color
        ///////////////////////////////////////////////////////////
        public const string NETWORK_STATUS_TEXT_COLOR_RED = "#ec1c24";

        ///////////////////////////////////////////////////////////
        // For network connect status, display reset text to green
        // color
        ///////////////////////////////////////////////////////////
        public const string NETWORK_STATUS_TEXT_COLOR_GREEN = "#34D33B";

        /// <summary>
        /// Icon file names come in green, red and blue for both wifi and LAN, matching the three
        /// text colors above, so one color choice can select both text color and icon.
        /// </summary>
        public const string NETWORK_STATUS_WIFI_GREEN = "ic_wifi_green.png";
        public const string NETWORK_STATUS_WIFI_RED = "ic_wifi_red.png";
        public const string NETWORK_STATUS_WIFI_BLUE = "ic_wifi_blue.png";
        public const string NETWORK_STATUS_LAN_GREEN = "ic_lan_green.png";
        public const string NETWORK_STATUS_LAN_RED = "ic_lan_red.png";
        public const string NETWORK_STATUS_LAN_BLUE = "ic_lan_blue.png";

        /// <summary>
        /// Members after UNKNOWN take the consecutive values 1 to 6 by position, so reordering them
        /// changes their numbers; SUCCESSFUL_REBOOT_RECOVERY is pinned to 16 and does not follow
        /// that sequence.
        /// </summary>
        public enum NetworkStatusID { UNKNOWN = 0, NETWORK_CONNECTED_SUCCESSFULLY, NETWORK_RE_CONNECTED_SUCCESSFULLY, LOST_NETWORK_DETECTED, NO_NETWORK_DISPLAYED_ON_SCREEN, NETWORK_RECOVERY_REBOOT, NO_NETWORK_DETECTED, SUCCESSFUL_REBOOT_RECOVERY=16 };

    }

}
