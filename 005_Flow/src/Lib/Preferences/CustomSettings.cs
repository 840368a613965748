using System.Collections.Generic;

namespace Flow.Lib.Preferences
{
    /// <summary>
    /// A lab's or studio's own settings, read from CustomSettings/CustomSettings.xml in the
    /// application data folder (written with these defaults when missing).
    /// </summary>
    public class CustomSettings
    {
        public CustomSettings()
        {
            CreateNewProjectShowOrderForm = true;
            LoginLength = 4;
        }

        /// <summary>
        /// Address of the SYDEVEX web service; none by default.
        /// </summary>
        public string SydevexApiRoot { get; set; }

        public string DefaultReport { get; set; }
        public string DefaultCaptureLayout { get; set; }
        public int LoginLength { get; set; }

        public bool Force8x10Crop { get; set; }
        public bool UseSubjectExcludeFlag { get; set; }
        public bool CreateNewProjectShowOrderForm { get; set; }
        public bool HideTicketCodeAndPackageSummaryInCapture { get; set; }

        public bool? PafIncludeJsonData { get; set; }
        public bool? UpdateVisiblefieldsFromMappedDataImport { get; set; }
        public bool? RequireCustomerAddress { get; set; }
        public bool? ReportStackSortDefault { get; set; }
        public bool? TurnOffLabOrderUploader { get; set; }
        public bool? ShowSydevexSync { get; set; }
        public bool? EnableExportValidation { get; set; }

        /// <summary>
        /// Layout files removed from the layouts folder whenever the settings load.
        /// </summary>
        public List<string> RemovedLayouts { get; set; }

        /// <summary>
        /// Fills what the file left out.
        /// </summary>
        public void Initialize()
        {
            if (RemovedLayouts == null)
                RemovedLayouts = new List<string>();
        }
    }
}
