/*
 * Describes a machine location for serialization: identity, customer and profile links, address
 * and coordinates, contact details and an optional nested time record. MachineLocation pairs
 * [Serializable] with IExtensibleDataObject, so members the data-contract serializer does not
 * recognize are kept in ExtensionData and written back on output rather than dropped. TimeInfoDTO
 * is a separate contract whose DateTime members are nullable, so each may be absent.
 */
using System;
using System.Runtime.Serialization;

namespace DorreZo.Models.ResponseData
{
    [Serializable]
    public class MachineLocation : IExtensibleDataObject
    {
        /// <summary>
        /// These three fields back explicit properties that only pass values through; every other
        /// data member is an auto-property.
        /// </summary>
        private int _locationId;
        private string _locationName;
        private string _locationDescription;

        /// <summary>
        /// NonSerialized excludes this field when fields are serialized under [Serializable]; the
        /// data-contract serializer reaches it through the ExtensionData property instead.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject _extensionData;

        [DataMember]
        public int LocationID
        {
            get { return _locationId; }
            set { _locationId = value; }
        }
        [DataMember]
        public string LocationName
        {
            get { return _locationName; }
            set { _locationName = value; }
        }
        [DataMember]
        public string LocationDescription
        {
            get { return _locationDescription; }
            set { _locationDescription = value; }
        }
        [DataMember]
        public int LocationTypeID { get; set; }
        [DataMember]
        public int CustProfileID { get; set; }
        [DataMember]
        public int CustomerProfileID { get; set; }
        [DataMember]
        public string CustomerProfileName { get; set; }
        [DataMember]
        public int CustomerID { get; set; }
        [DataMember]
        public string CustomerName { get; set; }
        [DataMember]
        public string Active { get; set; }
        [DataMember]
        public bool IsLinked { get; set; }
        [DataMember]
        public string City { get; set; }
        [DataMember]
        public string Zip { get; set; }
        [DataMember]
        public string Country { get; set; }
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public string From { get; set; }
        [DataMember]
        public string To { get; set; }
        [DataMember]
        public int GroupMemberId { get; set; }
        [DataMember]
        public bool IsActive { get; set; }
        [DataMember]
        public bool IsReseller { get; set; }
        [DataMember]
        public double Latitude { get; set; }
        [DataMember]
        public double Longitude { get; set; }
        /// <summary>
        /// TimeInfo is a reference and stays null when no time data was supplied; its members are
        /// declared in TimeInfoDTO below.
        /// </summary>
        [DataMember]
        public TimeInfoDTO TimeInfo { get; set; }
        /// <summary>
        /// ContactID is nullable, so a location without a contact can carry null rather than zero.
        /// </summary>
        [DataMember]
        public int? ContactID { get; set; }
        [DataMember]
        public string ContactEmail { get; set; }
        [DataMember]
        public string ContactName { get; set; }
        [DataMember]
        public string ContactCell { get; set; }
        [DataMember]
        public string ContactPosition { get; set; }

        /// <summary>
        /// Required by IExtensibleDataObject: on reading, the serializer stores unknown members
        /// here, and on writing it emits them again, so a round trip keeps them.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }
    }

    /// <summary>
    /// Because the type carries DataContract, only members marked DataMember are serialized; the
    /// nullable DateTimes let a missing time stay null instead of DateTime.MinValue.
    /// </summary>
    [DataContract]
    public class TimeInfoDTO
    {
        [DataMember]
        public DateTime? Time { get; set; }
        [DataMember]
        public DateTime? Sunrise { get; set; }
        [DataMember]
        public DateTime? Sunset { get; set; }
        [DataMember]
        public string TimeZoneID { get; set; }
        [DataMember]
        public decimal RawOffset { get; set; }
        [DataMember]
        public decimal DSTOffset { get; set; }
    }
}
