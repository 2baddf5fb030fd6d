/*
 * Carries one channel's settings and metadata from response data, built either empty or from a
 * DataRow. The class is [Serializable] and implements IExtensibleDataObject. On read,
 * DataContractSerializer stores members it does not recognize in ExtensionData, and on write it
 * emits them again, so a round trip keeps fields added by a newer contract. Most properties wrap a
 * private field and the rest are auto-properties; the two forms behave the same.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace DorreZo.Models.ResponseData
{
    [Serializable]
    public class Channel : IExtensibleDataObject
    {
        public Channel() { }
        /// <summary>
        /// Reads only the ChannelID, ChannelName and Subscribed columns, and every other property
        /// keeps its initializer or default. DataRow.IsNull throws ArgumentException when the table
        /// has no column of that name, so the row's table must include all three columns.
        /// </summary>
        public Channel(DataRow dr)
        {
            // Convert.ToInt32 accepts integers and numeric strings: a stored "42" becomes 42,
            // while a non-numeric string throws FormatException.
            if (!dr.IsNull("ChannelID"))
                ChannelID = Convert.ToInt32(dr["ChannelID"]);
            if (!dr.IsNull("ChannelName"))
                ChannelName = dr["ChannelName"].ToString();
            // A boolean column converts directly. Convert.ToBoolean on a string accepts "True" or
            // "False" but throws FormatException for "1".
            if (!dr.IsNull("Subscribed"))
                Subscription = Convert.ToBoolean(dr["Subscribed"]);
            else
                Subscription = false;
        }
        private int _ChannelID;
        private int _CustomerID;
        private string _ChannelName;
        private int _TypeID;
        private string _Description;
        private int _LanguageID;
        private string _FileServerDirectory;
        private string _SQLServerURL;
        private string _MediaPlanDatabase;
        private string _MediaPlanTable;
        /// <summary>
        /// Each instance gets four dates set ten years before its own construction time, read from
        /// the local clock. For example, an object built at 10:00 gets 10:00 on the same date ten
        /// years earlier, and 29 February becomes 28 February. Both constructors run these
        /// initializers, but DataContractSerializer does not run constructors when it deserializes.
        /// </summary>
        private DateTime _StartDate = DateTime.Now.AddYears(-10);
        private DateTime _EndDate = DateTime.Now.AddYears(-10);
        private DateTime _CreatedOn = DateTime.Now.AddYears(-10);
        private DateTime _LastUpdatedOn = DateTime.Now.AddYears(-10);
        private int _StorageId;
        private bool _MusicPicker;
        private bool _MusicServices;
        private bool _IsVideo;
        private string _Language;
        private int _CustomerProAutId;
        private RowStatus _rowStatus;
        private string _uncPath;
        private bool _active;
        private bool _isTemplate;
        private bool _isPublic;
        private bool _isGlobal;
        private int _platformCount;
        private string _contentType;
        /// <summary>
        /// Marked [NonSerialized] so that field-based serialization of this [Serializable] type
        /// skips it. The extension data goes through the ExtensionData property instead.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject _extensionData;
        [DataMember]
        public int ChannelID
        {
            get { return _ChannelID; }
            set { _ChannelID = value; }
        }
        [DataMember]
        public int CustomerID
        {
            get { return _CustomerID; }
            set { _CustomerID = value; }
        }
        [DataMember]
        public string ChannelName
        {
            get { return _ChannelName; }
            set { _ChannelName = value; }
        }
        [DataMember]
        public int TypeID
        {
            get { return _TypeID; }
            set { _TypeID = value; }
        }
        [DataMember]
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        [DataMember]
        public int LanguageID
        {
            get { return _LanguageID; }
            set { _LanguageID = value; }
        }
        [DataMember]
        public string FileServerDirectory
        {
            get { return _FileServerDirectory; }
            set { _FileServerDirectory = value; }
        }
        [DataMember]
        public string SQLServerURL
        {
            get { return _SQLServerURL; }
            set { _SQLServerURL = value; }
        }
        [DataMember]
        public string MediaPlanDatabase
        {
            get { return _MediaPlanDatabase; }
            set { _MediaPlanDatabase = value; }
        }
        [DataMember]
        public string MediaPlanTable
        {
            get { return _MediaPlanTable; }
            set { _MediaPlanTable = value; }
        }
        [DataMember]
        public DateTime StartDate
        {
            get { return _StartDate; }
            set { _StartDate = value; }
        }
        [DataMember]
        public DateTime EndDate
        {
            get { return _EndDate; }
            set { _EndDate = value; }
        }
        [DataMember]
        public DateTime CreatedOn
        {
            get { return _CreatedOn; }
            set { _CreatedOn = value; }
        }
        [DataMember]
        public DateTime LastUpdatedOn
        {
            get { return _LastUpdatedOn; }
            set { _LastUpdatedOn = value; }
        }
        [DataMember]
        public int StorageId
        {
            get { return _StorageId; }
            set { _StorageId = value; }
        }
        [DataMember]
        public bool MusicPicker
        {
            get { return _MusicPicker; }
            set { _MusicPicker = value; }
        }
        [DataMember]
        public bool MusicServices
        {
            get { return _MusicServices; }
            set { _MusicServices = value; }
        }
        [DataMember]
        public bool IsVideo
        {
            get { return _IsVideo; }
            set { _IsVideo = value; }
        }
        [DataMember]
        public string Language
        {
            get { return _Language; }
            set { _Language = value; }
        }
        [DataMember]
        public int CustomerProAutId
        {
            get { return _CustomerProAutId; }
            set { _CustomerProAutId = value; }
        }
        [DataMember]
        public RowStatus RowStatus
        {
            get { return _rowStatus; }
            set { _rowStatus = value; }
        }
        [DataMember]
        public string UncPath
        {
            get { return _uncPath; }
            set { _uncPath = value; }
        }

        [DataMember]
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        [DataMember]
        public bool IsTemplate
        {
            get { return _isTemplate; }
            set { _isTemplate = value; }
        }

        [DataMember]
        public int CustomerProfileID { get; set; }

        [DataMember]
        public bool IsPublic
        {
            get { return _isPublic; }
            set { _isPublic = value; }
        }

        [DataMember]
        public bool IsGlobal
        {
            get { return _isGlobal; }
            set { _isGlobal = value; }
        }

        [DataMember]
        public int PlatformCount
        {
            get { return _platformCount; }
            set { _platformCount = value; }
        }
        [DataMember]
        public string ContentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }

        /// <summary>
        /// An auto-property set from the Subscribed column in the DataRow constructor, where a DB
        /// null becomes false.
        /// </summary>
        [DataMember]
        public bool Subscription { get; set; }

        [DataMember]
        public bool IsLinked { get; set; }

        [DataMember]
        public bool IsRemoved { get; set; }

        [DataMember]
        public bool IsNormal { get; set; }

        [DataMember]
        public bool IsPassword { get; set; }

        [DataMember]
        public bool Orientation { get; set; }

        [DataMember]
        public bool IsLiveOverride { get; set; }

        [DataMember]
        public string SubscriberPassword { get; set; }

        [DataMember]
        public int SalesExecutiveID { get; set; }
        [DataMember]
        public bool IsCustomerBackground { get; set; }

        [DataMember]
        public int TotalFileCount { get; set; }

        [DataMember]
        public long TotalFileSize { get; set; }

        [DataMember]
        public int TargetResolutionID { get; set; }

        [DataMember]
        public int ContentGroupID { get; set; }

        [DataMember]
        public string CreatedByName { get; set; }

        [DataMember]
        public bool IsTouch { get; set; }

        [DataMember]
        public bool IsLogoExist { get; set; }

        [DataMember]
        public string TemplateFor { get; set; }

        [DataMember]
        public string ContentGroup { get; set; }

        /// <summary>
        /// Nullable, so an absent sequence number stays null rather than 0.
        /// </summary>
        [DataMember]
        public int? SeqNo { get; set; }

        [DataMember]
        public string ChannelFor { get; set; }

        /// <summary>
        /// Has no [DataMember]. DataContractSerializer fills and reads it through
        /// IExtensibleDataObject rather than as a data member.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }
    }
}
