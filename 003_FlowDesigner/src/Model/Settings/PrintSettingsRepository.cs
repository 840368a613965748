/*
 * Saves and loads PrintSettings field by field through the Layout.Designer preferences of a
 * FlowMasterDataContext. Save writes into a new context and then calls SavePreferences. Load reads
 * from a new or supplied context into a fresh PrintSettings. A static PrintDialog, shared by every
 * instance, is created on first access and then reused.
 */
using Flow.Schema.LinqModel.DataContext;
using System.Windows;
using System.Windows.Controls;

namespace Flow.Designer.Model.Settings
{
    public class PrintSettingsRepository : IPrintSettingsRepository
    {
        /// <summary>
        /// Null until the PrintDialog property is first read.
        /// </summary>
        protected static PrintDialog _printDialog;

        private Flow.Designer.Properties.Settings DesignerSettings { get; set; }

        public static PrintDialog PrintDialog
        {
            get
            {
                // The existing dialog is reused; a new one is created only when none is stored
                // yet.
                PrintDialog pd = _printDialog ?? new PrintDialog();
                _printDialog = pd;
                return pd;
            }
        }

        public PrintSettingsRepository()
        {
            DesignerSettings = Flow.Designer.Properties.Settings.Default;
        }

        /// <summary>
        /// Save writes to the database preferences of a new FlowMasterDataContext, which Load reads.
        /// </summary>
        public void Save(PrintSettings ps)
        {
            var fmdc = new FlowMasterDataContext();
            // The enum is stored as its int value: 0 for Printer and 1 for Image.
            fmdc.PreferenceManager.Layout.Designer.PrintDestination = (int)ps.PrintDestination;
            fmdc.PreferenceManager.Layout.Designer.ImageFormat = ps.ImageFormat;
            fmdc.PreferenceManager.Layout.Designer.ImageOutputFolderPath = ps.ImageOutputFolderPath;
            fmdc.PreferenceManager.Layout.Designer.ImageDPI = ps.ImageDPI;
            fmdc.PreferenceManager.Layout.Designer.UseSubjectImageNameInFileName = ps.UseSubjectImageNameInFileName;
            fmdc.PreferenceManager.Layout.Designer.UseSubjectNameInFileName = ps.UseSubjectNameInFileName;
            // Nothing is persisted until SavePreferences runs.
            fmdc.SavePreferences();
        }

        /// <summary>
        /// Load PrintSettings from a new Flow.Schema.LinqModel.DataContext.FlowMasterDataContext
        /// </summary>
        /// <returns></returns>
        public PrintSettings Load()
        {
            return Load(new FlowMasterDataContext());
        }

        /// <summary>
        /// Load from Flow.Schema.LinqModel.DataContext.FlowMasterDataContext
        /// </summary>
        /// <param name="fmdc"></param>
        /// <returns></returns>
        public PrintSettings Load(FlowMasterDataContext fmdc)
        {
            var ps = new PrintSettings();
            int dest = fmdc.PreferenceManager.Layout.Designer.PrintDestination;
            // Only 0 and 1 are mapped. Any other stored value, such as 2, keeps the constructor
            // default of Image.
            if (dest == 0) ps.PrintDestination = PrintSettings.PrintDestiations.Printer;
            else if (dest == 1) ps.PrintDestination = PrintSettings.PrintDestiations.Image;
            // The stored values replace the constructor defaults exactly as read, with no fallback
            // when a value is empty.
            ps.ImageFormat = fmdc.PreferenceManager.Layout.Designer.ImageFormat;
            ps.ImageOutputFolderPath = fmdc.PreferenceManager.Layout.Designer.ImageOutputFolderPath;
            ps.ImageDPI = fmdc.PreferenceManager.Layout.Designer.ImageDPI;
            ps.UseSubjectImageNameInFileName = fmdc.PreferenceManager.Layout.Designer.UseSubjectImageNameInFileName;
            ps.UseSubjectNameInFileName = fmdc.PreferenceManager.Layout.Designer.UseSubjectNameInFileName;
            return ps;
        }

    }
}
