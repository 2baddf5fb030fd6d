/*
 * Lowercase string constants that name machine commands, each a single token with no spaces.
 */
namespace DorreZo.Utils
{
    public class MachineCommand
    {
        public const string RESTART = "restart";
        public const string REBOOT = "reboot";
        public const string RESET = "reset";
        public const string SCREENSHOT = "screenshot";
        public const string ALERT = "alert";
        public const string ISBETA = "beta";
        public const string ISPRODUCTION = "production";
        public const string ISLIVE_OVERRIDE = "live";
        public const string GET_WIDGETS = "getwidgets";
        /// <summary>
        /// The two send-log values share the prefix sendlog_ and differ only in the yes or no
        /// suffix.
        /// </summary>
        public const string SEND_LOG_Y = "sendlog_yes";
        public const string SEND_LOG_N = "sendlog_no";
        public const string CHANNEL_CHANGE = "channelchange";
        public const string VOLUME_CHANGE = "volumechange";
        public const string WIDGET_CHANGE = "widgetchange";
        public const string MEDIAPLAN_CHANGE = "mediaplanchange";
        /// <summary>
        /// mediaplanchange is a prefix of this value, so only an exact comparison tells the two
        /// commands apart.
        /// </summary>
        public const string MEDIAPLAN_CHANGE_URGENT = "mediaplanchangeurgent";
    }
}
