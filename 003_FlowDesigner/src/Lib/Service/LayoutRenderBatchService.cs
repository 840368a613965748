/*
 * Renders one stored layout once per subject, either to JPEG files or to a printer, on the STA
 * worker thread that StaBackgroundWorker provides. DoWork fills a UnitOfWorkBatch with one work
 * item per subject index. Each work item deserializes a fresh Layout from the XML, binds the
 * subject, picks an output path, and then prints or writes the image as the print settings direct.
 * Output names are reserved from LayoutSaveImageService while the batch is being built, before any
 * work item runs. The finished batch goes to the IUnitOfWorkProcessor, and completion is reported
 * as 100 percent through WhenFinished.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using StructureMap;
using Flow.Designer.Lib.ProjectInterop;
using Flow.Designer.Model;
using Flow.Designer.Model.Project;
using Flow.Lib.UnitOfWork;
using Flow.Lib.Exceptions;
using System.IO;
using Flow.Lib.Persister;
using Flow.Designer.Model.Settings;

namespace Flow.Designer.Lib.Service
{
    public class LayoutRenderBatchService : StaBackgroundWorker
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private ImageTypes ImageTypes { get; set; }
        private DesignerDynamicFields DesignerDynamicFields { get; set; }
        private string LayoutXml { get; set; }
        private ISubjectsRepository SubjectsRepository { get; set; }
        private LayoutSaveImageService LayoutSaveImageService { get; set; }
        private IUnitOfWorkProcessor UnitOfWorkProcessor { get; set; }
        private PrintSettingsRepository PrintSettingsRepository { get; set; }
        public Schema.LinqModel.DataContext.FlowMasterDataContext FlowMasterDataContext { get; set; }

        /// <summary>
        /// Read at the start of each work item, so setting it skips the items that have not started
        /// yet.
        /// </summary>
        public bool CancelWorker { get; set; }

        private string _currentImageDestination { get; set; }
        private bool _useSubjectGuidFileName { get; set; }
        /// <summary>
        /// FlowMasterDataContext is not set here but is read in DoWork, so callers must assign it
        /// before starting the worker.
        /// </summary>
        public LayoutRenderBatchService(string lx, ImageTypes imageTypes
          , DesignerDynamicFields designerDynamicFields
          , ISubjectsRepository subjects
          , LayoutSaveImageService saveImageService
          , IUnitOfWorkProcessor workProcessor
          , PrintSettingsRepository settingsRepository
          , string currentImageDestination
          , bool useSubjectGuidFileName)
        {
            _currentImageDestination = currentImageDestination;
            _useSubjectGuidFileName = useSubjectGuidFileName;
           ImageTypes = imageTypes;
            DesignerDynamicFields = designerDynamicFields;
            PrintSettingsRepository = settingsRepository;
            WorkerReportsProgress= true;
            WorkerSupportsCancellation=true;
            UnitOfWorkProcessor = workProcessor;
            LayoutXml = lx;
            SubjectsRepository = subjects;
            LayoutSaveImageService = saveImageService;
            DoWork += new DoWorkEventHandler(LayoutRenderBatchService_DoWork);
        }

        void LayoutRenderBatchService_DoWork(object sender, DoWorkEventArgs e)
        {
            try {
                UnitOfWorkBatch UnitOfWorkBatch = StructureMap.ObjectFactory.GetInstance<UnitOfWorkBatch>();
                PrintSettings printSettings = PrintSettingsRepository.Load(FlowMasterDataContext);
                var DPI = printSettings.ImageDPI;

                for (var ndx = 0; ndx < SubjectsRepository.SubjectsCount; ndx++)
                {
                    string  _filename = "";
                    // The lambda runs later, when the processor executes the batch. At submission
                    // time _filename is still empty, so GetNextOutputFilename reserves a
                    // counter-numbered name for every subject.
                    UnitOfWorkBatch.SubmitWork(new Action<object>((param) =>
                    {
                        // The index arrives through the parameter array and is not captured,
                        // because a C# for-loop variable is shared by all closures and would read
                        // as its final value.
                        var workndx = (int)((object[])param)[0];
                        var filename = (string)((object[])param)[1];
                        
                        // Progress is reported before the cancel check and uses the zero-based
                        // index, so the first of 20 items reports 0 and the sixth reports 25.
                        ReportProgress(ToPercentage(workndx,SubjectsRepository.SubjectsCount), "Rendering layout " + workndx.ToString() + " of " + SubjectsRepository.SubjectsCount.ToString());
                        if (e.Cancel || this.CancelWorker) return;
                        // A new Layout is deserialized for each subject, so that binding one
                        // subject does not affect any other work item.
                        Layout templateLayout = ObjectSerializer.FromXmlString<Layout>(LayoutXml);
                        templateLayout.Subject = SubjectsRepository.GetSubject(workndx);
                        templateLayout.ImageTypes = ImageTypes;
                        templateLayout.DesignerDynamicFields = DesignerDynamicFields;

                    //  Use the original filename name field on subject to name output file if checked
                    //  Use the name 1 field on the subject to name output file if checked
                        var _subjectNameOnFileName = printSettings.UseSubjectImageNameInFileName
                              ? templateLayout.GetOriginalFilename(null) : "";

                        // Falls back to the subject name when the image-name option produced
                        // nothing. For example, with both options on and a blank original file
                        // name, the subject name is used.
                        _subjectNameOnFileName = string.IsNullOrWhiteSpace(_subjectNameOnFileName) && printSettings.UseSubjectNameInFileName 
                            ? templateLayout.GetSubjectNameForFileName(null)
                            : _subjectNameOnFileName;

                        if (printSettings.UseSubjectImageNameInFileName  || printSettings.UseSubjectNameInFileName) {
                            if (_subjectNameOnFileName.Length > 0) {
                                // Only the file part is replaced; the directory of the reserved
                                // path is kept and no extension is added here.
                                filename = Path.Combine(new System.IO.FileInfo(filename).Directory.FullName, _subjectNameOnFileName);
                            }
                        }
                        // Set filename from subjectguid when checked in rendering dialog
                        if (_useSubjectGuidFileName)
                        {
                            // The GUID option overrides both earlier choices. The field text is
                            // cut to at most its first 26 characters and given a .jpg extension.
                            _filename = Left(templateLayout.Subject.Fields["SubjectGuid"].ToString(), 26) + ".jpg";
                            filename = Path.Combine(new System.IO.FileInfo(filename).Directory.FullName, _filename);
                        }
                    // Generate Image file from layout
                        if (printSettings.PrintDestination == PrintSettings.PrintDestiations.Image) {
                           // The DPI comes from the print settings, while JPEG compression and
                           // render quality come from the application and designer preferences.
                           templateLayout.GenerateImageFile(    DPI, filename
                                                                , FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression 
                                                                , FlowMasterDataContext.PreferenceManager.Layout.Designer.RenderQuality 
                                                            );
                           return;
                        }
                    // Print Layout to Printer:  prompt for printer or do direct
                        if (printSettings.PrintDestination == PrintSettings.PrintDestiations.Printer) {
                            // A dialog stored on the repository is reused without being shown.
                            // Otherwise a new dialog is used, also without being shown. Any
                            // destination other than image or printer does nothing for this item.
                            if (PrintSettingsRepository.PrintDialog != null) {
                                templateLayout.SendToPrinter(PrintSettingsRepository.PrintDialog);
                                return;
                            }
                            templateLayout.SendToPrinter(false);
                            return;
                        }
                    }), new object[] { 
                            ndx,
                            this.LayoutSaveImageService.GetNextOutputFilename(_currentImageDestination,_filename)
                    });
                }

                // Registered on the batch before the batch is handed to the processor.
                UnitOfWorkBatch.WhenFinished(delegate { ReportProgress(100, "Rendering Layouts Complete"); });
                UnitOfWorkProcessor.SubmitBatch(UnitOfWorkBatch);
            }
            catch (Exception exc)
            {
                // Failures while building or submitting the batch are logged and turned into a
                // progress report of 0 with the message, instead of being rethrown to the worker
                // thread.
                logger.ErrorException("Exception occured.", exc);
                ReportProgress(0, "Error: " + exc.Message);
            }
        }

        /// <summary>
        /// Returns null for a null value or a negative length, and returns a shorter value whole.
        /// For example, "abcdef" with 3 gives "abc".
        /// </summary>
        protected string Left(string value, int length)
        {
            
            if (value == null || length < 0) {
                return null;
            }
            if (value.Length < length) {
                // when value is shorter than length.
                return value;
            }
            return value.Substring(0, length);
        }
        /// <summary>
        /// Truncates toward zero, so 1 of 3 gives 33. DoWork never calls it with a total of zero,
        /// because the loop does not run when there are no subjects.
        /// </summary>
        protected int ToPercentage(int v, int t) {
            return (int)(((1d * v) / t) * 100d);
        }

       
    }
}
