/*
 * Holds per-widget context as public fields rather than properties: an image URL, the player name
 * and IP, customer and location IDs, a timezone ID, and an auth token and datetime offset typed as
 * doubles.
 */
using System.Runtime.Serialization;

namespace DorreZo.Models
{
    public class WidgetCustomSetting
    {
        [DataMember]
        public string ImageUrl;
        [DataMember]
        public string playerName;
        [DataMember]
        public string playerIP;
        [DataMember]
        public int customerID;
        [DataMember]
        public double authToken;
        [DataMember]
        public double datetimeOffset;
        [DataMember]
        public string timezoneID;
        [DataMember]
        public int locationID;
    }
}
