/*
 * Central application controller. At construction it reads override flags from text files in the
 * common app-data folder, moves freshly installed master and template databases into place, picks
 * the activation file and master database, and builds the ProjectController. Main must then be
 * called with the application panel: it runs the activation check, forces preferences and starts
 * background services. After that, each panel method shows its panel and creates that panel's
 * controller through StructureMap on first use, keeping it in a field until ResetControllers
 * clears it. Maintenance helpers back up, repair and extend catalog data held in the master data
 * context.
 */
using Flow.Controller.Catalog;
using Flow.Controller.Edit;
using Flow.Controller.Edit.ImageAdjustments;
using Flow.Controller.Preferences;
using Flow.Controller.Project;
using Flow.Designer.Controller;
using Flow.Helpers.FlowController;
using Flow.Lib;
using Flow.Lib.Activation;
using Flow.Lib.Exceptions;
using Flow.Lib.Helpers;
using Flow.Lib.Persister;
using Flow.Model.Settings;
using Flow.Schema.LinqModel.DataContext;
using Flow.View;
using Flow.View.Capture;
using Flow.View.Catalog;
using Flow.View.Dialogs;
using Flow.View.Edit;
using Flow.View.Edit.ImageAdjustments;
using Flow.View.Preferences;
using Flow.View.Project;
using Flow.View.Reports;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Dynamic;
using Flow.Controls.View.Dialogs;

namespace Flow.Controller
{
    /// <summary>
    /// Implements IShowsNotificationProgress by forwarding to ApplicationPanel, so notification
    /// calls work only once Main has stored the panel.
    /// </summary>
    public class FlowController : IShowsNotificationProgress
    {
        /// <summary>
        /// Defaults to Activation.dat in the common app-data folder. The constructor replaces it
        /// when the chooser finds other activation*.dat files, and both CheckActivation and Main
        /// open the key store at whatever path it holds at that point.
        /// </summary>
        public string ActivationKeyFile = Path.Combine(Flow.Lib.FlowContext.FlowCommonAppDataDirPath, "Activation.dat");
        /// <summary>
        /// Reset to false at the start of each CheckActivation and set true only when the entered
        /// key equals the validator's day-pass value.
        /// </summary>
        public bool IsDayPass { get; set; }
        public bool HideNewFeatures { get; set; }
        /// <summary>
        /// Created on the first Edit call and set back to null by ResetControllers.
        /// </summary>
        public EditController EditController;
        protected ConfigRepository ConfigRepository { get; set; }
        protected ProjectWorkspaceValidator WorkspaceValidator { get; set; }
        public ProjectController ProjectController { get; private set; }
        /// <summary>
        /// These flags start false and are only ever turned on here: by matching lines in
        /// settings.txt in the constructor, or by ticks in the activation chooser dialog. Nothing
        /// in this class clears them again.
        /// </summary>
        public bool ForceFlowMaster = false;
        public bool ForceFlowServer = false;
        public bool ForceFlowBasic = false;
        public bool ForceRippingEnabled = false;
        public bool ForceChooseConfig = false;
        public bool ForcePUDOrders = false;
        public bool ImportImagesAutoAssign = false;
        public ScanController ScanController { get; set; }
        /// <summary>
        /// Backed by the private _activationKey. CheckActivation seeds it from the stored
        /// activation before showing the activation dialog, whose DataContext is this controller,
        /// and reads it back after the dialog closes. Main later overwrites it with the key
        /// reloaded from the store.
        /// </summary>
        public string ActivationKey
        {
            get { return _activationKey; }
            set
            {
                _activationKey = value;
            }
        }
        /// <summary>
        /// Set true only after a day pass or an online activation succeeds in this run. A key that
        /// is already current leaves it false.
        /// </summary>
        public bool JustActivated = false;
        public CaptureController CaptureController { get; set; }
        /// <summary>
        /// Panel controllers created on demand: each panel method resolves its controller through
        /// StructureMap when the field is null, calls that controller's Main once, and reuses it
        /// until ResetControllers nulls the field.
        /// </summary>
        protected DataImportController _dataImport;
        public ImageAdjustmentsController _imageAdjustments;
        protected DesignerController _designer;
        protected FlowCatalogController _flowCatalog;
        protected ReportsController _reports;
        protected NordaTiaCatalogController _nordaTiaCatalog;
        protected ProductPackageController _product;
        protected PreferencesController _preferences;
        public PLICAPIController PLICAPIController { get; set; }
        public LTController LTController { get; set; }
        /// <summary>
        /// Guards StartUploader so that LabOrderUploader.Begin runs at most once per controller
        /// instance.
        /// </summary>
        private bool uploaderstarted = false;
        /// <summary>
        /// Reassigned on every Layout call from ApplicationPanel.ShowLayoutPanel.
        /// </summary>
        public LayoutPanel layoutPanel;
        /// <summary>
        /// Becomes true on the first Layout call so the IsVisibleChanged handler is attached only
        /// once. ResetControllers leaves it set.
        /// </summary>
        private bool layoutPanelExists;
        public bool PullingOrders;
        public ApplicationPanel ApplicationPanel { get; set; }
        public FlowServer FlowServer { get; set; }
        public FlowServerCrawler FlowServerCrawler { get; set; }
        /// <summary>
        /// The constructor makes this follow doAutoLTSync, which it sets to false just before, so
        /// it starts false.
        /// </summary>
        public bool allowLTProjectCreate { get; set; }
        /// <summary>
        /// Set true by the constructor and cleared in Main for users who are not SYDEVEX match
        /// users. Main starts AutoSYDEVEXSync only while it is true.
        /// </summary>
        public bool doAutoSYDEVEXSync { get; set; }
        /// <summary>
        /// Set false in the constructor. Main creates and starts AutoLTSync only when it is true.
        /// </summary>
        public bool doAutoLTSync { get; set; }
        public AutoSYDEVEXSync AutoSYDEVEXSync { get; set; }
        public AutoLTSync AutoLTSync { get; set; }
        // Thumbnailer should be done in FlowServer, but we place here for now
        public Thumbnailer Thumbnailer { get; set; }
        /// <summary>
        /// Created in Main but started only by StartUploader.
        /// </summary>
        public LabOrderUploader LabOrderUploader { get; set; }
        /// <summary>
        /// Initialised with an empty delegate so the event can be raised without a null check.
        /// </summary>
        public event EventHandler OpenOrderEntryInvoked = delegate { };

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Because this is true, Main's activation test always falls through to CheckActivation.
        /// </summary>
        public static readonly bool ActivationEnabled = true;
        /// <summary>
        /// Default master database path in the config folder. The constructor may switch it to a
        /// tenant-specific file, copies the installed master here if the file is missing, and
        /// publishes the final path under the PathToFlowMaster app-domain key.
        /// </summary>
        public string FlowMasterFile = Path.Combine(Flow.Lib.FlowContext.FlowConfigDirPath, "FlowMaster.sdf");
        private string _activationKey { get; set; }

