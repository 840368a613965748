/*
 * Holds the program-wide settings as one object whose public read-write properties XmlSerializer
 * writes out and reads back. Dictionaries cannot go through XmlSerializer, so each dictionary is
 * marked XmlIgnore and mirrored by a StringPair array; that array's getter and setter convert
 * through ToPairs and FromPairs. Derived values such as IsNotBasic are ignored as well. Of the
 * members shown, RefreshOptionMappingList is the only one that raises the NotifyPropertyBase
 * change event; setting a plain property sends no notification.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Flow.Lib.Preferences
{
    /// <summary>
    /// The program-wide preferences: folders, edition flags, export defaults, accounts of the
    /// outside services (whose addresses and keys are only what the user or the activation
    /// enters; there are none by default).
    /// </summary>
    public class ApplicationPreferences : NotifyPropertyBase
    {
        /// <summary>
        /// XmlSerializer runs this constructor before it sets the properties it finds, so any
        /// property missing from a stored file keeps the default set here.
        /// </summary>
        public ApplicationPreferences()
        {
            ProjectsDirectory = Path.Combine(FlowContext.FlowAppDataDirPath, "Projects");
            ProjectArchiveDirectory = Path.Combine(FlowContext.FlowAppDataDirPath, "Archive");
            LabOrderQueueDirectory = FlowContext.CombineDir(FlowContext.FlowAppDataDirPath, "LabOrderQueue");

            FlowEncryptPassword = "";
            IsNotFlowMaster = true;
            CreateThumbnails = true;
            ProcessImagesInBackground = true;
            ShowOrderFormUploadProject = true;
            ShareSYDEVEXTokenWithActivationKey = true;

            DefaultJpegCompression = 90;
            ThumbSize = 200;
            AutoPrintLayoutImageCount = 1;
            FlowServerProjectBackupCount = 5;
            SMTP_PORT = 587;
            SMTP_ENABLE_SSL = true;

            ApproveGroupsDescription = "Approve Groups";
            PackageSortOption = "Package Sort Order";
            LastCurrentVersion = "";
            SupportURL = "";
            SupportEmail = "";
            SupportPhone = "";

            // Lists, dictionaries and the error table start empty rather than null, so callers can
            // add to them at once without a null check.
            LookLayouts = new List<string>();
            OptionMappingList = new List<OptionMapping>();
            ImageTypeColors = new Dictionary<string, string>();
            LTPhotographyCompleteDates = new Dictionary<string, string>();
            // The table gets all its columns here, so rows can be added before any file is read.
            UnsentErrors = NewUnsentErrorsTable();
        }

        #region Folders

        public string ProjectsDirectory { get; set; }
        public string NetworkProjectsDirectory { get; set; }
        public string ProjectArchiveDirectory { get; set; }
        public string LabOrderQueueDirectory { get; set; }
        public string FlowServerMergedPafBackupLocation { get; set; }
        public string LastBrowsedFolder { get; set; }
        public string LastExportedFolder { get; set; }

        /// <summary>
        /// The image folder of a project: [network] projects folder \ project guid \ Image.
        /// </summary>
        public string GetFlowProjectImageDirPath(Guid flowProjectGuid, bool isNetworkProject)
        {
            // The flag chooses the root folder. For example, a root of D:\Projects gives
            // D:\Projects\<guid in 8-4-4-4-12 form>\Image. The constructor gives
            // NetworkProjectsDirectory no default, so it must be set before a network project is
            // asked for; if it is left null, Path.Combine throws ArgumentNullException.
            string projectsDir = isNetworkProject ? NetworkProjectsDirectory : ProjectsDirectory;
            return Path.Combine(projectsDir, flowProjectGuid.ToString(), "Image");
        }

        #endregion

        #region Edition and start-up

        public bool IsBasic { get; set; }

        /// <summary>
        /// XmlIgnore keeps this derived, getter-only value out of the file; it is always the
        /// opposite of IsBasic.
        /// </summary>
        [XmlIgnore]
        public bool IsNotBasic
        {
            get { return !IsBasic; }
        }

        public bool IsFlowServer { get; set; }
        public bool IsNotFlowMaster { get; set; }
        public bool ForcePUDOrders { get; set; }
        public bool ServerPorjectsNeedInitialized { get; set; }
        public bool AutoSyncFlowServer { get; set; }
        public int FlowServerProjectBackupCount { get; set; }
        public string FlowStartupPassword { get; set; }
        public string LastCurrentVersion { get; set; }

        /// <summary>
        /// Password of the project databases; several are separated by ",,".
        /// </summary>
        public string FlowEncryptPassword { get; set; }

        #endregion

        #region Capture, images and projects

        public bool CreateThumbnails { get; set; }
        public int ThumbSize { get; set; }
        public bool ProcessImagesInBackground { get; set; }
        public int DefaultJpegCompression { get; set; }
        public int CurrentSubjectIndex { get; set; }
        public bool HideWarningMassImageAssign { get; set; }
        public bool UseGroupObject { get; set; }
        public bool LockSubjectGroupFields { get; set; }
        public bool ApproveGroups { get; set; }
        public string ApproveGroupsDescription { get; set; }
        public bool AlwaysCheckImportData { get; set; }
        public bool AllowPackagesWithNoImage { get; set; }
        public bool DoPUDPackageSummary { get; set; }
        public string PackageSortOption { get; set; }
        public bool ReportShowFooter { get; set; }
        public bool AutoPrintLayout { get; set; }
        public int AutoPrintLayoutImageCount { get; set; }
        public bool EnableRemoteImageService { get; set; }
        public bool DefaultToRemoteImport { get; set; }
        public bool UploadHotFolderArchive { get; set; }
        public bool ShowVerificationStats { get; set; }
        public bool ShowPhotographyCompleteButton { get; set; }
        public bool ShowOrderFormUploadProject { get; set; }
        public bool ShowIntercom { get; set; }
        public List<string> LookLayouts { get; set; }

        /// <summary>
        /// Image type description -> flag colour shown on its images.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> ImageTypeColors { get; set; }

        /// <summary>
        /// This array stands in for ImageTypeColors in the file, under that element name. The
        /// getter builds a new array on every call, so editing an element of the returned array
        /// does not change the dictionary. On reading, XmlSerializer hands the whole array to the
        /// setter, which rebuilds the dictionary.
        /// </summary>
        [XmlArray("ImageTypeColors")]
        public StringPair[] ImageTypeColorsItems
        {
            get { return ToPairs(ImageTypeColors); }
            set { ImageTypeColors = FromPairs(value); }
        }

        /// <summary>
        /// Project guid -> when its photography was reported complete.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> LTPhotographyCompleteDates { get; set; }

        /// <summary>
        /// This works the same way as ImageTypeColorsItems, but for LTPhotographyCompleteDates.
        /// </summary>
        [XmlArray("LTPhotographyCompleteDates")]
        public StringPair[] LTPhotographyCompleteDatesItems
        {
            get { return ToPairs(LTPhotographyCompleteDates); }
            set { LTPhotographyCompleteDates = FromPairs(value); }
        }

        public List<OptionMapping> OptionMappingList { get; set; }

        /// <summary>
        /// Puts the mappings in a new list, so that a list shown before shows the current ones
        /// when it is handed the list again.
        /// </summary>
        public void RefreshOptionMappingList()
        {
            // A null list is not copied, but the change is still announced below.
            if (OptionMappingList != null)
                OptionMappingList = new List<OptionMapping>(OptionMappingList);
            // The event fires after the reference has changed, so a handler that reads
            // OptionMappingList gets the new list object.
            SendPropertyChanged("OptionMappingList");
        }

        #endregion

        #region Export

        public bool ExportDefaultProjectExport { get; set; }
        public bool ExportDefaultDataExport { get; set; }
        public bool ExportDefaultImageMatchExport { get; set; }
        public bool ExportIncludeImages { get; set; }
        public bool ExportUncompressed { get; set; }
        public bool ExportAllImages { get; set; }
        public bool ExportOnlyPrimaryImage { get; set; }
        public bool ExportGroupPhoto { get; set; }
        public bool ExportPose { get; set; }
        public bool ExportApplyCrops { get; set; }
        public bool ExportRenderGreenScreen { get; set; }
        public bool ExportUseOriginalFileName { get; set; }
        public bool ExportSaveLocally { get; set; }
        public bool ExportUploadToLab { get; set; }
        public string ExportJpgQuality { get; set; }
        public bool EnableExportValidation { get; set; }
        public bool ExcludeOrderSummaryInOrderJson { get; set; }
        public bool TurnOffLabOrderUploader { get; set; }

        #endregion

        #region Lab, support and outside services

        public string LabEmail { get; set; }
        public string SupportURL { get; set; }
        public string SupportEmail { get; set; }
        public string SupportPhone { get; set; }
        public string PingTestURL { get; set; }

        public string SMTP_SERVER { get; set; }
        public string SMTP_USER { get; set; }
        public string SMTP_PASSWORD { get; set; }
        public int SMTP_PORT { get; set; }
        public bool SMTP_ENABLE_SSL { get; set; }
        public string SMTP_BLACKLIST { get; set; }

        public string ErrorLogAkey { get; set; }
        public string ErrorLogSkey { get; set; }
        public string ErrorLogBucketName { get; set; }

        public string S3AccessKey { get; set; }
        public string S3SecretKey { get; set; }
        public string S3Region { get; set; }
        public string S3BucketName { get; set; }
        public string S3SubDir { get; set; }
        public string S3BucketNameNewProjects { get; set; }
        public string S3SubDirNewProjects { get; set; }
        public bool S3AllowNewProjectUpload { get; set; }
        public bool S3ProjectFilesContainComputerName { get; set; }
        public string SqsUrl { get; set; }

        public string SalesForceURL { get; set; }
        public string SalesForceUsername { get; set; }
        public string SalesForcePassword { get; set; }
        public string SalesForceClientKey { get; set; }
        public string SalesForceClientSecret { get; set; }
        public string SalesForceAccessToken { get; set; }

        public string SydevexToken { get; set; }
        public string SydevexUser { get; set; }
        public bool ShowSydevexSync { get; set; }
        public bool ShareSYDEVEXTokenWithActivationKey { get; set; }
        public bool AddGroupFieldsToSYDEVEXSubject { get; set; }
        public bool SYDEVEXAutoSyncData { get; set; }
        public bool SYDEVEXAutoSyncSubjectPhotos { get; set; }
        public bool SYDEVEXAutoSyncPrimaryPhotos { get; set; }
        public bool SYDEVEXAutoSyncGroupPhotos { get; set; }

        /// <summary>
        /// Error reports that could not be sent: subject, body, screenShot, logFile, ErrorStore.
        /// </summary>
        public DataTable UnsentErrors { get; set; }

        /// <summary>
        /// Rows.Clear removes only the rows, so the columns stay and the table is ready for new
        /// reports.
        /// </summary>
        public void UnsentErrorsClear()
        {
            UnsentErrors.Rows.Clear();
        }

        #endregion

        private static DataTable NewUnsentErrorsTable()
        {
            // The table is given a name because XmlSerializer will not write a DataTable whose
            // TableName is unset.
            DataTable table = new DataTable("UnsentErrors");
            // Every column is typed string, screenShot and logFile included, so those cells hold
            // text rather than byte arrays.
            foreach (string column in new[] { "subject", "body", "screenShot", "logFile", "ErrorStore" })
                table.Columns.Add(column, typeof(string));
            return table;
        }

        private static StringPair[] ToPairs(Dictionary<string, string> dictionary)
        {
            // A null dictionary gives a null array rather than an empty one.
            if (dictionary == null)
                return null;
            // Each entry becomes one StringPair, in the dictionary's enumeration order.
            return dictionary.Select(p => new StringPair { Key = p.Key, Value = p.Value }).ToArray();
        }

        private static Dictionary<string, string> FromPairs(StringPair[] pairs)
        {
            // This always returns a dictionary, which is empty when the array is null, so the
            // property is never left null after a read.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            if (pairs != null)
                foreach (StringPair pair in pairs)
                    dictionary[pair.Key] = pair.Value;
            return dictionary;
        }
    }
}
