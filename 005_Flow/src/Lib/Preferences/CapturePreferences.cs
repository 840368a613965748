using System.Xml.Serialization;

namespace Flow.Lib.Preferences
{
    public class CapturePreferences
    {
        public CapturePreferences()
        {
            HotFolderDirectory = FlowContext.FlowHotFolderDirPath;
            UseDefaultHotFolder = true;
            ForcedCrop = "None";
            WarnOnSecondScan = true;
            WarnOnNoImagesAssigned = true;
        }

        public string HotFolderDirectory { get; set; }
        public bool UseDefaultHotFolder { get; set; }
        public string OverlayPngPath { get; set; }
        public string HorizontalOverlayPngPath { get; set; }

        /// <summary>
        /// Crop put on every captured image: "None", or the crop in the form "8x10 | 10x8".
        /// </summary>
        public string ForcedCrop { get; set; }

        public bool FirstImageAsPrimary { get; set; }
        public bool OneImagePerSubject { get; set; }
        public bool AlwaysAssignPackageToPrimary { get; set; }
        public bool ResetImageNumberingPerSubject { get; set; }
        public bool AllowVertGroupImages { get; set; }
        public bool UseAutoImageFlag { get; set; }
        public bool UseExcludeSubjectFlag { get; set; }
        public bool ArrowKeysForSubjects { get; set; }
        public bool AutoCapFirstLast { get; set; }
        public bool SmartShooter { get; set; }
        public bool CompareLocalAndSydevexImageCounts { get; set; }

        /// <summary>
        /// What a scan of an unknown ticket shows: "Show Order Entry" or "Show Selected Image".
        /// </summary>
        public string NewTicketScanAction { get; set; }

        public bool WarnOnSecondScan { get; set; }

        /// <summary>
        /// The capture code's name for WarnOnSecondScan, which the preferences panel sets.
        /// </summary>
        [XmlIgnore]
        public bool WarnSecondScan
        {
            get { return WarnOnSecondScan; }
            set { WarnOnSecondScan = value; }
        }

        public bool WarnOnNoImagesAssigned { get; set; }

        /// <summary>
        /// The capture code's name for WarnOnNoImagesAssigned, which the preferences panel sets.
        /// </summary>
        [XmlIgnore]
        public bool WarnNoImagesAssignedToCurrentSubject
        {
            get { return WarnOnNoImagesAssigned; }
            set { WarnOnNoImagesAssigned = value; }
        }

        /// <summary>
        /// Meta match: the EXIF tag of a captured image whose value finds the subject.
        /// </summary>
        public bool MetaMatchAutoAssign { get; set; }
        public ExifField MetaMatchSourceField { get; set; }
        public ExifField MetaMatchDestinationField { get; set; }
    }
}
