/*
 * Describes a content group and its logo. ContentGroup holds ownership IDs, text fields, and the
 * logo both as raw bytes and as a GraphicsDTO. GraphicsDTO holds one stored image: its file
 * metadata, its content as bytes and as base64 strings, audit fields, and crop and placement
 * geometry.
 */
using System;
using System.Runtime.Serialization;

namespace DorreZo.Models.ResponseData
{
    [Serializable]
    public class ContentGroup
    {
        [DataMember]
        public int DepartmentId { get; set; }

        [DataMember]
        public int CustomerId { get; set; }

        [DataMember]
        public int CustomerProfileId { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string RefType { get; set; }

        [DataMember]
        public string OriginalImageUrl { get; set; }

        [DataMember]
        public bool IsLogoExist { get; set; }

        [DataMember]
        public int UpdatedBy { get; set; }

        [DataMember]
        public GraphicsDTO LogoDetails { get; set; }

        /// <summary>
        /// Logo and LogoDetails are independent properties, so nothing keeps these bytes in step
        /// with LogoDetails.FileContent or its base64 strings.
        /// </summary>
        [DataMember]
        public byte[] Logo { get; set; }
    }
    public class GraphicsDTO
    {
        [DataMember]
        public int FileId { get; set; }

        [DataMember]
        public int LocationId { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string FileDescription { get; set; }

        [DataMember]
        public string FileType { get; set; }

        /// <summary>
        /// Held as an int, so the size is capped at int.MaxValue (2,147,483,647).
        /// </summary>
        [DataMember]
        public int FileSize { get; set; }

        [DataMember]
        public string UsedFor { get; set; }

        [DataMember]
        public string ImageBase64 { get; set; }

        [DataMember]
        public byte[] FileContent { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        /// <summary>
        /// CreatedAt and LastModifiedAt are not nullable, so unset values read as
        /// DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime CreatedAt { get; set; }

        [DataMember]
        public int CreatedBy { get; set; }

        [DataMember]
        public DateTime LastModifiedAt { get; set; }

        [DataMember]
        public int LastModifiedBy { get; set; }

        [DataMember]
        public string ModifyByIp { get; set; }

        [DataMember]
        public string OriginalImageBase64 { get; set; }

        [DataMember]
        public string OriginalImageName { get; set; }

        [DataMember]
        public string OriginalImageUrl { get; set; }

        /// <summary>
        /// The geometry values are nullable doubles, so null marks a value that was never supplied,
        /// as distinct from 0.
        /// </summary>
        [DataMember]
        public double? CroppedImageHeight { get; set; }

        [DataMember]
        public double? CroppedImageWidth { get; set; }

        [DataMember]
        public double? CroppedLeftPostion { get; set; }

        [DataMember]
        public double? CroppedTopPostion { get; set; }

        [DataMember]
        public double? ImageRotate { get; set; }

        [DataMember]
        public double? ImageHeight { get; set; }

        [DataMember]
        public double? ImageWidth { get; set; }

        [DataMember]
        public double? LeftPosition { get; set; }

        [DataMember]
        public double? TopPosition { get; set; }

        [DataMember]
        public string LogoBase64 { get; set; }
    }
}