        public FlowController(ConfigRepository cr)
        {
            // A choose.txt file, whatever it contains, turns on the activation chooser, just as a
            // forcechooseconfig line in settings.txt does.
            if(File.Exists(Path.Combine(Flow.Lib.FlowContext.FlowCommonAppDataDirPath, "choose.txt")))
            {
                ForceChooseConfig = true;
            }

            if (File.Exists(Path.Combine(Flow.Lib.FlowContext.FlowCommonAppDataDirPath, "settings.txt")))
            {
                string line;

                StreamReader file =
                    new StreamReader(Path.Combine(Flow.Lib.FlowContext.FlowCommonAppDataDirPath, "settings.txt"));
                while ((line = file.ReadLine()) != null)
                {
                    // Each line is trimmed and lower-cased, then matched by prefix and by an exact
                    // "=1" ending. For example, "ForceFlowMaster=1" turns ForceFlowMaster on.
                    // "forceflowmaster = 1" does not, because it ends in "= 1". "forcepudorders=1"
                    // still matches the forcepudorder prefix.
                    line = line.Trim().ToLower();
                    if (line.StartsWith("forcechooseconfig") && line.EndsWith("=1"))
                    {
                        ForceChooseConfig = true;
                    }
                    if (line.StartsWith("forceflowmaster") && line.EndsWith("=1"))
                    {
                        ForceFlowMaster = true;
                    }
                    if (line.StartsWith("forceflowserver") && line.EndsWith("=1"))
                    {
                        ForceFlowServer = true;
                    }
                    if (line.StartsWith("forcepudorder") && line.EndsWith("=1"))
                    {
                        ForcePUDOrders = true;
                    }
                    if (line.StartsWith("importimagesautoassign") && line.EndsWith("=1"))
                    {
                        ImportImagesAutoAssign = true;
                    }
                }
                file.Close();
            }

            logger.Info("------------------------------------------------------------");
            logger.Info("Updating FlowMaster and FlowProjectTemplate databases");

            // Auto SYDEVEX sync starts enabled here. Main clears it later for users who are not
            // SYDEVEX match users.
            doAutoSYDEVEXSync = true;

            doAutoLTSync = false;
            // doAutoLTSync was just set to false, so this always takes the else branch and LT
            // project creation starts disabled.
            if (doAutoLTSync)
            {
                allowLTProjectCreate = true;
            }
            else
            {
                allowLTProjectCreate = false;
            }
            // An installer leaves fresh databases in a New subfolder of the database install
            // folder. Each one found replaces the current copy, and the current copy is deleted
            // first because File.Move fails when the target already exists.
            string installedDB = Path.Combine(Path.Combine(Flow.Lib.FlowContext.FlowDbInstallDirPath, "New"), "FlowMaster.sdf");
            string installedProjectDB = Path.Combine(Path.Combine(Flow.Lib.FlowContext.FlowDbInstallDirPath, "New"), "FlowProjectTemplate.sdf");
            string destDB = Path.Combine(Flow.Lib.FlowContext.FlowDbInstallDirPath, "FlowMaster.sdf");
            string destProjectDB = Path.Combine(Flow.Lib.FlowContext.FlowDbInstallDirPath, "FlowProjectTemplate.sdf");
            logger.Info("installedDB: " + installedDB);
            logger.Info("installedProjectDB: " + installedProjectDB);
            logger.Info("destDB: " + destDB);
            logger.Info("destProjectDB: " + destProjectDB);
            if (File.Exists(installedDB))
            {
                if (File.Exists(destDB))
                {
                    logger.Info("Delete existing DB");
                    File.Delete(destDB);
                }
                logger.Info("Move installer DB");
                File.Move(installedDB, destDB);
            }
            if (File.Exists(installedProjectDB))
            {
                if (File.Exists(destProjectDB))
                {
                    logger.Info("Delete Project DB");
                    File.Delete(destProjectDB);
                }
                logger.Info("Move Project DB");
                File.Move(installedProjectDB, destProjectDB);
            }
            // The New folder and anything left in it are removed recursively, so the next start
            // has nothing to move unless a new copy is placed there.
            if (Directory.Exists(Path.Combine(Flow.Lib.FlowContext.FlowDbInstallDirPath, "New")))
            {
                logger.Info("Delete New");
                Directory.Delete(Path.Combine(Flow.Lib.FlowContext.FlowDbInstallDirPath, "New"), true);
            }


            ConfigRepository = cr;
            WorkspaceValidator = new ProjectWorkspaceValidator();
            
            // With the chooser on, the activation file is picked from the activation*.dat files in
            // the common app-data folder, matched without regard to case. No match keeps the
            // default, one match is taken without asking, and several matches open
            // SelectActivationDialog.
            if (ForceChooseConfig)
            {
                List<string> files = new List<string>();
                foreach (string file in Directory.GetFiles(Flow.Lib.FlowContext.FlowCommonAppDataDirPath))
                {
                    FileInfo fi = new FileInfo(file);
                    string fileName = fi.Name;
                    if (fileName.ToLower().StartsWith("activation") && fileName.ToLower().EndsWith(".dat"))
                    {
                        files.Add(fileName);
                    }
                }
                if (files.Count == 1)
                {
                    this.ActivationKeyFile = Path.Combine(Flow.Lib.FlowContext.FlowCommonAppDataDirPath, files[0]);
                }
                else if (files.Count > 1)
                {
                    // The dialog's master and server boxes start from the flags read so far. Its
                    // ticks can only add flags, never clear flags that are already set.
                    SelectActivationDialog dlg = new SelectActivationDialog(files);
                    dlg.chkForceFlowMaster.IsChecked = ForceFlowMaster;
                    dlg.chkForceFlowServer.IsChecked = ForceFlowServer;
                    dlg.ShowDialog();
                    this.ActivationKeyFile = Path.Combine(Flow.Lib.FlowContext.FlowCommonAppDataDirPath, dlg.selectedFileName);
                    if(dlg.chkForceFlowMaster.IsChecked == true)
                    {
                        ForceFlowMaster = true;
                    }
                    if (dlg.chkForceFlowServer.IsChecked == true)
                    {
                        ForceFlowServer = true;
                    }
                    if (dlg.chkForceFlowBasic.IsChecked == true)
                    {
                        ForceFlowBasic = true;
                    }
                    if (dlg.chkForceRippingEnabled.IsChecked == true)
                    {
                        ForceRippingEnabled = true;
                    }
                }
                // A tenant suffix is cut from the chosen file name after "ctivation_", which
                // matches either case of the first letter. For example, Activation_12.dat gives
                // "12", and the master path becomes FlowMaster_12.sdf in the config folder if that
                // file exists. Activation.dat gives an empty suffix, so the default master stays.
                string tenantInt = "";
                if(new FileInfo(ActivationKeyFile).Name.Contains("ctivation_")){
                    tenantInt = (new FileInfo(ActivationKeyFile).Name.Split(new string[] { "ctivation_" }, StringSplitOptions.None)[1]).Replace(".dat", "");
                }
                if (tenantInt.Length > 0)
                {
                    string testMasterPath = Path.Combine(Flow.Lib.FlowContext.FlowConfigDirPath, "FlowMaster_" + tenantInt + ".sdf");
                    if (File.Exists(testMasterPath))
                    {
                        FlowMasterFile = testMasterPath;
                    }
                }
            }
            // A missing master database is seeded from the install-folder master, which the move
            // above may just have refreshed. An existing master file is left untouched.
            if (!File.Exists(FlowMasterFile))
            {
                logger.Info("Copy over new Flow Master");
                File.Copy(destDB, FlowMasterFile);
            }
            logger.Info("Setting Path to Flow Master");
            logger.Info("Flow Master: " + FlowMasterFile);
            // The path is published on the current AppDomain under PathToFlowMaster before
            // ProjectController is built.
            AppDomain.CurrentDomain.SetData("PathToFlowMaster", FlowMasterFile);
            logger.Info("init ProjectController");

            // A failure building ProjectController is only logged, leaving the property null. The
            // next steps in the constructor check for null before using it.
            try
            {
                ProjectController = new ProjectController(this);
            }
            catch (Exception e)
            {
                logger.Error("Error: " + e.Message);
            }
            logger.Info("Open Capture");
            if (ProjectController != null) ProjectController.OpenCaptureInvoked += ProjectController_OpenCaptureInvoked;
            logger.Info("Open Capture B");
            if (ProjectController != null)
            {
                // ForceFlowBasic, which only the chooser dialog can set, is pushed into the loaded
                // application preferences here.
                if (ForceFlowBasic)
                {
                    logger.Info("Open Capture C");
                    ProjectController.FlowMasterDataContext.PreferenceManager.Application.IsBasic = true;
                }
            }
            logger.Info("Open Capture D");
        }

        /// <summary>
        /// Lists package compositions that point at a retired lab product, either in the given
        /// catalog or, when none is passed, in every catalog of FlowCatalogList. Each entry reads
        /// catalog || package || product label, for example "Fall || Package A || 8x10".
        /// </summary>
        internal List<string> FindRetiredProducts(FlowCatalog fCatalog = null)
        {
            List<FlowCatalog> allCatalogs = new List<FlowCatalog>();
            if (fCatalog != null)
            {
                allCatalogs.Add(fCatalog);
            }
            if (fCatalog == null)
            {
                allCatalogs.AddRange(ProjectController.FlowMasterDataContext.FlowCatalogList.ToList());
            }
            List<string> returnInfo = new List<string>();
            foreach (FlowCatalog flowCat in allCatalogs)
            {
                foreach (ProductPackage package in flowCat.ProductPackages)
                {
                    foreach (ProductPackageComposition packageComp in package.ProductPackageCompositions)
                    {
                        // Compositions with no NordaTiaProduct are skipped rather than reported.
                        if (packageComp.NordaTiaProduct != null && packageComp.NordaTiaProduct.IsRetired == true)
                        {
                            returnInfo.Add(flowCat.FlowCatalogDesc + " || " + package.ProductPackageDesc + " || " + packageComp.DisplayLabel);
                        }
                    }
                }
            }
            return returnInfo;
        }

        /// <summary>
        /// Reports retired products in this project's orders that are not yet tied to a lab order
        /// (LabOrderID null). It then appends the same retired-catalog entries that
        /// FindRetiredProducts gives for all catalogs, so one list mixes both kinds of entry.
        /// </summary>
        internal List<string> FindRetiredProductsInOrders(FlowProject fProject)
        {
            List<string> returnInfo = new List<string>();
            foreach (OrderPackage package in fProject.FlowProjectDataContext.OrderPackages.Where(pck => pck.LabOrderID == null))
            {
                foreach(OrderProduct prd in package.OrderProducts)
                {
                    // The product is resolved in three steps: first a primary-key match with no
                    // RetiredOn date, then any primary-key match, then a ResourceURL match. A key
                    // shared by a live row and a retired row therefore resolves to the row without
                    // RetiredOn, and an entry is added only when the chosen row has IsRetired
                    // true.
                    NordaTiaProduct nordaTiaProduct = ProjectController.FlowMasterDataContext.NordaTiaProducts.Where(i => i.PrimaryKey == prd.NordaTiaProductPk && i.RetiredOn == null).FirstOrDefault();
                    if (nordaTiaProduct == null)
                    {
                        nordaTiaProduct = ProjectController.FlowMasterDataContext.NordaTiaProducts.Where(i => i.PrimaryKey == prd.NordaTiaProductPk).FirstOrDefault();
                    }
                    if (nordaTiaProduct == null)
                    {
                        nordaTiaProduct = ProjectController.FlowMasterDataContext.NordaTiaProducts.Where(i => i.ResourceURL == prd.ResourceURL).FirstOrDefault();
                    }
                    if (nordaTiaProduct != null && nordaTiaProduct.IsRetired == true)
                        {
                            // Order entries read ticket code || formal full name || Package:
                            // description || Product: label.
                            returnInfo.Add(package.SubjectOrder.Subject.TicketCode + " || " + package.SubjectOrder.Subject.FormalFullName + " || Package: " + package.ProductPackageDesc + " || Product: " + prd.Label);
                        }
                }
            }
            foreach (FlowCatalog flowCat in ProjectController.FlowMasterDataContext.FlowCatalogList)
            {
                foreach (ProductPackage package in flowCat.ProductPackages)
                {
                    foreach (ProductPackageComposition packageComp in package.ProductPackageCompositions)
                    {
                        if (packageComp.NordaTiaProduct != null && packageComp.NordaTiaProduct.IsRetired == true)
                        {
                            returnInfo.Add(flowCat.FlowCatalogDesc + " || " + package.ProductPackageDesc + " || " + packageComp.DisplayLabel);
                        }
                    }
                }
            }
            return returnInfo;
        }

