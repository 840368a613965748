using System;
using System.Runtime.Serialization;

namespace Flow.Controller
{
    /// <summary>
    /// Contains information about upload job
    /// </summary>
    [DataContract]
    public class UploadJob
    {
        /// <summary>
        /// Gets or sets the order upload history identifier.
        /// </summary>
        /// <value>
        /// The order upload history identifier.
        /// </value>
        [DataMember] public int OrderUploadHistoryID { get; set; }

        /// <summary>
        /// Gets or sets the lab order identifier.
        /// </summary>
        /// <value>
        /// The lab order identifier.
        /// </value>
        [DataMember] public string LabOrderId { get; set; }
        /// <summary>
        /// Gets or sets the iq order identifier.
        /// </summary>
        /// <value>
        /// The iq order identifier.
        /// </value>
        [DataMember] public string IQOrderId { get; set; }
        /// <summary>
        /// Gets or sets the name of the project.
        /// </summary>
        /// <value>
        /// The name of the project.
        /// </value>
        [DataMember] public string ProjectName { get; set; }
        /// <summary>
        /// Gets or sets the project unique identifier.
        /// </summary>
        /// <value>
        /// The project unique identifier.
        /// </value>
        [DataMember] public string ProjectGuid { get; set; }
        /// <summary>
        /// Gets or sets the name of the computer.
        /// </summary>
        /// <value>
        /// The name of the computer.
        /// </value>
        [DataMember] public string ComputerName { get; set; }
        /// <summary>
        /// Gets or sets the flow version.
        /// </summary>
        /// <value>
        /// The flow version.
        /// </value>
        [DataMember] public string FlowVersion { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is image match export.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is image match export; otherwise, <c>false</c>.
        /// </value>
        [DataMember] public bool? IsImageMatchExport { get; set; }
        /// <summary>
        /// Gets or sets the subject count.
        /// </summary>
        /// <value>
        /// The subject count.
        /// </value>
        [DataMember] public int SubjectCount { get; set; }
        /// <summary>
        /// Gets or sets the image count.
        /// </summary>
        /// <value>
        /// The image count.
        /// </value>
        [DataMember] public int ImageCount { get; set; }
        /// <summary>
        /// Gets or sets the package count.
        /// </summary>
        /// <value>
        /// The package count.
        /// </value>
        [DataMember] public int PackageCount { get; set; }
        /// <summary>
        /// Gets or sets the create date.
        /// </summary>
        /// <value>
        /// The create date.
        /// </value>
        [DataMember] public DateTime? CreateDate { get; set; }
        /// <summary>
        /// Gets or sets the upload date.
        /// </summary>
        /// <value>
        /// The upload date.
        /// </value>
        [DataMember] public DateTime? UploadDate { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is remote image service upload.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is remote image service upload; otherwise, <c>false</c>.
        /// </value>
        [DataMember] public bool? IsRemoteImageServiceUpload { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is image upload.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is image upload; otherwise, <c>false</c>.
        /// </value>
        [DataMember] public bool? IsImageUpload { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is redo.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is redo; otherwise, <c>false</c>.
        /// </value>
        [DataMember] public bool IsRedo { get; set; }
        /// <summary>
        /// Gets or sets the comments.
        /// </summary>
        /// <value>
        /// The comments.
        /// </value>
        [DataMember] public string Comments { get; set; }
        /// <summary>
        /// Gets or sets the type of the upload.
        /// </summary>
        /// <value>
        /// The type of the upload.
        /// </value>
        [DataMember] public string UploadType { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is project export.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is project export; otherwise, <c>false</c>.
        /// </value>
        public bool IsProjectExport
        {
            // A null flag counts the same as false here, because each test is "!= true".
            get
            {
                // A project export is an upload with none of the three flags set and no real lab
                // order. Only a null LabOrderId or the exact string "0" means no order; "", " 0"
                // or "00" count as an order. Example: all flags null and LabOrderId "0" gives
                // true. IsImageUpload true gives false whatever the LabOrderId.
                if (IsImageMatchExport != true && IsRemoteImageServiceUpload != true && IsImageUpload != true && (LabOrderId == null || LabOrderId == "0"))
                    return true;
                else
                    return false;
            }

        }
        /// <summary>
        /// Gets a value indicating whether this instance is lab order.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is lab order; otherwise, <c>false</c>.
        /// </value>
        public bool IsLabOrder
        {
          // This is not the negation of IsProjectExport. Any set flag makes both properties false.
          // Example: IsImageUpload true with LabOrderId "123" is neither a project export nor a
          // lab order.
          get
          {
                // The lab order id test uses the same exact null-or-"0" rule as IsProjectExport.
                // Each check should stay in step with the one there, or a job could count as both
                // kinds, or as neither.
                if (IsImageMatchExport == true || IsRemoteImageServiceUpload == true || IsImageUpload == true || (LabOrderId == null || LabOrderId == "0"))
                    return false;
                else
                    return true;
            }
        }
        /// <summary>
        /// Gets the icon image path.
        /// </summary>
        /// <value>
        /// The icon image path.
        /// </value>
        public string IconImagePath
        {
            // The order of the tests sets the icon when several flags are true. The image match
            // icon wins over the remote image service icon.
            get
            {
                // A job whose only flag is IsImageUpload, like a plain lab order, falls through to
                // the shopping cart icon. There is no separate image upload icon here.
                if (IsImageMatchExport == true)
                    return " ..\\..\\Images\\export2.png";
                else if (IsProjectExport)
                    return " ..\\..\\Images\\package_export_48.png";
                else if(IsRemoteImageServiceUpload == true)
                    return " ..\\..\\Resources\\image_service_selected.png";
                else
                    return " ..\\..\\Images\\shoppingcart_full_48.png";

            }
        }
        /// <summary>
        /// Gets the type of the upload.
        /// </summary>
        /// <value>
        /// The type of the upload.
        /// </value>
        public string UploadTypeA
        {
            // This label is worked out from the flags and LabOrderId on every read. It is
            // independent of the stored UploadType string, and setting UploadType does not change
            // it.
            get
            {
                // The tests go from most to least specific. Example: IsRemoteImageServiceUpload
                // and IsImageUpload both true gives "Remote Image Service". The final "Lab Order"
                // branch is reached exactly when IsLabOrder is true, because every other case has
                // already returned.
                if (IsImageMatchExport == true)
                    return "ImageMatch Export";
                else if (IsProjectExport)
                    return "Project Export";
                else if (IsRemoteImageServiceUpload == true)
                    return "Remote Image Service";
                else if (IsImageUpload == true)
                    return "Image Upload";
                else
                    return "Lab Order";


            }
        }

    }
}
