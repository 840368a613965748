using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Flow.Controller
{
    /// <summary>
    /// Contains information about an upload job (image upload)
    /// </summary>
    [DataContract]
    [KnownType(typeof(List<ImageUploadItem>))]
    public class ImageUploadJob
    {

        /// <summary>
        /// Gets or sets the images.
        /// </summary>
        /// <value>
        /// The images.
        /// </value>
        [DataMember(Name = "images")]
        public List<ImageUploadItem> images { get; set; }
        /// <summary>
        /// Gets or sets the source data file.
        /// </summary>
        /// <value>
        /// The source data file.
        /// </value>
        [DataMember(Name = "SourceDataFile")]
        public string SourceDataFile { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageUploadJob"/> class.
        /// </summary>
        public ImageUploadJob()
        {
            // DataContractSerializer does not run this constructor when it reads an ImageUploadJob
            // back, so this empty list only covers jobs built in code. A deserialized job holds
            // whatever the data gave for "images", which can be null if the member was absent.
            this.images = new List<ImageUploadItem>();
        }
    }
    /// <summary>
    /// Contains information about signle image upload item
    /// </summary>
    [DataContract]
    [KnownType(typeof(List<ImageUploadHeader>))]
    public class ImageUploadItem
    {
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        [DataMember(Name = "Url")]
        public string Url { get; set; }
        /// <summary>
        /// Gets or sets the name of the image.
        /// </summary>
        /// <value>
        /// The name of the image.
        /// </value>
        [DataMember(Name = "ImageName")]
        public string ImageName { get; set; }
        /// <summary>
        /// Gets or sets the HTTP headers.
        /// </summary>
        /// <value>
        /// The HTTP headers.
        /// </value>
        [DataMember(Name = "HttpHeaders")]
        public List<ImageUploadHeader> HttpHeaders { get; set; }
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        [DataMember(Name = "Username")]
        public string Username { get; set; }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        [DataMember(Name = "Password")]
        public string Password { get; set; }
        /// <summary>
        /// Gets or sets the method.
        /// </summary>
        /// <value>
        /// The method.
        /// </value>
        [DataMember(Name = "Method")]
        public string Method { get; set; }
        /// <summary>
        /// Gets or sets the gallery unique identifier.
        /// </summary>
        /// <value>
        /// The gallery unique identifier.
        /// </value>
        [DataMember(Name = "GalleryGuid")]
        public string GalleryGuid { get; set; }
        /// <summary>
        /// Gets or sets the subject password.
        /// </summary>
        /// <value>
        /// The subject password.
        /// </value>
        [DataMember(Name = "SubjectPassword")]
        public string SubjectPassword { get; set; }
        /// <summary>
        /// Gets or sets the thumbnail MD5.
        /// </summary>
        /// <value>
        /// The thumbnail MD5.
        /// </value>
        [DataMember(Name = "ThumbnailMd5")]
        public string ThumbnailMd5 { get; set; }
        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        /// <value>
        /// The type of the content.
        /// </value>
        [DataMember(Name = "ContentType")]
        public string ContentType { get; set; }
        /// <summary>
        /// Gets or sets the verify access token.
        /// </summary>
        /// <value>
        /// The verify access token.
        /// </value>
        [DataMember(Name = "VerifyAccessToken")]
        public string VerifyAccessToken { get; set; }
        /// <summary>
        /// Gets or sets the verify API root.
        /// </summary>
        /// <value>
        /// The verify API root.
        /// </value>
        [DataMember(Name = "VerifyApiRoot")]
        public string VerifyApiRoot { get; set; }
        /// <summary>
        /// Gets or sets the verify photo identifier.
        /// </summary>
        /// <value>
        /// The verify photo identifier.
        /// </value>
        [DataMember(Name = "VerifyPhotoId")]
        public string VerifyPhotoId { get; set; }

        /// <summary>
        /// Gets or sets the project upload identifier.
        /// </summary>
        /// <value>
        /// The project upload identifier.
        /// </value>
        [DataMember(Name = "ProjectUploadID")]
        public string ProjectUploadID { get; set; }

        /// <summary>
        /// Gets or sets the source data file.
        /// </summary>
        /// <value>
        /// The source data file.
        /// </value>
        [DataMember(Name = "SourceDataFile")]
        public string SourceDataFile { get; set; }

        /// <summary>
        /// Gets or sets the sydevex subject identifier.
        /// </summary>
        /// <value>
        /// The sydevex subject identifier.
        /// </value>
        [DataMember(Name ="SYDEVEXSubjectID")]
        public string SYDEVEXSubjectID { get; set; }
        /// <summary>
        /// Gets or sets the sydevex photo identifier.
        /// </summary>
        /// <value>
        /// The sydevex photo identifier.
        /// </value>
        [DataMember(Name ="SYDEVEXPhotoID")]
        public string SYDEVEXPhotoID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is primary.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is primary; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "IsPrimary")]
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageUploadItem"/> class.
        /// </summary>
        public ImageUploadItem()
        {
            // The same rule applies here: the empty header list exists only for items built in
            // code. A deserialized item keeps the "HttpHeaders" member from the data, so it may be
            // null when that member is missing.
            this.HttpHeaders = new List<ImageUploadHeader>();
        }
    }
    /// <summary>
    /// Contains information about each image header. Used for incremental image uploading
    /// </summary>
    [DataContract]
    public class ImageUploadHeader
    {
        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        /// <value>
        /// The header.
        /// </value>
        [DataMember(Name = "header")]
        public string header { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [DataMember(Name = "value")]
        public string value { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageUploadHeader"/> class.
        /// </summary>
        public ImageUploadHeader()
        {

        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageUploadHeader"/> class.
        /// </summary>
        /// <param name="h">The h.</param>
        /// <param name="v">The v.</param>
        public ImageUploadHeader(string h, string v)
        {
            // Both values are stored as given, with no trimming or null check. A null header name
            // or value passes through to whatever later sends the headers.
            this.header = h;
            // The header name and value are kept as two separate members so they serialize as
            // "header"/"value" pairs. This keeps duplicate header names, which a dictionary would
            // merge.
            this.value = v;
        }
    }
}