        /// <summary>
        /// For every lab catalog, makes sure a digital-products group exists, found by its label.
        /// The group must hold three products, each with one pose node: Missing Product, Digital
        /// Download - 1 Pose and Digital Download - All Poses. Items are matched by label, so a
        /// rerun adds nothing already present. Each new row takes a fixed PrimaryKey value, so the
        /// same keys recur across catalogs.
        /// </summary>
        public void AddDigitalProducts()
        {
            // Add Digital Download added xx-xx-2019
            foreach (NordaTiaCatalog imgCat in ProjectController.FlowMasterDataContext.NordaTiaCatalogs)
            {
                NordaTiaProductGroup prdGroup = null;
                // The group is found by its exact label, so a group whose label differs leads to a
                // new group being created.
                if (imgCat.NordaTiaProductGroups.Any(pg => pg.Label == "Digital Products (not fulfilled by lab)"))
                {
                    prdGroup = imgCat.NordaTiaProductGroups.Where(pg => pg.Label == "Digital Products (not fulfilled by lab)").FirstOrDefault();
                }
                if (prdGroup == null)
                {
                    var nPrdGroup = new NordaTiaProductGroup();
                    nPrdGroup.Label = "Digital Products (not fulfilled by lab)";
                    nPrdGroup.PrimaryKey = 89000000;
                    nPrdGroup.ResourceURL = "Digital Product Group";
                    nPrdGroup.NordaTiaCatalog = imgCat;
                    nPrdGroup.NordaTiaCatalogID = imgCat.NordaTiaCatalogID;
                    imgCat.NordaTiaProductGroups.Add(nPrdGroup);
                    ProjectController.FlowMasterDataContext.NordaTiaProductGroups.InsertOnSubmit(nPrdGroup);
                    // Submitted before the products are added so the group has its database ID,
                    // which the products copy into NordaTiaProductGroupID.
                    ProjectController.FlowMasterDataContext.SubmitChanges();
                    prdGroup = nPrdGroup;
                }
                // Any retired product in the group other than "Missing Product" is un-retired on
                // every run. This runs before
                // the "Missing Product" insert below, so the new one stays retired.
                foreach (var prd in prdGroup.NordaTiaProducts.Where(prd => prd.RetiredOn != null && prd.Label != "Missing Product"))
                {
                    prd.RetiredOn = null;
                }
                if (!prdGroup.NordaTiaProducts.Any(prd => prd.Label == "Missing Product"))
                {
                    var nImgPrd = new NordaTiaProduct();
                    nImgPrd.Label = "Missing Product";
                    nImgPrd.PrimaryKey = 89000102;
                    nImgPrd.ResourceURL = "Missing Product";
                    nImgPrd.Map = "missing";
                    nImgPrd.RetiredOn = DateTime.Now.AddDays(-1);
                    nImgPrd.NordaTiaCatalog = imgCat;
                    nImgPrd.NordaTiaCatalogID = imgCat.NordaTiaCatalogID;
                    nImgPrd.NordaTiaProductGroup = prdGroup;
                    nImgPrd.NordaTiaProductGroupID = prdGroup.NordaTiaProductGroupID;
                    prdGroup.NordaTiaProducts.Add(nImgPrd);
                    ProjectController.FlowMasterDataContext.NordaTiaProducts.InsertOnSubmit(nImgPrd);
                    // The product is submitted first so its generated NordaTiaProductID exists
                    // for the pose node.
                    ProjectController.FlowMasterDataContext.SubmitChanges();
                    NordaTiaProductNode imgPosNode = new NordaTiaProductNode();
                    imgPosNode.Label = "Pose";
                    imgPosNode.PrimaryKey = 89200102;
                    imgPosNode.ResourceURL = "Pose 1";
                    imgPosNode.Type = 1;
                    imgPosNode.NordaTiaProduct = nImgPrd;
                    imgPosNode.NordaTiaProductID = nImgPrd.NordaTiaProductID;
                    nImgPrd.NordaTiaProductNodes.Add(imgPosNode);
                    ProjectController.FlowMasterDataContext.NordaTiaProductNodes.InsertOnSubmit(imgPosNode);
                    ProjectController.FlowMasterDataContext.SubmitChanges();
                }
                // The one-pose product carries a single Pose 1 node. As with the placeholder, the
                // product is submitted before the node so that NordaTiaProductID is filled in.
                if (!prdGroup.NordaTiaProducts.Any(prd => prd.Label == "Digital Download - 1 Pose"))
                {
                    var nImgPrd = new NordaTiaProduct();
                    nImgPrd.Label = "Digital Download - 1 Pose";
                    nImgPrd.PrimaryKey = 89000100;
                    nImgPrd.ResourceURL = "Digital Download - 1 Pose";
                    nImgPrd.Map = "ddpose1";
                    nImgPrd.NordaTiaCatalog = imgCat;
                    nImgPrd.NordaTiaCatalogID = imgCat.NordaTiaCatalogID;
                    nImgPrd.NordaTiaProductGroup = prdGroup;
                    nImgPrd.NordaTiaProductGroupID = prdGroup.NordaTiaProductGroupID;
                    prdGroup.NordaTiaProducts.Add(nImgPrd);
                    ProjectController.FlowMasterDataContext.NordaTiaProducts.InsertOnSubmit(nImgPrd);
                    ProjectController.FlowMasterDataContext.SubmitChanges();
                    NordaTiaProductNode imgPosNode = new NordaTiaProductNode();
                    imgPosNode.Label = "Pose";
                    imgPosNode.PrimaryKey = 89100100;
                    imgPosNode.ResourceURL = "Pose 1";
                    imgPosNode.Type = 1;
                    imgPosNode.NordaTiaProduct = nImgPrd;
                    imgPosNode.NordaTiaProductID = nImgPrd.NordaTiaProductID;
                    nImgPrd.NordaTiaProductNodes.Add(imgPosNode);
                    ProjectController.FlowMasterDataContext.NordaTiaProductNodes.InsertOnSubmit(imgPosNode);
                    ProjectController.FlowMasterDataContext.SubmitChanges();
                }
                // The all-poses product differs from the one-pose product only in label, map and
                // key values, and in its node, which is labelled Pose All.
                if (!prdGroup.NordaTiaProducts.Any(prd => prd.Label == "Digital Download - All Poses"))
                {
                    var nImgPrd = new NordaTiaProduct();
                    nImgPrd.Label = "Digital Download - All Poses";
                    nImgPrd.PrimaryKey = 89000101;
                    nImgPrd.ResourceURL = "Digital Download - All Poses";
                    nImgPrd.Map = "ddposeall";
                    nImgPrd.NordaTiaCatalog = imgCat;
                    nImgPrd.NordaTiaCatalogID = imgCat.NordaTiaCatalogID;
                    nImgPrd.NordaTiaProductGroup = prdGroup;
                    nImgPrd.NordaTiaProductGroupID = prdGroup.NordaTiaProductGroupID;
                    prdGroup.NordaTiaProducts.Add(nImgPrd);
                    ProjectController.FlowMasterDataContext.NordaTiaProducts.InsertOnSubmit(nImgPrd);
                    ProjectController.FlowMasterDataContext.SubmitChanges();
                    NordaTiaProductNode imgPosNode = new NordaTiaProductNode();
                    imgPosNode.Label = "Pose All";
                    imgPosNode.PrimaryKey = 89100101;
                    imgPosNode.ResourceURL = "Pose All";
                    imgPosNode.Type = 1;
                    imgPosNode.NordaTiaProduct = nImgPrd;
                    imgPosNode.NordaTiaProductID = nImgPrd.NordaTiaProductID;
                    nImgPrd.NordaTiaProductNodes.Add(imgPosNode);
                    ProjectController.FlowMasterDataContext.NordaTiaProductNodes.InsertOnSubmit(imgPosNode);
                    ProjectController.FlowMasterDataContext.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Only for PUD configurations, re-links each catalog option to the lab catalog option
        /// whose trimmed ResourceURL equals the option's trimmed Map. Options with no match keep
        /// their current link. A catalog's changes are submitted only when at least one link moved,
        /// with one submit per changed catalog.
        /// </summary>
        public void FixFlowCatalogIssues()
        {
            if (ProjectController != null && ProjectController.FlowMasterDataContext != null)
            {
                if (ProjectController.FlowMasterDataContext.FlowCatalogs != null && ProjectController.FlowMasterDataContext.IsPUDConfiguration == true)
                {
                    foreach (FlowCatalog flowCat in ProjectController.FlowMasterDataContext.FlowCatalogs)
                    {
                        bool recordChanges = false;
                        if (flowCat.FlowCatalogOptions != null)
                        {
                            foreach (FlowCatalogOption tempOpt in flowCat.FlowCatalogOptions)
                            {
                                var imgCatOpt = ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.Where(ico => ico.ResourceURL.Trim() == tempOpt.Map.Trim()).FirstOrDefault();
                                if (imgCatOpt != null)
                                {
                                    if (tempOpt.NordaTiaCatalogOptionID != imgCatOpt.NordaTiaCatalogOptionID)
                                    {
                                        tempOpt.NordaTiaCatalogOption = imgCatOpt;
                                        tempOpt.NordaTiaCatalogOptionID = imgCatOpt.NordaTiaCatalogOptionID;
                                        tempOpt.NordaTiaCatalogOption = imgCatOpt;
                                        recordChanges = true;
                                    }
                                }
                            }
                            if (recordChanges)
                            {
                                ProjectController.FlowMasterDataContext.SubmitChanges();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the panel controllers so the next panel call builds a fresh one through
        /// StructureMap. ProjectController, ScanController, PLICAPIController, LTController and the
        /// background services are kept.
        /// </summary>
        public void ResetControllers()
        {
            CaptureController = null;
            EditController = null;
            _dataImport = null;
            _imageAdjustments = null;
            _designer = null;
            _flowCatalog = null;
            _reports = null;
            _nordaTiaCatalog = null;
            _product = null;
            _preferences = null;
        }

        /// <summary>
        /// Requires Main to have run, since ApplicationPanel is set only there.
        /// </summary>
        public void ShowNotification(NotificationProgressInfo info)
        {
            ApplicationPanel.ShowNotification(info);
        }

        public void UpdateNotification(NotificationProgressInfo info)
        {
            ApplicationPanel.UpdateNotification(info);
        }

        /// <summary>
        /// Counts an element as visible when it is shown and its top-left or bottom-right corner,
        /// mapped into its visual parent's space, falls inside the parent's size. For example, in a
        /// 100 by 100 parent, an element at (90, 90) sized 20 by 20 counts, because (90, 90) is
        /// inside. One at (-30, -30) of the same size does not, because both corners are outside.
        /// </summary>
        private bool IsUserVisible(FrameworkElement element)
        {
            var container = VisualTreeHelper.GetParent(element) as FrameworkElement;
            if (!element.IsVisible)
                return false;
            // Get the element's bounding rectangle relative to the parent container
            var bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            var rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);
        }

        /// <summary>
        /// Reads CaptureController.CaptureDockPanel, so Capture must have created the controller
        /// first.
        /// </summary>
        public bool IsCaptureVisible
        {
            get { return IsUserVisible(CaptureController.CaptureDockPanel); }
        }

        /// <summary>
        /// Returns false only when activation did not succeed. Otherwise it prepares the workspace,
        /// forces preferences, starts the background services and returns true.
        /// </summary>
        public bool Main(ApplicationPanel pnl)
        {
            ApplicationPanel = pnl;
            // We need to pass our self to the application panel so new dock panels added can have a reference to their parent for logging
            ApplicationPanel.FlowController = this;
            // The auto-sync check boxes bind two-way to ProjectController and the status labels
            // bind one-way. These bindings are set up before the activation check runs.
            ApplicationPanel.chkAutoSYDEVEX.SetBinding(CheckBox.IsCheckedProperty, new System.Windows.Data.Binding("AutoSYDEVEXIsOn") { Source = ProjectController, Mode = System.Windows.Data.BindingMode.TwoWay });
            ApplicationPanel.lblAutoSYDEVEXStatus.SetBinding(Label.ContentProperty, new System.Windows.Data.Binding("AutoSYDEVEXStatus") { Source = ProjectController });
            ApplicationPanel.chkAutoLT.SetBinding(CheckBox.IsCheckedProperty, new System.Windows.Data.Binding("AutoLTIsOn") { Source = ProjectController, Mode = System.Windows.Data.BindingMode.TwoWay });
            ApplicationPanel.lblAutoLTStatus.SetBinding(Label.ContentProperty, new System.Windows.Data.Binding("AutoLTStatus") { Source = ProjectController });

            // When activation fails, is cancelled or its check throws, the application shuts down
            // and the window closes before any controllers or background work start.
            bool activated = false;
            try
            {
                activated = !ActivationEnabled || CheckActivation();
            }
            catch (Exception ex)
            {
                logger.ErrorException("The activation check failed", ex);
            }
            if (!activated)
            {
                Application.Current.Shutdown();
                Window.GetWindow(pnl).Close();
                return false;
            }  // end checking activation
            // The key is reloaded from the store after activation because CheckActivation may have
            // saved a new activation. The loaded info is also used below for the customer-name
            // test.
            var info = new ActivationValidator(ActivationKeyFile).Repository.Load();
            ActivationKey = info.ActivationKey;
            ScanController = new ScanController();
            ScanController.FlowController = this;
            ApplicationConfig appConfig = ConfigRepository.Load<ApplicationConfig>();
            // When the configured workspace folder is missing, the projects directory from
            // preferences is used instead, created if needed, and saved back to the config.
            if (!Directory.Exists(appConfig.ProjectsWorkspace))
            {
                appConfig.ProjectsWorkspace = ProjectController.FlowMasterDataContext.PreferenceManager.Application.ProjectsDirectory;
                if (!Directory.Exists(appConfig.ProjectsWorkspace))
                {
                    Directory.CreateDirectory(appConfig.ProjectsWorkspace);
                }
                ConfigRepository.Save(appConfig);
            }
            // Any exception from creating the hot folder is swallowed, and startup carries on.
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory != null
                && !Directory.Exists(ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory))
            {
                try
                {
                    Directory.CreateDirectory(ProjectController.FlowMasterDataContext.PreferenceManager.Capture.HotFolderDirectory);
                }
                catch
                {
                }
            }
            // These SYDEVEX auto-sync flags and the display flags below are forced on every start,
            // whatever was saved.
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.SYDEVEXAutoSyncData = false;
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.SYDEVEXAutoSyncGroupPhotos = false;
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.SYDEVEXAutoSyncSubjectPhotos = false;
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.SYDEVEXAutoSyncPrimaryPhotos = false;

            Flow.Lib.FlowContext.ShowNewFeatures = true;
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShowIntercom = true;
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShowPhotographyCompleteButton = false;
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.DefaultToRemoteImport = false;
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.AddGroupFieldsToSYDEVEXSubject = false;
            ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShareSYDEVEXTokenWithActivationKey = true;
            // Customers whose name contains LTPD get a different set of preferences, and only that
            // branch calls SavePreferences. For other customers this method only turns
            // ShowOrderFormUploadProject on, in memory.
            if (info.CustomerName != null && info.CustomerName.Contains("LTPD"))
            {
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShareSYDEVEXTokenWithActivationKey = false;
                ProjectController.FlowMasterDataContext.PreferenceManager.Capture.UseAutoImageFlag = true;
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.UseGroupObject = true;
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShowPhotographyCompleteButton = true;
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.AlwaysCheckImportData = true;
                ProjectController.FlowMasterDataContext.PreferenceManager.Capture.FirstImageAsPrimary = true;
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.LockSubjectGroupFields = true;
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShowVerificationStats = true;
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShowIntercom = false;
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShowOrderFormUploadProject = false;
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.DefaultToRemoteImport = true;
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.AddGroupFieldsToSYDEVEXSubject = true;
                ProjectController.FlowMasterDataContext.SavePreferences();
            }
            else
            {
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShowOrderFormUploadProject = true;
            }
            ProjectController.LoadCustomSettings();
            // Auto SYDEVEX sync stays on only for SYDEVEX match users. This check must come after
            // LoadCustomSettings.
            if (!SydevexController.IsSydevexMatchUser(this))
            {
                doAutoSYDEVEXSync = false;
            }

            // FlowServer and its crawler are always created with the panel's Dispatcher, but they
            // start only when the preferences mark this machine as a flow server. The crawler
            // starts first.
            FlowServer = new FlowServer(this, ApplicationPanel.Dispatcher);
            FlowServerCrawler = new FlowServerCrawler(this, ApplicationPanel.Dispatcher);
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.IsFlowServer)
            {
                this.FlowServerCrawler.Begin();
                this.FlowServer.Begin();
            }
            if (doAutoSYDEVEXSync)
            {
                this.AutoSYDEVEXSync = new AutoSYDEVEXSync(this, ApplicationPanel.Dispatcher);
                this.AutoSYDEVEXSync.Begin();
            }
            if (doAutoLTSync)
            {
                this.AutoLTSync = new AutoLTSync(this, ApplicationPanel.Dispatcher);
                this.AutoLTSync.Begin();
            }
            // The Thumbnailer is always created, but it starts only when thumbnail creation is on
            // and the machine is a flow server.
            this.Thumbnailer = new Thumbnailer(this);
            if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.CreateThumbnails)
            {
                if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.IsFlowServer)
                {
                    this.Thumbnailer.Begin();
                }
            }
            // The uploader is created here and started later by StartUploader.
            this.LabOrderUploader = new LabOrderUploader(this, ApplicationPanel.Dispatcher);
            // The preference is overwritten on every start to mirror the ForcePUDOrders flag read
            // from settings.txt.
            if (ForcePUDOrders)
            {
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.ForcePUDOrders = true;
            }
            else
            {
                ProjectController.FlowMasterDataContext.PreferenceManager.Application.ForcePUDOrders = false;
            }
            return true;
        }

        /// <summary>
        /// Writes two CSV files under FlowCatalogs in the output folder: every catalog's package
        /// compositions and every lab catalog product. It opens that folder in the shell after each
        /// CSV, then writes four XML files per catalog from the Control_ copies of its data.
        /// </summary>
        internal void BackupCatalogs()
        {
            // check directory
            string currentCatalogDataDir = Path.Combine(Flow.Lib.FlowContext.FlowOutputDirPath, "FlowCatalogs");
            Directory.CreateDirectory(currentCatalogDataDir);
            string outFile = Path.Combine(Flow.Lib.FlowContext.FlowOutputDirPath, "FlowCatalogs", "AllFlowCatalogsBackup.csv");
            List<string> outStrings = new List<string>();
            outStrings.Add("CatalogName, PackageName, PackageMap, PackagePrice, ProductName, Layout, Rip, qty");
            foreach (FlowCatalog flowCat in ProjectController.FlowMasterDataContext.FlowCatalogList)
            {
                foreach (ProductPackage package in flowCat.ProductPackages)
                {
                    foreach (ProductPackageComposition packageComp in package.ProductPackageCompositions)
                    {
                        // Fields are joined with plain commas. Each package ends with a -- line
                        // and each catalog with three dashed lines, so the file is a readable
                        // listing rather than one uniform table.
                        outStrings.Add(flowCat.FlowCatalogDesc + "," + package.ProductPackageDesc + "," + package.Map + "," + package.Price + "," + packageComp.NordaTiaProduct.Label + "," + packageComp.Layout + "," + packageComp.RipDest + "," + packageComp.Quantity);
                    }
                    outStrings.Add("--");
                }
                outStrings.Add("------------------------------------------------------------------");
                outStrings.Add("------------------------------------------------------------------");
                outStrings.Add("------------------------------------------------------------------");
            }
            File.WriteAllLines(outFile, outStrings.ToArray());
            // Process.Start on a folder path opens the folder in the shell. The same folder is
            // opened again after the lab CSV is written.
            if (Directory.Exists(currentCatalogDataDir))
            {
                System.Diagnostics.Process.Start(currentCatalogDataDir);
            }

            string labCatalogDataDir = Path.Combine(Flow.Lib.FlowContext.FlowOutputDirPath, "FlowCatalogs");
            Directory.CreateDirectory(labCatalogDataDir);
            string labOutFile = Path.Combine(Flow.Lib.FlowContext.FlowOutputDirPath, "FlowCatalogs", "AllLabCatalogProducts.csv");
            List<string> labOutStrings = new List<string>();
            labOutStrings.Add("PrimaryKey, Label, ResourceURL, SKU");
            foreach (NordaTiaCatalog imgCat in ProjectController.FlowMasterDataContext.NordaTiaCatalogList)
            {
                foreach (NordaTiaProduct imgProduct in imgCat.NordaTiaProducts)
                {
                    labOutStrings.Add(imgProduct.PrimaryKey + "," + imgProduct.Label + "," + imgProduct.ResourceURL + "," + imgProduct.SKU);
                }
            }
            File.WriteAllLines(labOutFile, labOutStrings.ToArray());
            if (Directory.Exists(labCatalogDataDir))
            {
                System.Diagnostics.Process.Start(labCatalogDataDir);
            }

            foreach (FlowCatalog flowCat in ProjectController.FlowMasterDataContext.FlowCatalogList)
            {
                // for each flowCatalog
                // create a control Flow Catalog with data from the flow Catalog
                Control_FlowCatalog workingCatalog = new Control_FlowCatalog(flowCat);
                List<Control_FlowCatalogOption> workingOptions = new List<Control_FlowCatalogOption>();
                List<Control_ProductPackage> workingPackages = new List<Control_ProductPackage>();
                List<Control_ProductPackageComposition> workingComps = new List<Control_ProductPackageComposition>();
                if (flowCat.ProductPackageList != null)
                {
                    foreach (ProductPackage package in flowCat.ProductPackageList)
                    {
                        // A package with an empty Guid gets a new one before it is copied, because
                        // the composition copies below link to their package through
                        // ProductPackageGuid. The new Guid is set on the entity but not submitted
                        // by this method.
                        if (package.ProductPackageGuid == new Guid("00000000000000000000000000000000"))
                        {
                            package.ProductPackageGuid = Guid.NewGuid();
                        }
                        var newPackage = new Control_ProductPackage(package, flowCat);
                        workingPackages.Add(newPackage);
                        foreach (ProductPackageComposition packageComp in package.ProductPackageCompositionList)
                        {
                            // Each composition copy takes its package Guid from the package copy
                            // and records the lab product's PrimaryKey and its ResourceURL (stored
                            // as PLICID).
                            var newComp = new Control_ProductPackageComposition();
                            newComp.ProductPackageCompositionID = packageComp.ProductPackageCompositionID;
                            newComp.ProductPackageGuid = newPackage.ProductPackageGuid;
                            newComp.NordaTiaProductPk = packageComp.NordaTiaProduct.PrimaryKey;
                            newComp.Quantity = packageComp.Quantity;
                            newComp.Layout = packageComp.Layout;
                            newComp.SKU = packageComp.SKU;
                            newComp.PLICID = packageComp.NordaTiaProduct.ResourceURL;
                            newComp.RipDest = packageComp.RipDest;
                            workingComps.Add(newComp);
                        }
                    }
                    // foreach FlowCatalogOption in FlowCatalog's FlowCatalogOptions
                    foreach (FlowCatalogOption catOption in flowCat.FlowCatalogOptions)
                    {
                        // if control FlowCatalog's control Options do not contain same catalog option Guid
                        if (workingOptions.Count(fco => fco.FlowCatalogOptionGuid == catOption.FlowCatalogOptionGuid) == 0)
                        {
                            // create control catalog option and add to Control Catalog's list of Options
                            Control_FlowCatalogOption newOption = new Control_FlowCatalogOption(catOption);
                            workingOptions.Add(newOption);
                        }
                    }
                }
                // Options are gathered only when ProductPackageList is not null, so a catalog
                // without that list gets an empty options file.
                Directory.CreateDirectory(Path.Combine(Flow.Lib.FlowContext.FlowOutputDirPath, "FlowCatalogs"));
                // Files are named by the catalog Guid with the suffixes _catalog.xml,
                // _options.xml, _packages.xml and _comps.xml. XmlWriter.Create overwrites any file
                // of the same name.
                string cat_fileName = Path.Combine(Flow.Lib.FlowContext.FlowOutputDirPath, "FlowCatalogs", flowCat.FlowCatalogGuid.ToString() + "_catalog.xml");
                XmlSerializer s = new XmlSerializer(workingCatalog.GetType());
                using (XmlWriter writer = XmlWriter.Create(cat_fileName))
                {
                    s.Serialize(writer, workingCatalog);
                }

                string opt_fileName = Path.Combine(Flow.Lib.FlowContext.FlowOutputDirPath, "FlowCatalogs", flowCat.FlowCatalogGuid.ToString() + "_options.xml");
                s = new XmlSerializer(workingOptions.GetType());
                using (XmlWriter writer = XmlWriter.Create(opt_fileName))
                {
                    s.Serialize(writer, workingOptions);
                }

                string pack_fileName = Path.Combine(Flow.Lib.FlowContext.FlowOutputDirPath, "FlowCatalogs", flowCat.FlowCatalogGuid.ToString() + "_packages.xml");
                s = new XmlSerializer(workingPackages.GetType());
                using (XmlWriter writer = XmlWriter.Create(pack_fileName))
                {
                    s.Serialize(writer, workingPackages);
                }
                string comp_fileName = Path.Combine(Flow.Lib.FlowContext.FlowOutputDirPath, "FlowCatalogs", flowCat.FlowCatalogGuid.ToString() + "_comps.xml");
                s = new XmlSerializer(workingComps.GetType());
                using (XmlWriter writer = XmlWriter.Create(comp_fileName))
                {
                    s.Serialize(writer, workingComps);
                }
            }
        }

        /// <summary>
        /// Copies the active master database into a DB_Backups folder beside it. For example,
        /// FlowMaster.sdf becomes DB_Backups\FlowMaster_Backup plus the string from
        /// GenerateTicketString(4) plus .sdf. A missing master copies nothing, and an existing file
        /// with the same name is overwritten.
        /// </summary>
        internal void BackUpFlowMasterSdf()
        {
            string filePath = FlowMasterFile;
            string currentDBBackupDir = Path.Combine(Path.GetDirectoryName(filePath), "DB_Backups");
            if (!Directory.Exists(currentDBBackupDir))
            {
                Directory.CreateDirectory(currentDBBackupDir);
            }
            string backupPath = Path.Combine(currentDBBackupDir, Path.GetFileNameWithoutExtension(filePath) + "_Backup" + TicketGenerator.GenerateTicketString(4) + ".sdf");
            if (File.Exists(filePath))
            {
                File.Copy(filePath, backupPath, true);
            }

        }

        public void startSYDEVEXController()
        {
            // Creates PLICAPIController once; later calls do nothing while it exists.
            if (this.PLICAPIController == null)
            {
                bool? result = true;
                // The SYDEVEX login dialog only shows when SYDEVEX sync is shown and no token is saved.
                // The controller is created only when no dialog was needed or the dialog returned
                // true.
                if (ProjectController.FlowMasterDataContext.PreferenceManager.Application.ShowSydevexSync && string.IsNullOrEmpty(ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexToken))
                {
                    SydevexLogin getPlick = new SydevexLogin(ProjectController.FlowMasterDataContext, ProjectController.CustomSettings.SydevexApiRoot, this);
                    result = getPlick.ShowDialog();
                }
                if (result == true)
                {
                    // The token is read from preferences at this point, after any login dialog has
                    // closed.
                    this.PLICAPIController = new PLICAPIController(ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexToken, ProjectController.CustomSettings.SydevexApiRoot, this);
                }
            }
        }

        /// <summary>
        /// Creates LTController at most once; later calls reuse it.
        /// </summary>
        public void startLTController()
        {
            if (this.LTController == null)
            {
                this.LTController = new LTController(this);
            }
        }

        /// <summary>
        /// Starts the uploader at most once, and not at all while TurnOffLabOrderUploader is set. A
        /// later call made after that preference is cleared can still start it.
        /// </summary>
        public void StartUploader()
        {
            logger.Info("Launching LabOrderUploader, Current Status: " + this.uploaderstarted);
            logger.Info("Turn Off Lab Order Uploader: " + ProjectController.FlowMasterDataContext.PreferenceManager.Application.TurnOffLabOrderUploader);
            if (this.uploaderstarted == false && ProjectController.FlowMasterDataContext.PreferenceManager.Application.TurnOffLabOrderUploader == false)
            {
                this.LabOrderUploader.Begin();
                this.uploaderstarted = true;
            }
            logger.Info("LabOrderUploader, Current Status: " + this.uploaderstarted);
        }

        /// <summary>
        /// Returns true when the stored activation has the Flow 1 Beta feature. Otherwise it asks
        /// for a key, then either accepts a day pass or activates online and stores the result. A
        /// cancelled or failed step returns false, and a blank key shows a message and runs the
        /// whole check again.
        /// </summary>
        public bool CheckActivation()
        {
            logger.Info("Checking activation");
            IsDayPass = false;


            bool NeedsNew = false;

            // If the machine ID cannot be generated, a new fingerprint is tried instead, and
            // NeedsNew records that online activation must use that fingerprint as ComputerId. If
            // the fingerprint also throws, the virtual-machine message is shown and activation
            // fails.
            MachineInfo machine_info = new MachineInfo();
            try
            {
                logger.Info("getting Machine ID");
                machine_info.GenerateMachineId();
            } catch (NullReferenceException e)
            {
                try
                {
                    logger.Info("Failed to get Machine id 1: " + e.Message);

                    FingerPrint.NewValue();
                    NeedsNew = true;
                }
                catch
                {
                    string msg = " Because of performance limitaions regarding hardware acceleration, Flow doesn't support running within a Virtual Machine. Contact Support for more details.";
                    logger.Fatal(msg);
                    MessageBox.Show(msg);
                    return false;
                }
            }
            catch (Exception e)
            {
                try
                {
                    logger.Info("Failed to get Machine id 2: " + e.Message);
                    FingerPrint.NewValue();
                    NeedsNew = true;
                }
                catch
                {
                    string msg = "Because of performance limitaions regarding hardware acceleration, Flow doesn't support running within a Virtual Machine. Contact Support for more details.";
                    logger.Fatal(msg);
                    MessageBox.Show(msg);
                    return false;
                }
            }
            logger.Info("Validating Activation");
            ActivationValidator validator = null;

            try
            {
                // Any exception while opening the key store at ActivationKeyFile ends the check
                // with false.
                validator = new ActivationValidator(this.ActivationKeyFile);
            }
            catch (Exception e)
            {
                logger.Error("ERROR: " + e.Message);
                string msg = "Error Validating This Flow Activation Machine ID.";
                logger.Fatal(msg);
                MessageBox.Show(msg);
                return false;
            }
            logger.Info("Activation B");
            if (validator.FeatureIsEnabled("Flow 1 Beta"))
            {
                // Days left are rounded to the nearest whole day: 29.6 days becomes 30 and shows
                // the reminder, while 30.6 becomes 31 and shows nothing. An expired date gives a
                // negative count, which also shows the reminder, and the method still returns
                // true.
                DateTime expirationDate = validator.Repository.Load().ActivatedEnd;
                TimeSpan rangeLeft = expirationDate - DateTime.Now;
                int daysLeft = (int)Math.Round(rangeLeft.TotalDays);
                logger.Info("Activation C");
                if (daysLeft <= 30)
                { 
                    new FlowMessageBox("Internet Activation - Reminder", string.Format("Your activation expires on {0}.\n\nYou have approximately {1} {2} remaining.", expirationDate, daysLeft, (daysLeft == 1 ? "day" : "days"))) { CancelButtonVisible = false }.ShowDialog();
                }
                return true;  // activation is current
            }
            else
            {
                // The stored key is loaded into ActivationKey before the dialog opens, so the
                // dialog, whose DataContext is this controller, starts from it.
                ActivationKey = validator.Repository.Load().ActivationKey;
                Window w = Helpers.UIUtil.WrapInWindow(new Flow.Controls.View.Dialogs.ActivationDialog { DataContext = this });
                w.Title = "Flow Activation";
                bool? result = w.ShowDialog();
                
                // Any result other than true, including a dialog closed without a result, counts
                // as cancelled.
                if (result != true)
                {
                    return false; // activation window was closed
                }
                
                if (ActivationKey == null)
                {
                    new FlowMessageBox("Internet Activation - Failed",
                            "The activation key was left blank. Please supply an activation key and try again.") { CancelButtonVisible = false }.ShowDialog();
                    // The retry reruns the full check, machine ID included, and returns whatever
                    // that run returns.
                    return CheckActivation();
                }

                // Both sides are trimmed before comparing, so surrounding spaces in the entered
                // key make no difference.
                if (ActivationKey.Trim() == validator.DayPassValue().Trim())
                {
                    validator.GrantActivation("Flow 1 Beta", 1);
                    IsDayPass = true;
                    result = new FlowMessageBox("Internet Activation - Success",
                            "1 Day Activation is Successful") { CancelButtonVisible = false }.ShowDialog();
                    // Only an explicit false from the message box ends the check; a null result
                    // still counts as success.
                    if (result == false)
                    {
                        return false; // activation window was closed
                    }
                    JustActivated = true;
                    return true; // activation is current
                }
                else
                {
                    FlowMessageBox msgBox = new FlowMessageBox("Internet Activation",
                            "Flow Will Activate Automatically Over The Internet");
                    result = msgBox.ShowDialog();
                    if (result == false)
                    {
                        return false; // activation window was closed
                    }

                    ActivationStore details = null;
                    try
                    {
                        logger.Info("activate a");
                        WebServiceActivator activator = new WebServiceActivator();
                        logger.Info("activate b");
                        details = validator.Repository.Load();
                        logger.Info("activate c");
                        // ComputerId comes from a fresh fingerprint when the machine ID failed
                        // earlier, and from the machine ID otherwise. The FingerPrint field is
                        // refreshed in both cases.
                        if(NeedsNew)
                        {
                            logger.Info("activate d1");
                            details.ComputerId = FingerPrint.NewValue();
                        }
                        else
                        {
                            logger.Info("activate d2");
                            details.ComputerId = validator.MachineInfo.GenerateMachineId();
                        }
                        logger.Info("activate e");
                        details.FingerPrint = FingerPrint.NewValue();
                        logger.Info("activate f");
                        details.ActivationKey = ActivationKey.Trim();
                        logger.Info("activate g");
                        details.ComputerName = Environment.MachineName;
                        logger.Info("activate a");
                        // The store returned by the activator replaces the saved one. Only
                        // WebException is caught here, so any other error propagates to the
                        // caller.
                        validator.Repository.Save(activator.Activate(details));
                    }
                    catch (WebException ex)
                    {
                        new FlowMessageBox("Internet Activation - Failed",
                            "Activation failed because there is no active internet connection.") { CancelButtonVisible = false }.ShowDialog();
                        logger.ErrorException("Activation failed because there is no active internet connection.", ex);
                        return false;
                    }

                    // The store is reloaded so that the config data, customer fields and end date
                    // used below come from what was just saved.
                    details = validator.Repository.Load();
                    DataSet configData = details.ConfigData;
                    // Config data returned with the activation replaces the loaded preferences and
                    // is saved right away.
                    if (configData != null)
                    {
                        ProjectController.FlowMasterDataContext.PreferenceManager.Load(configData);
                        ProjectController.FlowMasterDataContext.SavePreferences();
                    }


                    // A lab organization is added for the activated customer only when both
                    // CustomerId and CustomerName are present and no existing organization carries
                    // the same LabCustomerID.
                    if (details.CustomerId != null && details.CustomerName != null)
                    {
                        var orgList = ProjectController.FlowMasterDataContext.OrgList;
                        bool orgWasFound = true;
                        foreach (Organization org in orgList)
                        {
                            if (org.LabCustomerID == details.CustomerId)
                            {
                                orgWasFound = false;
                            }
                        }
                        if (orgWasFound)
                        {
                            orgList.CreateNew();
                            orgList.CurrentItem.OrganizationName = details.CustomerName;
                            orgList.CurrentItem.LabCustomerID = details.CustomerId;
                            orgList.CurrentItem.OrganizationTypeID = 4; // sets as a lab organization type
                            if (details.CustomerEmail != null)
                            {
                                orgList.CurrentItem.OrganizationContactEmail = details.CustomerEmail;
                            }
                            if (details.Address != null)
                            {
                                orgList.CurrentItem.OrganizationAddressLine1 = details.Address;
                            }
                            if (details.City != null)
                            {
                                orgList.CurrentItem.OrganizationCity = details.City;
                            }
                            // State codes keep their first two characters: "CA" stays "CA" and
                            // "Texas" becomes "Te". Values shorter than two characters are
                            // skipped.
                            if (details.State != null && details.State.Length >= 2)
                            {
                                orgList.CurrentItem.OrganizationStateCode = details.State.Substring(0, 2);
                            }
                            if (details.Zip != null)
                            {
                                orgList.CurrentItem.OrganizationZipCode = details.Zip;
                            }
                            if (details.ShippingAddress != null)
                            {
                                orgList.CurrentItem.OrganizationShippingAddressLine1 = details.ShippingAddress;
                            }
                            if (details.ShippingCity != null)
                            {
                                orgList.CurrentItem.OrganizationShippingCity = details.ShippingCity;
                            }
                            if (details.ShippingState != null && details.ShippingState.Length >= 2)
                            {
                                orgList.CurrentItem.OrganizationShippingStateCode = details.ShippingState.Substring(0, 2);
                            }
                            if (details.ShippingZip != null)
                            {
                                orgList.CurrentItem.OrganizationShippingZipCode = details.ShippingZip;
                            }
                            if (details.ContactName != null)
                            {
                                orgList.CurrentItem.OrganizationContactName = details.ContactName;
                            }
                            if (details.CustomerPhone != null)
                            {
                                orgList.CurrentItem.OrganizationContactPhone = details.CustomerPhone;
                            }
                            orgList.CurrentItem.OrganizationGuid = Guid.NewGuid();
                            orgList.CurrentItem.DateCreated = System.DateTime.Now;
                            orgList.CurrentItem.DateModified = System.DateTime.Now;
                            // CommitNew, SubmitChanges and RefreshOrgList run in that order, so
                            // the new row is stored before the organization list is refreshed.
                            orgList.CommitNew();
                            ProjectController.FlowMasterDataContext.SubmitChanges();
                            ProjectController.FlowMasterDataContext.RefreshOrgList();
                        }
                    }
                    // The saved activation is checked again. Without the feature, a failure
                    // message is shown and false is returned.
                    if (validator.FeatureIsEnabled("Flow 1 Beta"))
                    {
                        result = new FlowMessageBox("Internet Activation - Success",
                                "Activation Successful\n\nThis Activation Expires on "+ details.ActivatedEnd.ToShortDateString()) { CancelButtonVisible = false }.ShowDialog();
                        if(result == false)
                        {
                            return false; // activation window was closed
                        }
                        JustActivated = true;
                        return true; // activation is current
                    }
                    else
                    {
                        new FlowMessageBox("Internet Activation - Failed",
                                "Activation Failed, please call support for assistance"){CancelButtonVisible = false}.ShowDialog();
                        return false;
                    }
                    
                }
            }
        }  // end Check Activation

        /// <summary>
        /// Replaces all order form fields. Existing rows are deleted and the deletion is submitted
        /// first. Then each DataSet's first table is read row by row into new fields, with one
        /// submit per DataSet. An empty list leaves the table empty.
        /// </summary>
        public void LoadOrderFormFields(List<DataSet> orderForms)
        {
            ProjectController.FlowMasterDataContext.OrderFormFields.DeleteAllOnSubmit(ProjectController.FlowMasterDataContext.OrderFormFields);
            ProjectController.FlowMasterDataContext.SubmitChanges();
            foreach (DataSet orderForm in orderForms)
            {
                foreach (DataRow row in orderForm.Tables[0].Rows)
                {
                    OrderFormField orderFormField = new OrderFormField();
                    // The insert is queued before the properties are filled. Values are written
                    // only on SubmitChanges, so this order makes no difference.
                    ProjectController.FlowMasterDataContext.OrderFormFields.InsertOnSubmit(orderFormField);
                    // DBNull columns become 0, an empty string or false through the helpers below.
                    orderFormField.FieldID = ConvertDbValueToInt32(row["FieldId"]);
                    orderFormField.ConfigFileID = ConvertDbValueToInt32(row["ConfigFileId"]);
                    orderFormField.FieldName = ConvertDbValueToString(row["FieldName"]);
                    orderFormField.FieldType = ConvertDbValueToInt32(row["FieldType"]);
                    orderFormField.FieldValue = ConvertDbValueToString(row["FieldValue"]);
                    orderFormField.IsRequired = ConvertDbValueToBoolean(row["IsRequired"]);
                    orderFormField.SortOrder = ConvertDbValueToInt32(row["SortOrder"]);
                    orderFormField.ProjectTemplateID = ConvertDbValueToInt32(row["ProjectTemplateID"]);
                    orderFormField.ProjectTemplateName = ConvertDbValueToString(row["ProjectTemplateName"]);
                }
                ProjectController.FlowMasterDataContext.SubmitChanges();
            }
        }
        /// <summary>
        /// DBNull gives 0, and anything else goes through Convert.ToInt32. For example, "12"
        /// becomes 12, while a non-numeric string throws.
        /// </summary>
        private int ConvertDbValueToInt32(object value)
        {
            return value != DBNull.Value ? Convert.ToInt32(value) : 0;
        }
        /// <summary>
        /// DBNull gives an empty string; any other value goes through Convert.ToString.
        /// </summary>
        private string ConvertDbValueToString(object value)
        {
            return value != DBNull.Value ? Convert.ToString(value) : "";
        }
        /// <summary>
        /// DBNull gives false. A string must read true or false, in any letter case, for
        /// Convert.ToBoolean to accept it.
        /// </summary>
        private bool ConvertDbValueToBoolean(object value)
        {
            return value != DBNull.Value ? Convert.ToBoolean(value) : false;
        }


        /// <summary>
        /// Shows the main project panel and points its framing and far-right menu bindings at
        /// ProjectController.
        /// </summary>
        public void Project()
        {
            ApplicationPanel.ShowMainProjectPanel();
            ApplicationPanel.FramingDockPanel.DataContext = ProjectController;
            ApplicationPanel.pnlFarRightMenu.DataContext = ProjectController;
        }

        public void FlowServerPanel()
        {
            ApplicationPanel.ShowFlowServerPanel();
        }

        /// <summary>
        /// Shows the capture panel and creates the capture controller on first use. It then
        /// refreshes the current project's subject list, the current subject's images and the
        /// current subject's image list.
        /// </summary>
        public void Capture()
        {
            CaptureDockPanel pnl = ApplicationPanel.ShowCaptureDockPanel();
            ApplicationPanel.pnlFarRightMenu.DataContext = ProjectController;

            if (this.CaptureController == null)
            {
                // Notifier is assigned before Main is called, so Main already sees it.
                this.CaptureController = StructureMap.ObjectFactory.GetInstance<CaptureController >();
                this.CaptureController.Notifier = ApplicationPanel;
                this.CaptureController.Main(pnl, this);
            }

            // A controller that has lost its FlowController gets it back and calls
            // initSubjectChangeWatcher again.
            if (this.CaptureController.FlowController == null)
            {
                this.CaptureController.FlowController = this;
                this.CaptureController.initSubjectChangeWatcher();
            }
            

            ProjectController.CurrentFlowProject.RefreshPropertyBinding("SubjectList");

            pnl.Focus();

            SubjectObservableCollection subjectList = ProjectController.CurrentFlowProject.SubjectList;

            if (subjectList != null && subjectList.Count > 0)
            {
                Subject subject = subjectList.CurrentItem;

                if (subject != null)
                {
                    // Images whose subject has no project data context get the current project's
                    // context. Only images whose file still exists are reloaded.
                    foreach (SubjectImage subjectImage in subject.ImageList)
                    {
                        if (subjectImage.Subject.FlowProjectDataContext == null)
                        {
                            subjectImage.Subject.FlowProjectDataContext =
                                ProjectController.CurrentFlowProject.FlowProjectDataContext;
                        }
                        if (subjectImage.ImagePath != null && File.Exists(subjectImage.ImagePath))
                        {
                            subjectImage.RefreshImage();
                        }
                    }
                }
            }

            // When the project's BeforeCaptureStart trigger is set, auto print is turned on in the
            // layout preview.
            if (ProjectController.CurrentFlowProject.GetEventTriggerSetting(AppActionTriggers.BeforeCaptureStart))
            {
                CaptureController.LayoutPreviewController.TurnOnAutoPrint();
            }

            if (CaptureController.SubjectRecordController.CurrentSubject != null)
            {
                CaptureController.SubjectRecordController.CurrentSubject.RefreshImageList();
            }
        }

        /// <summary>
        /// Hooked to ProjectController.OpenCaptureInvoked in the constructor; opens the capture
        /// panel.
        /// </summary>
        private void ProjectController_OpenCaptureInvoked(object sender, EventArgs e)
        {
            Capture();
        }

        public void Edit()
        {
            EditDockPanel pnl = ApplicationPanel.ShowEditDockPanel();

            if (EditController == null)
            {
                EditController = StructureMap.ObjectFactory.GetInstance<EditController>();
                EditController.Main(pnl, this);
            }
            // Moving to the next subject and straight back leaves the current position unchanged
            // while raising current-item change notifications twice.
            ProjectController.CurrentFlowProject.SubjectList.MoveCurrentToNext();
            ProjectController.CurrentFlowProject.SubjectList.MoveCurrentToPrevious();
        }

        public void DataImport()
        {
            DataImportPanel pnl = ApplicationPanel.ShowDataImportPanel();
            if (_dataImport == null)
            {
                _dataImport = StructureMap.ObjectFactory.GetInstance<DataImportController>();
                _dataImport.Main(pnl, this);
            }
        }

        /// <summary>
        /// Opens Image Adjustment panel and performs some common housekeeping operation
        /// </summary>
        private void InitializeImageAdjustments()
        {
            logger.Info("Initializing Image Adjustments");
            ImageAdjustmentsPanel pnl = ApplicationPanel.ShowImageAdjustmentsPanel();
            if (_imageAdjustments == null)
            {
                _imageAdjustments = StructureMap.ObjectFactory.GetInstance<ImageAdjustmentsController>();
                _imageAdjustments.Main(pnl, this);
                _imageAdjustments.FlowController = this;
            }

            // The crop panel is enabled or disabled from the CanCropImages permission on every
            // call, so a permission change takes effect the next time the panel opens.
            _imageAdjustments.ToolController.CropToolPanel.CropStackPanel.IsEnabled =
                ProjectController.FlowMasterDataContext.PreferenceManager.Permissions.CanCropImages;

            ApplicationPanel.uxEdit.IsEnabled = true;
        }
        /// <summary>
        /// Loads every image of the current view into image adjustments on a background worker. On
        /// completion it drops duplicate group images and restores the subject position.
        /// SetCurrentCropImage is called right after the worker starts, before the list has been
        /// filled.
        /// </summary>
        public void ImageAdjustmentsCurrentView()
        {
            InitializeImageAdjustments();
            var position = ProjectController.CurrentFlowProject.SubjectList.View.CurrentPosition;

            var subjectImagesList = new List<SubjectImage>();
            var worker = new BackgroundWorker();
            worker.DoWork += delegate {
                // With no filter and no sort, the project's full ImageList is copied as it is.
                // Otherwise the worker waits, polling once a second, until subjects finish
                // initialising, then walks the filtered view and skips suppressed images.
                if (!ProjectController.CurrentFlowProject.SubjectList.IsFiltered && !ProjectController.CurrentFlowProject.SubjectList.IsSorted)
                {
                    subjectImagesList = new List<SubjectImage>(ProjectController.CurrentFlowProject.ImageList);
                }
                else
                {
                    subjectImagesList = new List<SubjectImage>();
                    while(ProjectController.CurrentFlowProject.initingSubjects)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    foreach (Subject s in ProjectController.CurrentFlowProject.SubjectList.View)
                        foreach (var i in s.ImageList.Where(i => !i.IsSuppressed))
                            subjectImagesList.Add(i);
                }
            };
            worker.RunWorkerCompleted += delegate
            {
                var singleImages = subjectImagesList.Where(i => !i.IsGroupImage);
                // Group images keep one entry per GroupImageGuid. For example, 3 single images
                // plus 4 copies of one group photo give 4 entries.
                var groupImages = subjectImagesList.Where(i => i.IsGroupImage).GroupBy(i => i.GroupImageGuid).Select(g => g.First());
                var adjustImagesList = new FlowObservableCollection<SubjectImage>(singleImages.Concat(groupImages));
                ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => _imageAdjustments.ImageListContoller.ProjectImageList = adjustImagesList));
                try
                {
                    // The saved position may no longer exist in the view, in which case the first
                    // subject is selected.
                    ProjectController.CurrentFlowProject.SubjectList.View.MoveCurrentToPosition(position);
                }
                catch (System.ArgumentOutOfRangeException)
                {
                    ProjectController.CurrentFlowProject.SubjectList.View.MoveCurrentToFirst();
                }
                // The list is set again together with selecting the first image and showing the
                // mask, all on the project's main dispatcher.
                ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    _imageAdjustments.ImageListContoller.ProjectImageList = adjustImagesList;
                    _imageAdjustments.ImageListContoller.ImageListPanel.ImageListbox.SelectedIndex = 0;
                    _imageAdjustments.ToolController.ShowMask();
                }));
            };
            worker.RunWorkerAsync();
            _imageAdjustments.SetCurrentCropImage();
        }

