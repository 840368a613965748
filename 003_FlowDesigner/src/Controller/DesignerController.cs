/*
 * Runs the layout designer around one DesignerModel that the surface, nodes panel, properties
 * controller and history controller all share. Main must run first: it sets FlowMasterDataContext
 * and FlowProject, and the print and batch methods read both. Activate and Deactivate toggle
 * IsActive, which the preview service's subject handler checks before it refreshes the model;
 * Deactivate also saves the grid size, and each SurfaceLoaded restores it. Printing reloads print
 * settings each time and renders the current layout either to image files or to the printer. Batch
 * printing hands the layout, serialized to XML, to LayoutRenderBatchService, and can zip the
 * rendered JPEGs into an order when the service reports completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Flow.Designer.Model;
using System.Runtime.ExceptionServices;
using Flow.Designer.View;
using Flow.Designer.Lib;
using Flow.Designer.Lib.Service;
using Flow.Designer.Model.Project;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Lib.Persister;
using Flow.Helpers;
using Flow.Designer.Model.Settings;
using Flow.Schema.LinqModel.DataContext;
using Flow.Designer.Lib.ProjectRepository;
using Flow.Designer.Model.Designer;
using System.Xml.Linq;
using Subject = Flow.Schema.LinqModel.DataContext.Subject;

namespace Flow.Designer.Controller
{
    public class DesignerController : IFlowController
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The constructor passes this same instance to the properties and nodes controllers, the
        /// surface and the history wrapper, so an edit made through any of them is seen by the
        /// others.
        /// </summary>
        protected DesignerModel _model = new DesignerModel();
        public SelectableLayout SelectableLayout { get { return _model.SelectableLayout;  } }
        /// <summary>
        /// Reads and writes go through SelectableLayout, so assigning Layout replaces the layout
        /// held by the model's selection wrapper.
        /// </summary>
        protected Layout Layout { get { return SelectableLayout.Layout; } set { SelectableLayout.Layout = value; } }
        public ConfigRepository ConfigRepository { get; set; }
        public HistoryController HistoryController { get; set; }
        public PropertiesController PropertiesController { get; set; }
        protected NodesController NodesController { get; set; }
        public FlowMasterDataContext FlowMasterDataContext { get; set; }
        public FlowProject FlowProject { get; set; }
        protected ILayoutSubjectsPreviewService LayoutSubjectsPreviewService { get; set; }
        protected LayoutSaveImageService LayoutSaveImageService { get; set; }
        public DisplayableFile CurrentSelectedLayout { get; set; }
        public Surface Surface { get; set; }
        public PropertiesPanel Properties { get; set; }
        public Nodes Nodes { get; set; }
        private PrintSettingsRepository PrintSettingsRepository { get; set; }
        /// <summary>
        /// Image output folder. BatchPrint sets it from preferences or from its temp destination.
        /// Single-image printing fills it from print settings only while it is empty, so a folder
        /// left by an earlier batch stays in use.
        /// </summary>
        protected string currentImageDestination;
        private Flow.Lib.UnitOfWork.IUnitOfWorkProcessor UnitOfWorkProcessor { get; set; }
        /// <summary>
        /// Set when a batch render starts, and cleared when the batch progress handler sees a
        /// cancel or the completion message.
        /// </summary>
        public bool renderingImages = false;
        public DesignerController() { }
        public DesignerController(Surface s, Nodes n, History h, PropertiesPanel p, ConfigRepository cr, ILayoutSubjectsPreviewService previewService, LayoutSaveImageService saveImageService, Flow.Lib.UnitOfWork.IUnitOfWorkProcessor workProcessor, PrintSettingsRepository settingsRepository)
        {
            PrintSettingsRepository = settingsRepository;
            LayoutSaveImageService = saveImageService;
            UnitOfWorkProcessor = workProcessor;
            // The properties and nodes controllers are bound to sub-panels of the surface, so the
            // surface passed in must already contain uxProperties and uxNodes.
            this.PropertiesController = new PropertiesController(s.uxProperties, _model);
            this.PropertiesController.DesignerController = this;
            this.NodesController = new NodesController(s.uxNodes, _model, this);
            this.LayoutSubjectsPreviewService = previewService;
            this.Nodes = n;
            this.Surface = s;
            this.Surface.Designer = this;
            this.Surface.Model = _model;
            this.Surface.DataContextChanged +=
                new System.Windows.DependencyPropertyChangedEventHandler(Surface_DataContextChanged);
            this.Surface.PreviewService = previewService;

            // Subject changes from the preview service are ignored while the designer is inactive.
            // The sender must implement ICurrentSubjectRepository, or the cast below throws.
            previewService.SubjectChanged += (sender, e) =>
			{
				if(!IsActive)
					return;

				// Binding and model notifications are suspended while dynamic fields, image types
				// and the subject are replaced together. The surface is then rebuilt once, after
				// notifications resume.
				this.Surface.SuspendLayoutBinding = true;

				_model.SuspendPropertyNotifying("*");

				_model.DesignerDynamicFields = DesignerDynamicFields.Build(FlowProject);
				_model.ImageTypes = GetImageTypes();
				
				var subjectRepo = (ICurrentSubjectRepository)sender;
                _model.Subject = subjectRepo.GetSubject();
				_model.ResumePropertyNotifying("*", false);
				this.Surface.SuspendLayoutBinding = false;
                // An exception from the rebuild doesn't leave the event handler, so it doesn't
                // reach the preview service.
                try
                {
                    this.Surface.RebuildLayoutElements();
                }
                catch (Exception)
                {}
			};

            // The history controller's constructor takes its first snapshot here, so the layout
            // present at construction is the bottom entry of the undo stack.
            this.HistoryController = new HistoryController(new Model.Designer.ObservableDesignerModel(_model));
            this.ConfigRepository = cr;
            this.Properties = p;
            Surface.SurfaceLoaded += (sender, args) =>
            {
                LoadUserState();
            };
        }

        /// <summary>
        /// The attribute lets corrupted-state exceptions reach handlers in this method under the
        /// .NET Framework. Only SEHException is caught: it is logged and null is returned, so
        /// callers can store a null ImageTypes in the model.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected ImageTypes GetImageTypes()
        {
            try
            {
                return ImageTypes.Build(FlowMasterDataContext, FlowProject);
            }
            catch (System.Runtime.InteropServices.SEHException ex)
            {
                logger.Error("Failed to load list of Image Types " + ex.Message);
            }

            return null;
        }

        void Surface_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Keeps the nodes panel bound to whatever layout is current each time the surface's
            // DataContext changes.
            this.Nodes.DataContext = (Object)this.Layout;
        }
        /// <summary>
        /// Set by Activate and Deactivate; read by the SubjectChanged handler wired in the
        /// constructor.
        /// </summary>
        protected bool IsActive { get; set; }
        public void Deactivate()
        {
            IsActive = false;
            SaveUserState();
        }
		
        /// <summary>
        /// Only the grid size is saved; it goes through ConfigRepository, and LoadUserState reads
        /// it back.
        /// </summary>
        protected void SaveUserState()
        {
            var state = new PersistedDesignerState() {
                                     GridSize = this.Surface.GridAdorner.GridSize,
                                         };
                                        
            this.ConfigRepository.Save(state);
        }
        protected void LoadUserState()
        {
            try
            {
                // A failed load shows the full exception in a message box and leaves the grid size
                // unchanged.
                var state = this.ConfigRepository.Load<PersistedDesignerState>();
                this.Surface.GridAdorner.GridSize = state.GridSize;
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show("Error loading designer state: " + ex.ToString());
            }
        }
        public void Activate()
        {
            // Dynamic fields are replaced only when a project is set; otherwise the model keeps
            // the previous ones. IsActive is set last, so the subject handler ignores changes
            // raised during these steps.
            Surface.PreviewService.UpdateRecordsCount();
			var dynamicFields = new DesignerDynamicFields();
			if (FlowProject != null)
			{
				dynamicFields.Fields = FlowProject.Organization.Fields;
				_model.DesignerDynamicFields = dynamicFields;
			}
			
            _model.Subject = Surface.PreviewService.GetCurrentSubject();
			
			_model.ImageTypes = GetImageTypes();
            IsActive = true;
        }
        /// <summary>
        /// Write-only switch. False hides the new and save buttons, the node delete, duplicate and
        /// rotate buttons, and the tools panel. Hidden keeps their space in the layout, unlike
        /// Collapsed.
        /// </summary>
        public bool CanCreateEditLayouts
        {
            set
            {
                var visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                Surface.uxNew.Visibility = visibility;
                Surface.uxSave.Visibility = visibility;
                Surface.uxNodes.uxDeleteNode.Visibility = visibility;
                Surface.uxNodes.uxDuplicateNode.Visibility = visibility;
                Surface.uxNodes.uxRotateAllNodes.Visibility = visibility;
                Surface.spTools.Visibility = visibility;
            }
        }
        /// <summary>
        /// Puts the surface into the parent control and stores the data context and project that
        /// later calls depend on. The project is passed on to the preview service only when the
        /// service is the concrete LayoutSubjectsPreviewService.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void Main(FlowProject fp, FlowMasterDataContext fdt, ContentControl parent)
        {
            logger.Info("Loading Layout Designer Main 1");
            parent.Content = Surface;
            FlowMasterDataContext = fdt;
            FlowProject = fp;
            var projectPreview = LayoutSubjectsPreviewService as Flow.Designer.Lib.Service.LayoutSubjectsPreviewService;
            if (projectPreview != null) projectPreview.FlowProject = fp;
            // Built through GetImageTypes, which logs an SEHException and yields null on that
            // failure.
            var imageTypes = GetImageTypes();
            logger.Info("Loading Layout Designer Main 2");
            Surface.LayoutPreferences = FlowMasterDataContext.PreferenceManager.Layout;
            // FromString throws on an unknown string, which stops Main before the saved layout is
            // loaded and the properties controller is initialized.
            _model.GraphicsUnits = FromString(FlowMasterDataContext.PreferenceManager.Layout.GraphicsUnits);
            logger.Info("Loading Layout Designer Main 3");

            try
            {
                _model.ImageTypes = imageTypes;
            }
            catch (System.Runtime.InteropServices.SEHException ex)
            {
                logger.Error("Failed to load list of Image Types " + ex.Message);
            }
            logger.Info("Loading Layout Designer Main 4");
            // Opens the layout file selected before Main was called; with none selected, the
            // current layout stays.
            if (CurrentSelectedLayout != null)
            {
                Surface.LoadLayoutFromFile(CurrentSelectedLayout.FileInfo);
            }
            logger.Info("Loading Layout Designer Main 5");

            // Rebuilt on each Main call, with key/label pairs from only the first catalog in the
            // list; it stays empty when there are no catalogs.
            CatalogProducts = new List<KeyPair>();

            if (FlowMasterDataContext.NordaTiaCatalogList.Count > 0)
            {
                var catalog = FlowMasterDataContext.NordaTiaCatalogList[0];
                foreach (var product in catalog.NordaTiaProducts)
                {
                    CatalogProducts.Add(new KeyPair(product.PrimaryKey, product.Label));
                }
            }

            logger.Info("Loading Layout Designer Main 6");


            // Runs last, after the model's units, image types, layout file and catalog products
            // are set.
            this.PropertiesController.Initialize();

        }

        /// <summary>
        /// Matches exact, case-sensitive names only: "Pixels" maps to Pixels, while "pixels" or an
        /// empty string throws.
        /// </summary>
        protected GraphicsUnits FromString(string str)
        {
            switch(str)
            {
                case "Inches":
                    return GraphicsUnits.Inches;
                case "Pixels":
                    return GraphicsUnits.Pixels;
                case "Centimeters":
                    return GraphicsUnits.Centimeters;
                default:
                    throw new Exception("Unknown graphics units string: " + str);
            }
        }

        /// <summary>
        /// Does nothing if the surface reports that the existing layout was not saved and should be
        /// kept. Clearing LoadedLayoutFile detaches the new blank layout from the previous file,
        /// and the selection is cleared because its items belong to the old layout.
        /// </summary>
        public void NewLayout()
        {
            if(!Surface.VerifyExistingLayoutSaved())
                return;
            Surface.LoadedLayoutFile = null;
            Layout = new Layout();
            SelectableLayout.SelectedItem = null;
        }
        /// <summary>
        /// Cancelling the file dialog leaves the layout unchanged. Otherwise the image is added and
        /// becomes the single selected item.
        /// </summary>
        public void NewImage()
        {
            var fileDlg = new Microsoft.Win32.OpenFileDialog();
            fileDlg.InitialDirectory = FlowContext.InitDir(FlowMasterDataContext.PreferenceManager.Layout.GraphicsDirectory);
            fileDlg.Title = "Select an image to add.";
            fileDlg.Filter = "Image Files (*.jpg, *.jpeg, *.png, *.gif, *.bmp)|*.jpg;*.gif;*.bmp;*.png;*.jpeg|All Files (*.*)|*.*";

            if (fileDlg.ShowDialog() != true)
                return;
            var newImage = new LayoutImage(fileDlg.FileName);
            Layout.LayoutItems.Add(newImage);
            SelectableLayout.SelectedItem = newImage;
        }
        public void NewQRCode()
        {

            // The QR item is created with its default settings, then added and selected like the
            // other new items.
            var newQRCode = new LayoutQR();
            Layout.LayoutItems.Add(newQRCode);
            SelectableLayout.SelectedItem = newQRCode;
        }
        public void NewText()
        {
            var newText = new LayoutText("New Text");
            Layout.LayoutItems.Add(newText);
            SelectableLayout.SelectedItem = newText;
        }
        /// <summary>
        /// Turns preview on before rendering. The printer destination renders on the calling
        /// thread; other destinations run on an StaBackgroundWorker. Both paths pass the layout
        /// wrapped in ThreadSafeLayout, and the worker renders the Layout that ToLayout returns.
        /// </summary>
        public void Print()
        {
            var settings = PrintSettingsRepository.Load(FlowMasterDataContext);
            
            if (!LayoutSubjectsPreviewService.IsPreviewEnabled)
            {
                LayoutSubjectsPreviewService.IsPreviewEnabled = true;
            }

            if (settings.PrintDestination == PrintSettings.PrintDestiations.Printer)
            {
                worker_DoWork(this, new System.ComponentModel.DoWorkEventArgs(new ThreadSafeLayout(Layout)));
                return;
            }
            var printLayout = new StaBackgroundWorker();
            printLayout.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);

            printLayout.RunWorkerAsync(new ThreadSafeLayout(Layout));
        }
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The work argument must be a ThreadSafeLayout.
            var deepCopyLayout = (e.Argument as ThreadSafeLayout).ToLayout();

            if (deepCopyLayout == null)
                throw new Exception("Designer.Print layout argument is null");

            LayoutSaveImageService.FlowMasterDataContext = this.FlowMasterDataContext;

            // Print settings are reloaded here, not passed from Print, so the worker reads the
            // settings saved at the time it runs.
            var settings = PrintSettingsRepository.Load(FlowMasterDataContext);
            
            if (settings.PrintDestination == PrintSettings.PrintDestiations.Image)
            {
                // The settings folder is used only when no destination is set yet. If the folder
                // can't be created, InitImagePrint has already shown a message, and the job ends
                // before any progress is shown.
                if (string.IsNullOrEmpty(currentImageDestination))
                {
                    currentImageDestination = settings.ImageOutputFolderPath;
                }
                if (!InitImagePrint(currentImageDestination))
                    return;
            }
            // This notification can't be cancelled. It moves from 10 to 100 only after rendering
            // or printing returns.
            NotificationProgressInfo progressInfo = new NotificationProgressInfo("Rendering Layout", "Begin Rendering");
            progressInfo.AllowCancel = false;
            var showsNotification = StructureMap.ObjectFactory.GetInstance<IShowsNotificationProgress>();
            showsNotification.ShowNotification(progressInfo);
            progressInfo.Progress = 10;
            showsNotification.UpdateNotification(progressInfo);

            // A destination other than Image or Printer renders nothing, but the notification is
            // still marked complete.
            if (settings.PrintDestination == PrintSettings.PrintDestiations.Image)
            {
                // Name part for the file. The original image name is used if that option is on. If
                // the result is blank and the subject-name option is on, the subject name is used
                // instead. Otherwise the part stays empty. Example: both options on and no
                // original name gives the subject name.
                string subjectName = settings.UseSubjectImageNameInFileName ? deepCopyLayout.GetOriginalFilename(LayoutSubjectsPreviewService) : "";
                subjectName = string.IsNullOrWhiteSpace(subjectName) && settings.UseSubjectNameInFileName ? deepCopyLayout.GetSubjectNameForFileName(LayoutSubjectsPreviewService) : subjectName;

                string path = LayoutSaveImageService.GetNextOutputFilename(currentImageDestination, subjectName);

                // Rendered at the DPI from print settings, with the application's default JPEG
                // compression and the designer's render quality.
                deepCopyLayout.GenerateImageFile(settings.ImageDPI, path, FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression, FlowMasterDataContext.PreferenceManager.Layout.Designer.RenderQuality);

            }
            else if (settings.PrintDestination == PrintSettings.PrintDestiations.Printer)
            {
                deepCopyLayout.SendToPrinter(PrintSettingsRepository.PrintDialog);
            }
            progressInfo.Progress = 100;
            showsNotification.UpdateNotification(progressInfo);
            progressInfo.Complete("Complete");
            showsNotification.UpdateNotification(progressInfo);
        }

        /// <summary>
        /// Builds an order from the JPEGs in the top level of tempDestination; subfolders are not
        /// searched. Only subjects whose file is found there are written into the project records
        /// and the order element, using the current layout's CatalogProductKey and the first
        /// catalog.
        /// </summary>
        public void BatchOrder(string tempDestination, bool useSubjectGuidFileName, string saveOrderExportPath)
        {
            List<ICSharpCode.SharpZipLib.Core.ZipFileMapping> fileMappings = new List<ICSharpCode.SharpZipLib.Core.ZipFileMapping>();
            List<string> fileNames = new List<string>();
            foreach (string file in System.IO.Directory.GetFiles(tempDestination))
            {
                // The extension test ignores case, so ".JPG" files are also mapped into the zip.
                if (file.ToLower().EndsWith(".jpg"))
                {
                    var f = new System.IO.FileInfo(file);
                    fileMappings.Add(new ICSharpCode.SharpZipLib.Core.ZipFileMapping(f));
                    fileNames.Add(f.Name);
                    
                }
            }
            var customerInfo = FlowMasterDataContext.StudioList.FirstOrDefault(s => s.OrganizationID == FlowProject.StudioID.Value).GetCustomerInfo();
            XDocument projectData = FlowProject.GenerateProjectDataXml();
            XElement records = projectData.Element("project").Element("records");
            XDocument orderDocument = new XDocument();
            
            XElement orderElem = new XElement("Order");
            List<Subject> subjectList = new List<Subject>();

            foreach (Subject subject in FlowProject.SubjectList.View)
            {
                // Example: GUID 0f8fad5b-d9cb-469f-a165-70867728950e loses its hyphens, is cut by
                // Left(26) to 0f8fad5bd9cb469fa165708677 and gets ".jpg" added.
                string fileName = subject.SubjectGuid.Value.ToString().Replace("-", "").Left(26) + ".jpg";
                // Case-sensitive lookup: a file saved as "….JPG" is in fileNames but never matches
                // the lowercase name built above.
                if (fileNames.Contains(fileName))
                {
                    subjectList.Add(subject);
                    subject.SupplyOrderProjectData(records, fileMappings, true, null, false, false);
                    subject.SupplyOrderData(orderElem, Layout.CatalogProductKey, fileName, FlowMasterDataContext.NordaTiaCatalogList[0]);
                }
            }
            orderDocument.Add(orderElem);

            try
            {
                // Any exception from submission is reported with the same connection-problem
                // dialog, whatever its cause.
                Flow.Lib.NordaTia.NordaTiaUtil.SubmitOrder(fileMappings, projectData, orderDocument, customerInfo, FlowMasterDataContext.PreferenceManager.Upload, FlowMasterDataContext.PreferenceManager.Application, saveOrderExportPath, FlowProject.FlowProjectName, null, null, null, new NetServ.Net.Json.JsonArray(), new List<KeyValuePair<ICSharpCode.SharpZipLib.Core.ZipFileMapping, XElement>>(), null);
                return;
            }
            catch (Exception)
            {
                // The dialog is invoked on the surface's dispatcher so it opens on the UI thread,
                // whichever thread calls BatchOrder.
                Surface.Dispatcher.Invoke(new Action(() =>
                {
                    var message = new Flow.Controls.View.Dialogs.FlowMessageDialog("Problem Connecting", 
                                                                                    "There was an error connecting to the order server.\nThe server may be down or your connection setting may be incorrect.\nPlease check your connection settings.\nPreferences -> Remote Connection -> Lab Catalog");
                    message.CancelButtonVisible = false;
                    message.ShowDialog();
                }));
            }
        }
        /// <summary>
        /// The destination comes from designer preferences, and a non-null tempDestination replaces
        /// it. For image output the folder must be creatable, or the batch ends before the worker
        /// is created.
        /// </summary>
        public void BatchPrint(string tempDestination, bool useSubjectGuidFileName, bool sendOrder, string saveOrderExportPath)
        {
            LayoutSubjectsPreviewService.IsPreviewEnabled = true;
            renderingImages = true;
            currentImageDestination = FlowMasterDataContext.PreferenceManager.Layout.Designer.ImageOutputFolderPath;
            if (tempDestination != null)
            {
                currentImageDestination = tempDestination;
            }
            var settings = PrintSettingsRepository.Load(FlowMasterDataContext);
            if (settings.PrintDestination == PrintSettings.PrintDestiations.Image)
            {
                if (!InitImagePrint(currentImageDestination))
                    return;
            }
            LayoutSaveImageService.FlowMasterDataContext = this.FlowMasterDataContext;

            // This notification can be cancelled. Its first message includes the preview service's
            // record count.
            var ProgressInfo = new NotificationProgressInfo("Layouts Rendering", "Rendering " + LayoutSubjectsPreviewService.RecordsCount + " Layouts");
            ProgressInfo.AllowCancel = true;
            var progressNotification = StructureMap.ObjectFactory.GetInstance<IShowsNotificationProgress>();
            progressNotification.ShowNotification(ProgressInfo);
            // The worker receives the layout as an XML string and rebuilds it from that text.
            // Later edits to the live layout object don't reach it.
            var worker = new LayoutRenderBatchService(
                                                        ObjectSerializer.ToXmlString(Layout),
                                                        _model.ImageTypes,
                                                        _model.DesignerDynamicFields,
                                                        LayoutSubjectsPreviewService,
                                                        LayoutSaveImageService,
                                                        UnitOfWorkProcessor,
                                                        PrintSettingsRepository,
                                                        currentImageDestination,
                                                        useSubjectGuidFileName
                                                    );
            worker.FlowMasterDataContext = this.FlowMasterDataContext;
            worker.CancelWorker = false;
            // Each report copies the worker's message and percentage. A cancel on the notification
            // sets CancelWorker. Completion is recognised only by the exact message "Rendering
            // Layouts Complete", and then an order is sent only if one was requested and the batch
            // was not cancelled.
            worker.ProgressChanged += (sender, e) =>
            {
                ProgressInfo.Message = e.UserState.ToString();
                ProgressInfo.Progress = e.ProgressPercentage;
                progressNotification.UpdateNotification(ProgressInfo);
                if (ProgressInfo.IsCanceled)
                {
                    renderingImages = false;
                    worker.CancelWorker = true;
                }
                if (ProgressInfo.Message == "Rendering Layouts Complete")
                {
                    if (sendOrder && !ProgressInfo.IsCanceled)
                    {
                        ProgressInfo.Update("Sending Order");
                        // The order reads the folder the images were written to: the temp
                        // destination when one was given, otherwise the preferences folder.
                        BatchOrder(tempDestination ?? currentImageDestination, useSubjectGuidFileName, saveOrderExportPath);
                    }
                    
                    ProgressInfo.Complete("Rendering Layouts Complete");
                    progressNotification.UpdateNotification(ProgressInfo);

                    renderingImages = false;
                }
            };
            // Printer output runs the worker on the calling thread; image output runs
            // asynchronously.
            if (settings.PrintDestination == PrintSettings.PrintDestiations.Printer)
            {
                worker.RunWorker();
                return;
            }
            worker.RunWorkerAsync();
        }

        public void PrintSetup()
        {
            var printSettings = StructureMap.ObjectFactory.GetInstance<PrintSettingsRepository>();
            var printSettingsWindow = Flow.Helpers.UIUtil.WrapInWindow(new Flow.Designer.View.Dialogs.ImagePrintSetup(FlowMasterDataContext));
            printSettingsWindow.Title = "Print Settings";
            printSettingsWindow.ShowDialog();
        }

        private void PrintDlg_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var file = (sender as Microsoft.Win32.SaveFileDialog).FileName;
            var info = new System.IO.FileInfo(file);
            if (info.Extension.Length == 0)
                file = file + ".jpg";
        }
        /// <summary>
        /// The selection is copied before being cleared, because clearing empties the collection
        /// the loop reads. The selection is cleared before removal so it never refers to items that
        /// are gone.
        /// </summary>
        public void DeleteSelectedItems()
        {
            var safeCopy = SelectableLayout.SelectedItems.ToArray();
            SelectableLayout.SelectedItems.Clear();
            foreach(var toDelete in safeCopy)
                Layout.LayoutItems.Remove(toDelete);
        }
        /// <summary>
        /// Each location is read into a local, offset, then assigned back, so the item's setter
        /// receives the moved position.
        /// </summary>
        public void OffsetSelectedItems(double x, double y)
        {
            foreach(var elem in SelectableLayout.SelectedItems)
            {
                var loc = elem.Location;
                loc.Offset(x, y);
                elem.Location = loc;
            }
        }
        /// <summary>
        /// Each copy is shifted by 10 in X and Y. Notifications are suspended during the loop, then
        /// only LayoutItems is resumed with true, so one collection change is raised for the batch.
        /// </summary>
        public void DuplicateSelectedItems()
        {
            SelectableLayout.Layout.SuspendPropertyNotifying("*");
            foreach(var toDuplicate in SelectableLayout.SelectedItems.ToArray())
                Layout.LayoutItems.Add(toDuplicate.Translate(10D, 10D));
            SelectableLayout.Layout.ResumePropertyNotifying("*", false);
            SelectableLayout.Layout.ResumePropertyNotifying("LayoutItems", true);
        }
        /// <summary>
        /// Turns every image, text and QR item by 90 degrees. The type test is exact, so subclasses
        /// and other item types are not moved. With H = LayoutHeight × Dpi, an item's box centre
        /// (cx, cy) moves to (H − cy, cx). Example: H = 1000, X = 100, Y = 200, W = 300, height 100
        /// gives X = 600, Y = 200; the centre goes from (250, 250) to (750, 250).
        /// </summary>
        public void RotateAllNodes()
        {
            var ary = SelectableLayout.Layout.LayoutItems.ToArray<ILayoutItem>();
            ILayoutItem[] safeCopy = ary;
            var objectDpi = SelectableLayout.Layout.Dpi;
            var LayoutHeight = SelectableLayout.Layout.LayoutHeight*objectDpi;
            foreach (var toRotate in safeCopy)
            {
                if (toRotate.GetType() == typeof(LayoutImage))
                {
                    ((LayoutImage)toRotate).RotateAngle = ((LayoutImage)toRotate).RotateAngle + 90;
                    // The old X is kept in wc before X is overwritten, because the new Y is
                    // computed from it.
                    var wc = ((LayoutImage)toRotate).X;
                    var lh = LayoutHeight - ((LayoutImage)toRotate).Y;
                    var hc = wc;
                    ((LayoutImage)toRotate).X = lh - ((LayoutImage)toRotate).Width / 2 - ((LayoutImage)toRotate).Height / 2;
                    ((LayoutImage)toRotate).Y = hc + ((LayoutImage)toRotate).Width / 2 - ((LayoutImage)toRotate).Height / 2;
                    // An angle of 270 becomes 360 after the step and is reset to 0, so angles stay
                    // in 0–270.
                    if(((LayoutImage)toRotate).RotateAngle > 359) {((LayoutImage)toRotate).RotateAngle = 0;};
                }
                if (toRotate.GetType() == typeof(LayoutText))
                {
                    ((LayoutText)toRotate).RotateAngle = ((LayoutText)toRotate).RotateAngle + 90;
                    var wc = ((LayoutText)toRotate).X;
                    var lh = LayoutHeight - ((LayoutText)toRotate).Y;
                    var hc = wc;
                    ((LayoutText)toRotate).X = lh - ((LayoutText)toRotate).Width / 2 - ((LayoutText)toRotate).Height / 2;
                    ((LayoutText)toRotate).Y = hc + ((LayoutText)toRotate).Width / 2 - ((LayoutText)toRotate).Height / 2;
                    if(((LayoutText)toRotate).RotateAngle > 359) {((LayoutText)toRotate).RotateAngle = 0;};
                }
                if (toRotate.GetType() == typeof(LayoutQR))
                {
                    ((LayoutQR)toRotate).RotateAngle = ((LayoutQR)toRotate).RotateAngle + 90;
                    var wc = ((LayoutQR)toRotate).X;
                    var lh = LayoutHeight - ((LayoutQR)toRotate).Y;
                    var hc = wc;
                    ((LayoutQR)toRotate).X = lh - ((LayoutQR)toRotate).Width / 2 - ((LayoutQR)toRotate).Height / 2;
                    ((LayoutQR)toRotate).Y = hc + ((LayoutQR)toRotate).Width / 2 - ((LayoutQR)toRotate).Height / 2;
                    if(((LayoutQR)toRotate).RotateAngle > 359) {((LayoutQR)toRotate).RotateAngle = 0;};
                }

            }
        }
        public void Undo()
        {
            this.HistoryController.Undo();
        }
        public void Redo()
        {
            this.HistoryController.Redo();
        }

        /// <summary>
        /// Creates the output folder. Any failure shows a message naming the folder and returns
        /// false, and callers then stop the print job.
        /// </summary>
        protected bool InitImagePrint(string printFolder)
        {
            try
            {
                Flow.Lib.Helpers.IOUtil.CreateDirectory(printFolder);
                return true;
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Failed to create image output folder path '" + printFolder + "' please correct the print settings\n\nPrint job has been aborted!");
                return false;
            }
        }

        /// <summary>
        /// Filled by Main from the first catalog's products.
        /// </summary>
        public List<KeyPair> CatalogProducts { get; set; }
    }
}