        public void ImageAdjustmentsCurrentRecord(SubjectImage selectedImage)
        {
            // A negative or NaN CropH is reset to 0 before the panel opens; for example, -5
            // becomes 0.
            if (selectedImage.CropH < 0 || Double.IsNaN(selectedImage.CropH))
            {
                selectedImage.CropH = 0;
            }

            InitializeImageAdjustments();
            _imageAdjustments.ImageListContoller.ProjectImageList = ProjectController.CurrentFlowProject.SubjectList.CurrentItem.ImageList;
            // If the image is not in the current subject's list, IndexOf gives -1, which leaves
            // the list box with no selection.
            _imageAdjustments.ImageListContoller.ImageListPanel.ImageListbox.SelectedIndex = _imageAdjustments.ImageListContoller.ProjectImageList.IndexOf(selectedImage);
            _imageAdjustments.SelectImage(selectedImage, true);
            _imageAdjustments.ToolController.ShowMask();
        }


        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch blocks below handle corrupted-state
        /// exceptions, such as access violations raised while the designer activates, instead of
        /// the process ending.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void Layout()
        {
            logger.Info("Clicked Layout tab 1");
            layoutPanel = ApplicationPanel.ShowLayoutPanel();
            logger.Info("Clicked Layout tab 2");
            if (!layoutPanelExists)
            {
                layoutPanel.IsVisibleChanged += pnl_IsVisibleChanged;
            }
            layoutPanelExists = true;
            logger.Info("Clicked Layout tab 3");
            if (_designer == null)
            {
                _designer = StructureMap.ObjectFactory.GetInstance<DesignerController>();
            }
            logger.Info("Clicked Layout tab 4");
            // The designer's layout comes from the capture controller's selected layout when there
            // is one. Otherwise it comes from the DefaultCaptureLayout custom setting, if that
            // file exists in the layouts folder. Without a capture controller, the designer keeps
            // its previous layout.
            if (CaptureController != null)
            {
                if (CaptureController.CurrentSelectedLayout != null)
                {
                    _designer.CurrentSelectedLayout = CaptureController.CurrentSelectedLayout;
                }
                else if (!string.IsNullOrEmpty(this.ProjectController.CustomSettings.DefaultCaptureLayout))
                {
                    var layoutFile = new FileInfo(Path.Combine(Flow.Lib.FlowContext.FlowLayoutsDirPath, this.ProjectController.CustomSettings.DefaultCaptureLayout));
                    if (layoutFile.Exists)
                    {
                        _designer.CurrentSelectedLayout = new Flow.Designer.Lib.Service.DisplayableFile(layoutFile);
                    }
                }
            }
            logger.Info("Clicked Layout tab 5");
            // Main is called on every visit, not just the first, with the current project and
            // master context.
            _designer.Main(ProjectController.CurrentFlowProject, ProjectController.FlowMasterDataContext, layoutPanel);
            logger.Info("Clicked Layout tab 6");
            _designer.CanCreateEditLayouts = ProjectController.FlowMasterDataContext.PreferenceManager.Permissions.CanCreateEditLayouts;
            logger.Info("Clicked Layout tab 7");
            // Activation errors are logged and swallowed, so Layout returns normally even when the
            // designer fails.
            try
            {
                logger.Info("about to activate designer");
                _designer.Activate();
                logger.Info("GOOD - activated designer");
            } catch (SEHException e)
            {
                logger.Error("Failed to load list of Image Types " + e.Message);
            }catch (Exception e)
            {
                logger.Error("FAILED to activate designer" + e.Message);
            }
        } // end _Layout method

        /// <summary>
        /// Deactivates the designer only when the layout panel changes from visible to hidden.
        /// </summary>
        private void pnl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue && (bool)e.OldValue)
            {
                _designer.Deactivate();
            }
        }

        /// <summary>
        /// Returns the catalog controller so callers can work with it after the panel is shown.
        /// </summary>
        public FlowCatalogController Catalog()
        {
            CatalogDockPanel pnl = ApplicationPanel.ShowFlowCatalogEditor();
            if (_flowCatalog == null)
            {
                _flowCatalog = StructureMap.ObjectFactory.GetInstance<FlowCatalogController>();
                _flowCatalog.Main(this, pnl);
            }

            return _flowCatalog;
        }

        public void Reports()
        {
            ReportsDockPanel pnl = ApplicationPanel.ShowReports();

            if (_reports == null)
            {
                _reports = StructureMap.ObjectFactory.GetInstance<ReportsController>();
                _reports.Main(this, pnl);
            }
        }

        public void NordaTiaCatalog()
        {
            NordaTiaCatalogPanel pnl = ApplicationPanel.ShowNordaTiaCatalogPanel();

            if (_nordaTiaCatalog == null)
            {
                _nordaTiaCatalog = StructureMap.ObjectFactory.GetInstance<NordaTiaCatalogController>();
                _nordaTiaCatalog.Main(this, pnl);
            }
        }

        public void Product()
        {
            ProductPackageEditor pnl = ApplicationPanel.ShowProductPackageEditor();

            if (_product == null)
            {
                _product = StructureMap.ObjectFactory.GetInstance<ProductPackageController>();
                _product.Main(this, pnl);
            }
        }

        public void Test()
        {
            ApplicationPanel.ShowTestPanel();
        }

        public void Preferences()
        {
            PreferenceSectionsPanel pnl = ApplicationPanel.ShowPreferencesPanel();

            if (_preferences == null)
            {
                _preferences = StructureMap.ObjectFactory.GetInstance<PreferencesController>();
                _preferences.Notifier = ApplicationPanel;
                _preferences.Main(pnl, this);
            }

            // FlowController is assigned again on every call, including after the first-time Main.
            _preferences.FlowController = this;
        }

        public DateTime FlowStartTime { get; set; }
        public string FlowSessionID { get; set; }
        public int ErrorCount { get; set; }

        /// <summary>
        /// Brings the master database at path p and the project template up to date with the
        /// installed copies, then clears what the install left for that.
        /// </summary>
        internal void UpdateDatabase(string p)
        {
            Flow.Schema.DbVersionManager.SynchFlowMaster(ProjectController.FlowMasterDataContext, p);
            Flow.Schema.DbVersionManager.ClearDbInstallDirectory();
        }
    }


}
