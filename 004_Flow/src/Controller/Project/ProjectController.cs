/*
 * Holds the master database context and the open project, and runs the project lifecycle for the
 * panels bound to it: creating, loading, importing, merging, uploading, archiving and deleting
 * projects, plus catalog, gallery and image repairs. Load is the central path. It winds down the
 * previous project, copies a network project's database to a local file and finds a password that
 * opens it, and connects the project. It then hands the slow steps to a background worker, which
 * sends UI work back through the project's MainDispatcher. Imports and merges run through
 * ProjectImporter and MergeManager and finish in callbacks that either open the project or return
 * to a list view. The CurrentFlowProject, CustomSettings and initingSubjects state is shared
 * between these paths, and several loops poll or clear that flag.
 */
namespace Flow.Controller.Project
{
    using System;
    using System.IO;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Threading;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data.SqlServerCe;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Security.Permissions;
    using System.Web.Script.Serialization;
    using System.Windows.Threading;
    using Flow.Controller.Edit.ImageAdjustments;
    using Flow.Lib;
    using Flow.Lib.Helpers;
    using Flow.Lib.Preferences;
    using Flow.Lib.Preferences.PreCaptureCheckList;
    using Flow.Lib.Preferences.ExportCheckList;
    using Flow.Schema;
    using Flow.Schema.LinqModel.DataContext;
    using Flow.View;
    using Flow.View.Project;
    using Flow.View.Dialogs;
    using Flow.Schema.LinqModel.DataContext.FlowMaster;
    using StructureMap;
    using NLog;
    using Flow.Lib.AsyncWorker;
    using Flow.Model.Sydevex.Catalog;
    using NetServ.Net.Json;
    using System.Net.Http;
    using System.Windows.Controls;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Linq;
    using Microsoft.Win32;
    using Image = System.Drawing.Image;
    using System.Collections.ObjectModel;

    /// <summary>
    /// FlowController builds one of these and passes itself in; the master data context is opened
    /// in the constructor. Change notices go out through NotifyPropertyChanged. Some of them use
    /// names that no property of this class carries, such as ProjectImportComplete,
    /// ProjectImportFailed and MergeComplete. Those notices act as signals that listeners match by
    /// name, not as property refreshes.
    /// </summary>
    public class ProjectController : INotifyPropertyChanged
    {
            private static readonly object locker = new object();

        private static Logger logger = LogManager.GetCurrentClassLogger();

        public bool specialBarCodeHandled;
        private MainProjectPanel _mainProjectPanel;
        private FlowMasterDataContext _flowMasterDataContext;
        private FlowProject _currentFlowProject;
        private FlowProject _newFlowProject;
        private ProjectTemplate _currentProjectTemplate;
        /// <summary>
        /// Cleared at the start of AttachProject and AttachProjectUncompressed.
        /// importer_ImportComplete sets it when it cannot clear the folder the import needs.
        /// AttachProject reads it for its return value right after the asynchronous import has
        /// started.
        /// </summary>
        public bool ImportErrors;
        private NotificationProgressInfo progressInfo;

        public ImageAdjustmentsController ImageAdjustmentsController { get; set; }

        public CustomSettings CustomSettings { get; set; }

        public PreCaptureCheckList PreCaptureCheckList { get; set; }
        public ExportCheckList ExportCheckList { get; set; }

        public List<string> AllLayouts { get; set; }
        public List<string> SelectedLayouts { get; set; }
        /// <summary>
        /// Load replaces this with a new empty list each time it gets past its missing-database
        /// check, so scans never carry over from one project to the next.
        /// </summary>
        public List<string> BarcodeScans { get; set; }

        /// <summary>
        /// These are public fields, not properties, so adding to them raises no notice on this
        /// class. UpdateServerIncoming raises change notices under these two names so that bindings
        /// read the collections again.
        /// </summary>
        public ObservableCollection<IncomingProjectFile> IncomingClientProjects = new ObservableCollection<IncomingProjectFile>();
        public ObservableCollection<IncomingProjectFile> IncomingClientProjectsQC = new ObservableCollection<IncomingProjectFile>();

        /// <summary>
        /// CreateOrderFormFields clears and refills this list, so its contents always match the
        /// last template name passed there.
        /// </summary>
        public FlowObservableCollection<OrderFormFieldLocal> OrderFormFieldsLocalList = new FlowObservableCollection<OrderFormFieldLocal>();

        /// <summary>
        /// Each read builds a new list, so a caller that edits the returned list changes nothing
        /// for the next reader.
        /// </summary>
        public List<string> GalleryShippingOptions
        {
            get
            {
                return new List<string>() { "pickup", "school", "home" };
            }
        }
        

        /// <summary>
        /// Status text for the bound UI. The AutoSYDEVEXIsOn setter rewrites it, so this starting text
        /// only shows until that setter first runs.
        /// </summary>
        private string _autoSYDEVEXStatus = "Server is Off";
        public string AutoSYDEVEXStatus
        {
            get { return _autoSYDEVEXStatus; }
            set
            {
                _autoSYDEVEXStatus = value;
                this.NotifyPropertyChanged("AutoSYDEVEXStatus");
            }
        }

        /// <summary>
        /// Backing text for AutoLTStatus. Like the SYDEVEX status, it keeps this starting text only
        /// until the AutoLTIsOn setter first runs.
        /// </summary>
        private string _autoLTStatus = "Server is Off";
        public string AutoLTStatus
        {
            get { return _autoLTStatus; }
            set
            {
                _autoLTStatus = value;
                this.NotifyPropertyChanged("AutoLTStatus");
            }
        }

        private bool _autoSYDEVEXIsOn { get; set; }
        public bool AutoSYDEVEXIsOn
        {
            get { return _autoSYDEVEXIsOn; }
            // The status text is updated before the notice for this property. Bindings on
            // AutoSYDEVEXStatus therefore refresh first.
            set
            {
                _autoSYDEVEXIsOn = value;
                if (_autoSYDEVEXIsOn)
                {
                    this.AutoSYDEVEXStatus = "Auto SYDEVEX Upload is On";
                }
                else
                {
                    this.AutoSYDEVEXStatus = "Auto SYDEVEX Upload is Off";
                }
                
                logger.Info("Server status changed: {0}", this.AutoSYDEVEXStatus);
                this.NotifyPropertyChanged("AutoSYDEVEXIsOn");
            }
        }

        private bool _autoLTIsOn { get; set; }
        /// <summary>
        /// Same pattern as AutoSYDEVEXIsOn, for LT uploads.
        /// </summary>
        public bool AutoLTIsOn
        {
            get { return _autoLTIsOn; }
            set
            {
                _autoLTIsOn = value;
                if (_autoLTIsOn)
                {
                    this.AutoLTStatus = "Auto LT Upload is On";
                }
                else
                {
                    this.AutoLTStatus = "Auto LT Upload is Off";
                }

                logger.Info("Server LT status changed: {0}", this.AutoLTStatus);
                this.NotifyPropertyChanged("AutoLTIsOn");
            }
        }

        private bool _flowServerIsOn { get; set; }
        /// <summary>
        /// Switching the server on locks the main menu, the preferences menu and the project menu,
        /// then shows the server panel. Switching it off unlocks the same three menus but leaves
        /// the current panel in place. The setter reaches the menus through _flowController, so it
        /// needs the constructor to have run. Merge completions read this flag to decide whether to
        /// unlock the menus again.
        /// </summary>
        public bool FlowServerIsOn
        {
            get { return _flowServerIsOn; }
            set
            {
                _flowServerIsOn = value;
                // The status text is written before the menus change and before the FlowServerIsOn
                // notice, so bindings on FlowServerStatus refresh first.
                if (_flowServerIsOn)
                {
                    this.FlowServerStatus = "Server is On";
                    _flowController.ApplicationPanel.MainMenuItems.IsEnabled = false;
                    _flowController.ApplicationPanel.PreferencesMenuItem.IsEnabled = false;
                    _flowController.ProjectController.MainProjectPanel.Project_menu_items.IsEnabled = false;
                    this.FlowController.FlowServerPanel();
                }
                else
                {
                    this.FlowServerStatus = "Server is Off";
                    _flowController.ApplicationPanel.MainMenuItems.IsEnabled = true;
                    _flowController.ApplicationPanel.PreferencesMenuItem.IsEnabled = true;
                    _flowController.ProjectController.MainProjectPanel.Project_menu_items.IsEnabled = true;
                }
                
                logger.Info("Server status changed: {0}", this.FlowServerStatus);
                this.NotifyPropertyChanged("FlowServerIsOn");
            }
        }

        /// <summary>
        /// Needs an open project. Otherwise it shows a message and returns without starting work.
        /// The update itself runs on a background worker whose completion handler does nothing, so
        /// progress and the final save happen inside the worker.
        /// </summary>
        public void MassUpdatePackageSummary()
        {
            if (this.FlowController.ProjectController.CurrentFlowProject == null)
            {
                FlowMessageBox fmb = new FlowMessageBox("Update Package Summary", "You must first load a project before you run this");
                fmb.CancelButtonVisible = false;
                fmb.ShowDialog();
                return;
            }

            FlowBackgroundWorkerManager.RunWorker(new DoWorkEventHandler(MassUpdatePackageSummary), new RunWorkerCompletedEventHandler(MassUpdatePackageSummary_Complete));
        }

        /// <summary>
        /// Waits for any subject initialization in progress to finish, then asks each subject to
        /// rebuild its package summary while a progress notice shows the current name. All changes
        /// are written by one SubmitChanges on the project context after the loop.
        /// </summary>
        private void MassUpdatePackageSummary(object sender, DoWorkEventArgs e)
        {
            // The subject count set here is the progress maximum. The bar steps once per subject,
            // so it reaches that count when the loop ends.
            int count = this.FlowController.ProjectController.CurrentFlowProject.SubjectList.Count;
            int count2 = 0;
            
            IShowsNotificationProgress progressNotification = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            NotificationProgressInfo progressInfo = new NotificationProgressInfo("Update Package Summary", "Updating Package Summary......", count2, count, 1);
            progressInfo.NotificationProgress = progressNotification;
            progressNotification.ShowNotification(progressInfo);

            int seconds = 0;
            string ellipses = ".";
            // Polls every three seconds while initingSubjects is set. initializeSubjectData clears
            // the flag when it ends, and Load clears it when it leaves a project.
            while (this.FlowController.ProjectController.CurrentFlowProject.initingSubjects)
            {
                ellipses += ".";
                progressInfo.Update("Waiting for subjects to initialize." + ellipses);
                seconds++;
                Thread.Sleep(3000);
                // After 240 polls of three seconds (720 seconds, twelve minutes) the flag is
                // cleared here, so the next check leaves the loop even when initialization has not
                // finished.
                if (seconds == 240)
                {
                    //cancel out of subject init
                    this.FlowController.ProjectController.CurrentFlowProject.initingSubjects = false;
                }
            }

            

            // Every subject in the list is visited, whether or not its orders changed. count2 only
            // tracks how many have been done.
            foreach (Subject subject in this.FlowController.ProjectController.CurrentFlowProject.SubjectList)
            {
                count2++;
                progressInfo.Update("Updating Package Summary for " + subject.FormalFullName);
                progressInfo.Step();
                subject.UpdatePackageSummary();
                
                
            }
            progressInfo.Update("Finished Updating Package Summary");
            progressInfo.ShowDoneButton();


            // Runs on the worker thread after the done button is shown. An exception here ends the
            // worker without a second notice.
            this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            
        }

        private void MassUpdatePackageSummary_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
        }


        /// <summary>
        /// Backed by _flowServerStatus, declared further down, which starts as "Server is Off".
        /// FlowServerIsOn writes this property on every change.
        /// </summary>
        public string FlowServerStatus
        {
            get { return _flowServerStatus; }
            set
            {
                _flowServerStatus = value;
                this.NotifyPropertyChanged("FlowServerStatus");
            }
        }

        /// <summary>
        /// Forces bindings on the two incoming-project collections to read them again. Their own
        /// change events only report adds and removes.
        /// </summary>
        public void UpdateServerIncoming()
        {
            NotifyPropertyChanged("IncomingClientProjects");
            NotifyPropertyChanged("IncomingClientProjectsQC");
        }


        private List<AllProjectSearchResult> _allProjectsSearchResults { get; set; }
        /// <summary>
        /// The getter never returns null. A null backing field is replaced by an empty list on
        /// first read. The setter raises no notice, so callers use UpdateAllProjectsSearchResults
        /// to refresh bound views.
        /// </summary>
        public List<AllProjectSearchResult> AllProjectsSearchResults
        {
            get
            {
                if (_allProjectsSearchResults == null)
                {
                    _allProjectsSearchResults = new List<AllProjectSearchResult>();
                }

                return _allProjectsSearchResults;
            }
            set
            {
                _allProjectsSearchResults = value;
            }
        }



        private SydevexCatalogContent _sydevexCatalog { get; set; }
        /// <summary>
        /// Lazily built catalog. The order of sources is: the first saved SYDEVEX catalog in the
        /// master database, then a catalog built from the project's lab catalog for PUD projects,
        /// then one built for DP2 projects. The result is cached until the field is reset, even if
        /// the current project changes.
        /// </summary>
        public SydevexCatalogContent SydevexCatalog
        {
            get
            {
                if (_sydevexCatalog == null)
                {
                    // The first stored row wins. Its JSON text is turned into the catalog object
                    // with JavaScriptSerializer, and the project-based builds below are then
                    // skipped.
                    SYDEVEXCatalog savedCatalog = FlowMasterDataContext.SYDEVEXCatalogs.FirstOrDefault();
                    if (savedCatalog != null)
                    {
                        JavaScriptSerializer jss = new JavaScriptSerializer();
                        _sydevexCatalog = jss.Deserialize<SydevexCatalogContent>(savedCatalog.JSON);
                    }
                }
                
                // The PUD build runs only when no stored catalog was found and the project has a
                // catalog. Product ids and maps come from each product's Map, and image nodes from
                // each node's ResourceURL.
                if (_sydevexCatalog == null && CurrentFlowProject != null && CurrentFlowProject.isPUD && CurrentFlowProject.FlowCatalog != null)
                {
                    NordaTiaCatalog cat = CurrentFlowProject.FlowCatalog.NordaTiaCatalog;

                    _sydevexCatalog = new SydevexCatalogContent();
                    _sydevexCatalog.content = new Flow.Model.Sydevex.Catalog.Catalog();
                    _sydevexCatalog.content.Name = cat.Label;
                    _sydevexCatalog.content.Filters = new List<Filter>();
                    _sydevexCatalog.content.OrderOptions = new List<OptionGroup>();
                    _sydevexCatalog.content.ImageOptions = new List<OptionGroup>();
                    _sydevexCatalog.content.Products = new List<Flow.Model.Sydevex.Catalog.Product>();
                    _sydevexCatalog.content.SchemaVersion = 1;

                    foreach (NordaTiaProduct prod in cat.NordaTiaProducts)
                    {
                        // The product is keyed by its Map here, so two catalog products with the
                        // same Map give two entries with the same key.
                        Flow.Model.Sydevex.Catalog.Product product = new Flow.Model.Sydevex.Catalog.Product(prod.Map, "0");
                        product.Description = prod.Label;
                        product.Map = prod.Map;
                        product.SKU = prod.SKU;
                        

                        product.ImageNodes = new List<ImageNode>();
                        foreach (NordaTiaProductNode node in prod.NordaTiaProductNodes)
                        {
                            product.ImageNodes.Add(new ImageNode(node.ResourceURL));
                        }
                        _sydevexCatalog.content.Products.Add(product);
                    }
                }

                // Checked after the PUD build. A project marked as both PUD and DP2 therefore gets
                // the PUD catalog, because the field is no longer null by this point.
                if (_sydevexCatalog == null && CurrentFlowProject != null && CurrentFlowProject.isDp2 && CurrentFlowProject.FlowCatalog != null)
                {
                    NordaTiaCatalog cat = CurrentFlowProject.FlowCatalog.NordaTiaCatalog;

                    _sydevexCatalog = new SydevexCatalogContent();
                    _sydevexCatalog.content = new Flow.Model.Sydevex.Catalog.Catalog();
                    _sydevexCatalog.content.Name = cat.Label;
                    _sydevexCatalog.content.Filters = new List<Filter>();
                    _sydevexCatalog.content.OrderOptions = new List<OptionGroup>();
                    _sydevexCatalog.content.ImageOptions = new List<OptionGroup>();
                    _sydevexCatalog.content.Products = new List<Flow.Model.Sydevex.Catalog.Product>();
                    _sydevexCatalog.content.SchemaVersion = 1;

                    foreach (NordaTiaProduct prod in cat.NordaTiaProducts)
                    {
                        // DP2 products and their image nodes are keyed by primary key numbers
                        // turned into text, not by Map or ResourceURL.
                        Flow.Model.Sydevex.Catalog.Product product = new Flow.Model.Sydevex.Catalog.Product(prod.PrimaryKey.ToString(), "0");
                        product.Description = prod.Label;
                        product.Map = prod.PrimaryKey.ToString();
                        product.SKU = prod.SKU;


                        product.ImageNodes = new List<ImageNode>();
                        foreach (NordaTiaProductNode node in prod.NordaTiaProductNodes)
                        {
                            product.ImageNodes.Add(new ImageNode(node.PrimaryKey.ToString()));
                        }
                        _sydevexCatalog.content.Products.Add(product);
                    }
                }

                // Can return null when there is no stored catalog and the project is neither PUD
                // nor DP2 or has no catalog. A null result is not cached, so the next read tries
                // all three sources again.
                return _sydevexCatalog;
            }
        }

        /// <summary>
        /// Swaps an order package for the current catalog's package with the same name and map. It
        /// keeps the image, green-screen background, quantity, dates and all online, shipping and
        /// SYDEVEX order fields. When no package matches, it only shows a warning, and the old package
        /// stays in place.
        /// </summary>
        internal void ReplacePackge(Subject subject, OrderPackage o)
        {
            // Every value the new package must keep is read before the old package is removed,
            // because the removal detaches it from the subject.
            string packageName = o.ProductPackageDesc;
            string map = o.ProductPackage.Map;
            string background = "";
            DateTime? oldOrderDate = o.AddDate;
            if (o.OrderProducts != null && o.OrderProducts.Count > 0)
            {
                // Only the first product's background is carried over. It is then written to every
                // product of the new package. With no products the value stays an empty string.
                background = o.OrderProducts[0].GreenScreenBackground;
            }
            int qty = o.Qty;

            // The lookup needs both the description and the map to match in the current project's
            // catalog. A renamed package or a changed map counts as missing.
            ProductPackage newPackage = this.FlowController.ProjectController.CurrentFlowProject.FlowCatalog.GetProductPackage(packageName, map);
            if (newPackage != null)
            {
                //get a valid image from the existing order
                SubjectImage si = o.FirstImage;
                // Falls back to the first image of the first product when the package itself
                // reports no image. If that is also missing, the overload without an image is used
                // below.
                if (si == null && o.OrderProducts != null && o.OrderProducts.Count > 0 && o.OrderProducts[0].OrderProductImages != null && o.OrderProducts[0].OrderProductImages.Count > 0)
                {
                    si = o.OrderProducts[0].OrderProductImages[0].SubjectImage;
                }

                OrderPackage newlyAddedOrderPackage = null;
                // The removal runs on the calling thread. The add and all field copies run inside
                // the synchronous Dispatcher.Invoke below, so they are finished before
                // DateModified and FlagForMerge are set.
                subject.RemoveOrderPackage(o);
                // Invoke blocks until the delegate has run on the main panel's UI thread, so
                // newlyAddedOrderPackage is set before this method goes on.
                MainProjectPanel.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (si != null)
                    {
                        newlyAddedOrderPackage = subject.AddOrderPackage(newPackage, si, o.IsOnlineOrder);
                    }
                    else
                    {
                        newlyAddedOrderPackage = subject.AddOrderPackage(newPackage, o.IsOnlineOrder);
                    }

                    // background starts as an empty string and never becomes null here, so this
                    // check always passes. When the old package had no products, the new products
                    // get an empty background.
                    if (background != null)
                    {
                        foreach (OrderProduct product in newlyAddedOrderPackage.OrderProducts)
                        {
                            product.GreenScreenBackground = background;
                        }
                    }

                    // The add date and quantity copied from the old package replace the values
                    // AddOrderPackage set, so the replacement keeps the original order date.
                    newlyAddedOrderPackage.AddDate = oldOrderDate;
                    newlyAddedOrderPackage.Qty = qty;

                    newlyAddedOrderPackage.IQOrderID = o.IQOrderID;
                    newlyAddedOrderPackage.IQOrderDate = o.IQOrderDate;
                    newlyAddedOrderPackage.IsOnlineOrder = o.IsOnlineOrder;
                    newlyAddedOrderPackage.WebOrderID = o.WebOrderID;
                    newlyAddedOrderPackage.WebOrderDate = o.WebOrderDate;


                    newlyAddedOrderPackage.WebOrderAuthorizationToken = o.WebOrderAuthorizationToken;
                    newlyAddedOrderPackage.ShipmentType = o.ShipmentType;
                    newlyAddedOrderPackage.ShippingAddress = o.ShippingAddress;
                    newlyAddedOrderPackage.ShippingCity = o.ShippingCity;
                    newlyAddedOrderPackage.ShippingCountry = o.ShippingCountry;
                    newlyAddedOrderPackage.ShippingFirstName = o.ShippingFirstName;
                    newlyAddedOrderPackage.ShippingLastName = o.ShippingLastName;
                    newlyAddedOrderPackage.ShippingState = o.ShippingState;
                    newlyAddedOrderPackage.ShippingZip = o.ShippingZip;

                    newlyAddedOrderPackage.SYDEVEXExternalOrderID = o.SYDEVEXExternalOrderID;
                    newlyAddedOrderPackage.SYDEVEXOrderID = o.SYDEVEXOrderID;
                }));
  
                // These run only when a replacement was found. When no package matches, the
                // subject is neither marked modified nor flagged.
                subject.DateModified = DateTime.Now;
                subject.FlagForMerge = true;
            }
            else
            {
                //missing package!
                MainProjectPanel.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    FlowMessageBox fmb = new FlowMessageBox("Missing Package", "The Following Package is missing from your catalog: " + packageName + "\n\nCorrect this package and run this utility again.");
                    fmb.CancelButtonVisible = false;
                    fmb.ShowDialog();
                }));
            }
        }

        /// <summary>
        /// Starting the event with an empty handler means NotifyPropertyChanged can raise it
        /// without checking for null, even when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { /* Do nothing */ };

        /// <summary>
        /// Builds the order form as a JSON text with the catalog name and one entry per package,
        /// each listing its products. The same package objects are returned through packages so the
        /// caller can work with them directly. An empty package list is written when the project
        /// has no catalog or no package list.
        /// </summary>
        internal string GetOrderFormData(out List<Control_ProductPackage> packages)
        {
            FlowCatalog flowCatalog = this.CurrentFlowProject.FlowCatalog;
            packages = new List<Control_ProductPackage>();
            List<Control_FlowCatalogOption> options = new List<Control_FlowCatalogOption>();
            if (flowCatalog != null && flowCatalog.ProductPackageList != null)
            {
                foreach (ProductPackage productPackage in flowCatalog.ProductPackageList)
                {
                    if (productPackage.ProductPackageGuid == new Guid("00000000000000000000000000000000"))
                    {
                        productPackage.ProductPackageGuid = Guid.NewGuid();
                    }

                    // Control_ProductPackage copies the catalog values. The edits below change
                    // only this copy and leave the catalog package alone.
                    Control_ProductPackage cpp = new Control_ProductPackage(productPackage, flowCatalog);
                    // The price goes out in cents. For example, 12.99 becomes 1299.
                    cpp.Price = (int)(cpp.Price * 100);
                    // SKU and Map fill each other when one of them is empty. For example, an empty
                    // SKU and a Map of "P12" give SKU "P12". When both are empty, both stay empty.
                    if (string.IsNullOrEmpty(cpp.SKU) && !string.IsNullOrEmpty(cpp.Map))
                    {
                        cpp.SKU = cpp.Map;
                    }
                    if (!string.IsNullOrEmpty(cpp.SKU) && string.IsNullOrEmpty(cpp.Map))
                    {
                        cpp.Map = cpp.SKU;
                    }
                    packages.Add(cpp);
                    cpp.PackageProducts = new List<PackageProduct>();
                    // Each composition becomes one product line with its quantity. Product name,
                    // SKU and Map come from the linked lab product, so a composition without one
                    // fails here.
                    foreach (ProductPackageComposition comp in productPackage.ProductPackageCompositionList)
                    {
                        PackageProduct pp = new PackageProduct();
                        pp.ProductName = comp.NordaTiaProduct.Label;
                        // The lab product id is the default. A SYDEVEX id on the composition replaces
                        // it.
                        pp.ProductCatalogId = comp.NordaTiaProductID.ToString();
                        if (!string.IsNullOrEmpty(comp.PLICID))
                        {
                            pp.ProductCatalogId = comp.PLICID;
                        }
                        pp.Qty = comp.Quantity;
                        pp.SKU = comp.NordaTiaProduct.SKU;
                        pp.Map = comp.NordaTiaProduct.Map;
                        // The PUD and DP2 overrides run in that order. A project flagged as both
                        // ends with the DP2 primary key as SKU and Map.
                        if (this.CurrentFlowProject.isPUD)
                        {
                            pp.SKU = comp.NordaTiaProduct.Map;
                            pp.Map = comp.NordaTiaProduct.Map;
                        }
                        if (this.CurrentFlowProject.isDp2)
                        {
                            pp.SKU = comp.NordaTiaProduct.PrimaryKey.ToString();
                            pp.Map = comp.NordaTiaProduct.PrimaryKey.ToString();
                        }

                        // Repeats the package-level rule at product level. For example, a DP2
                        // primary key of 42 gives both SKU and Map "42", so nothing is left to
                        // fill.
                        if (string.IsNullOrEmpty(pp.SKU) && !string.IsNullOrEmpty(pp.Map))
                        {
                            pp.SKU = pp.Map;
                        }
                        if (!string.IsNullOrEmpty(pp.SKU) && string.IsNullOrEmpty(pp.Map))
                        {
                            pp.Map = pp.SKU;
                        }
                        cpp.PackageProducts.Add(pp);
                    }
                }

                foreach (FlowCatalogOption catOption in flowCatalog.FlowCatalogOptions)
                {
                    if (options.Count(fco =>
                    {
                        Guid guid = fco.FlowCatalogOptionGuid;
                        Guid? flowCatalogOptionGuid = catOption.FlowCatalogOptionGuid;
                        if (!flowCatalogOptionGuid.HasValue)
                        {
                            return false;
                        }

                        return guid == flowCatalogOptionGuid.GetValueOrDefault();

                    }) == 0)
                    {
                        Control_FlowCatalogOption co = new Control_FlowCatalogOption(catOption);
                        options.Add(co);
                    }
                }
            }

            // The name goes in as a JSON string, so a quote in the catalog description stays
            // text. A project without a catalog gets an empty name.
            string orderForm = "{ \"Name\": " + new JavaScriptSerializer().Serialize(flowCatalog == null ? "" : flowCatalog.FlowCatalogDesc) + ", \"Packages\":" + new JavaScriptSerializer().Serialize(packages) + "}";
            // The replacement works on the whole JSON text. Every occurrence of the old name
            // changes, including the property names the serializer wrote for each product.
            orderForm = orderForm.Replace("NordaTiaProductPk", "LabProductID");

            return orderForm;
        }

        /// <summary>
        /// Hands the file to the subject, which returns the name the image will carry. The file is
        /// then moved into the project's image folder under that name. The result is found again by
        /// its full path, so it is null when no subject image has that exact path.
        /// </summary>
        internal SubjectImage AssignImage(Subject s, string newImagePath)
        {
            string vendorImageId = "";
            logger.Info("About to assign Image" + newImagePath);
            string imageFilename = new FileInfo(newImagePath).Name;
            // The value returned by the subject becomes the file name in the image folder. The
            // original file name only goes into the subject's own assignment.
            vendorImageId = s.AssignImage(imageFilename, FlowMasterDataContext.LoginID);

            string newImageFilePath = Path.Combine(_flowController.ProjectController.CurrentFlowProject.ImageDirPath, vendorImageId);

            FlowController.ProjectController.MoveFile(newImagePath, newImageFilePath);
            // The comparison is an exact string match on the full path built above.
            SubjectImage currentSubjectImage = s.SubjectImages.FirstOrDefault(si => { return si.ImagePathFullRes == newImageFilePath; });
            this.FlowController.ApplicationPanel.UpdateSYDEVEXImageNumbersInCapture(false);

            return currentSubjectImage;
        }

        /// <summary>
        /// Every change notice in this class passes through here with the name as a plain string,
        /// so a misspelled name refreshes nothing.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// The AttachProject methods replace this with the controller they are given, so later
        /// calls use the most recent one.
        /// </summary>
        private FlowController _flowController { get; set; }

        public FlowController FlowController
        {
            get { return this._flowController; }
        }

        public bool IsProjectLoaded
        {
            get { return (this.CurrentFlowProject != null); }
        }

        /// <summary>
        /// The project's flag is a nullable bool. Only a stored true counts, so null and false both
        /// give false, as does having no open project.
        /// </summary>
        public bool IsNetworkProject
        {
            get
            {
                if (this.CurrentFlowProject != null)
                {
                    if (this.CurrentFlowProject.IsNetworkProject == true)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        

        /// <summary>
        /// True only while a project is open and its data context says the network copy needs
        /// updating. The worker started by Load and QuickLoad clears that flag before it pushes the
        /// project.
        /// </summary>
        public bool NetworkProjectNeedsUpdate
        {
            get
            {
                if (CurrentFlowProject != null && CurrentFlowProject.FlowProjectDataContext.UpdateNetworkProject)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Load, MoveFile callers and ReplacePackge send UI work to this panel's Dispatcher, so it
        /// must be set before those run.
        /// </summary>
        internal MainProjectPanel MainProjectPanel
        {
            get { return _mainProjectPanel; }
            set { _mainProjectPanel = value; }
        }
        public FlowMasterDataContext FlowMasterDataContext { get { return this._flowMasterDataContext; } }

        /// <summary>
        /// Rebuilds the order form fields for one template from the master database, sorted by
        /// SortOrder. The list is cleared first, so a template with no fields leaves it empty.
        /// </summary>
        public void CreateOrderFormFields(string projectTemplateName)
        {
            this.OrderFormFieldsLocalList.Clear();
            foreach (OrderFormField field in this.FlowMasterDataContext.OrderFormFields.Where(o => o.ProjectTemplateName == projectTemplateName).OrderBy(o => o.SortOrder))
            {
                OrderFormFieldLocal local = new OrderFormFieldLocal();
                local.FieldID = field.FieldID;
                local.ConfigFileID = field.ConfigFileID;
                local.FieldName = field.FieldName;
                local.FieldType = field.FieldType;
                local.FieldValue = field.FieldValue;
                local.IsRequired = field.IsRequired;
                local.SortOrder = field.SortOrder;

                // Fields of type 3 start with no selection. Every other type starts with its
                // stored value already selected.
                if (field.FieldType == 3)
                {
                    local.SelectedValue = "";
                }
                else
                {
                    local.SelectedValue = field.FieldValue;
                }

                this.OrderFormFieldsLocalList.Add(local);
            }
        }



        /// <summary>
        /// The private setter logs the change and raises only IsProjectLoaded. Load raises
        /// CurrentFlowProject itself once the project has finished loading, so bindings on the
        /// project refresh with a complete project.
        /// </summary>
        public FlowProject CurrentFlowProject
        {
            get
            {
                return this._currentFlowProject;
            }

            private set
            {
                this._currentFlowProject = value;

                //log
                if (value == null)
                {
                    logger.Info("Current project changed and is now null");
                }
                else
                {
                    logger.Info("Current project changed: name='{0}' guid='{1}'", value.FlowProjectName, value.FlowProjectGuid);
                }

                this.NotifyPropertyChanged("IsProjectLoaded");
            }
        }

        /// <summary>
        /// Each read queries the project's gallery table again. With more than one row, the first
        /// one returned is used.
        /// </summary>
        public ProjectGallery CurrentFlowProjectGallery
        {
            get
            {
                if (this.CurrentFlowProject != null && this.CurrentFlowProject.FlowProjectDataContext.ProjectGalleries.Any())
                {
                    return this.CurrentFlowProject.FlowProjectDataContext.ProjectGalleries.FirstOrDefault();
                }
                return null;
            }
        }

        /// <summary>
        /// Like CurrentFlowProjectGallery, but it reads the online gallery table and uses First
        /// after the Any check.
        /// </summary>
        public OnlineGallery CurrentFlowOnlineGallery
        {
            get
            {
                if (this.CurrentFlowProject != null && this.CurrentFlowProject.FlowProjectDataContext.OnlineGalleries.Any())
                {
                    return this.CurrentFlowProject.FlowProjectDataContext.OnlineGalleries.First();
                }
                return null;
            }
        }


        /// <summary>
        /// The getter re-queries on every read, so raising the notice is all that is needed for
        /// bound views to pick up a changed gallery.
        /// </summary>
        public void UpdateCurrentFlowOnlineGallery()
        {
            logger.Info("Current flow project gallery updated");
            this.NotifyPropertyChanged("CurrentFlowOnlineGallery");
        }

        public void UpdateCurrentFlowProjectGallery()
        {
            logger.Info("Current flow project gallery updated");
            this.NotifyPropertyChanged("CurrentFlowProjectGallery");
        }

        /// <summary>
        /// Holds the project that the new-project panels are filling in. Load and
        /// PrepareServerProject set it back to null when another project is opened.
        /// </summary>
        public FlowProject NewFlowProject
        {
            get
            {
                return this._newFlowProject;
            }

            set
            {
                this._newFlowProject = value;
            }
        }

        /// <summary>
        /// Setting the same template again does nothing, so no log entry and no notice. A null
        /// template raises the notice but logs nothing.
        /// </summary>
        public ProjectTemplate CurrentProjectTemplate
        {
            get
            {
                return this._currentProjectTemplate;
            }
            set
            {
                if (this._currentProjectTemplate != value)
                {
                    this._currentProjectTemplate = value;

                    //log
                    if (this._currentProjectTemplate != null)
                    {
                        logger.Info("Current project template changed: id='{0}' desc='{1}' guid='{2}'", value.ProjectTemplateID, value.ProjectTemplateDesc, value.ProjectTemplateGuid);
                    }

                    this.NotifyPropertyChanged("CurrentProjectTemplate");
                }
            }
        }

        /// <summary>
        /// Backing value for FlowServerStatus. FlowServerIsOn replaces it on every change.
        /// </summary>
        private string _flowServerStatus = "Server is Off";
        #region events
        /// <summary>
        /// This event is raised when we request for the Capture Panel to Open
        /// </summary>
        public event EventHandler OpenCaptureInvoked = (a, b) => { return; };


        #endregion

        /// <summary>
        /// The order matters. The master database file is checked and upgraded before any context
        /// opens it, and the upgrade engine is disposed before FlowMasterDataContext makes its own
        /// connection to the same file.
        /// </summary>
        public ProjectController(FlowController flowController)
        {
            logger.Info("setting local _flowController");
            try
            {
                this._flowController = flowController;

            }
            catch (Exception e)
            {
                logger.Info("ERROR: " + e.Message);
            }

            

            // This engine is used only for the version check and the possible upgrade in
            // BackupSDF35.
            SqlCeEngine engine = new SqlCeEngine(@"Data Source=" + this.FlowController.FlowMasterFile + ";Max Database Size=1024;");
            BackupSDF35(engine, this.FlowController.FlowMasterFile);
            engine.Dispose();
            #region attach flowmasterdatabase


            logger.Info("Starting FlowMasterDataContext connection: " + this.FlowController.FlowMasterFile);
            // The connection string matches the one used for the upgrade, so the context opens the
            // file in its upgraded form.
            this._flowMasterDataContext = new FlowMasterDataContext(new System.Data.SqlServerCe.SqlCeConnection(@"Data Source=" + this.FlowController.FlowMasterFile + ";Max Database Size=1024;"));
            #endregion attach flowmasterdatabase
        }

        /// <summary>
        /// Files older than the 4.0 format are copied once into BackupSDF35 under the app data
        /// folder and then upgraded in place. Upgrade errors are swallowed. A 4.0 file is left
        /// alone. DetermineVersion throws for an unknown header, and that exception reaches the
        /// caller.
        /// </summary>
        public void BackupSDF35(SqlCeEngine engine, string dbPath)
        {
            // The comparison relies on the enum's declared order: SQLCE20 through SQLCE40 have the
            // values 0 to 3, so every older format is less than SQLCE40.
            if(DetermineVersion(dbPath) < SQLCEVersion.SQLCE40)
            {
                string backupDir = Path.Combine(FlowContext.FlowAppDataDirPath, "BackupSDF35");
                if (!Directory.Exists(backupDir))
                {
                    Directory.CreateDirectory(backupDir);
                }

                string backupPath = Path.Combine(backupDir, new FileInfo(dbPath).Name);
                // A backup that already exists under the same file name is kept, so the copy taken
                // before the first upgrade is never overwritten.
                if (!File.Exists(backupPath))
                {
                    File.Copy(dbPath, backupPath);
                }

                // The upgrade works on the file named in the engine's connection string. Any
                // failure is dropped, so the caller goes on with the file in whatever state it was
                // left.
                try
                {
                    engine.Upgrade();
                }
                catch
                {
                    //don't throw
                }
            }
        }

        /// <summary>
        /// Declared from oldest to newest so that comparisons with &lt; and &gt; follow the format
        /// order.
        /// </summary>
        private enum SQLCEVersion
        {
            SQLCE20, SQLCE30, SQLCE35, SQLCE40
        }

        /// <summary>
        /// Reads the database header to find its format. A 32-bit value read from a fixed offset is
        /// looked up in the table below. A value the table does not know throws.
        /// </summary>
        private static SQLCEVersion DetermineVersion(string filename)
        {

            var mapping = new Dictionary<int, SQLCEVersion>()
              {
                {0x73616261, SQLCEVersion.SQLCE20},
                {0x002DD714, SQLCEVersion.SQLCE30},
                {0x00357B9D, SQLCEVersion.SQLCE35},
                {0x003D0900, SQLCEVersion.SQLCE40}
              };

            int versionLONGWORD = 0;
            try
            {
                // FileMode.Open with no FileAccess asks for read and write access, so a read-only
                // or locked file throws here instead of being read.
                using (var file = new FileStream(filename, FileMode.Open))
                {
                    // The SQL Server Compact stand-in keeps its databases as SQLite files, which are always the current format.
                    var header = new byte[15];
                    if (file.Read(header, 0, 15) == 15 && System.Text.Encoding.ASCII.GetString(header) == "SQLite format 3")
                        return SQLCEVersion.SQLCE40;
                    // BinaryReader reads the four bytes at offset 16 as a little-endian Int32.
                    // Disposing the reader also closes the file stream.
                    file.Seek(16, SeekOrigin.Begin);
                    using (var reader = new BinaryReader(file))
                    {
                        versionLONGWORD = reader.ReadInt32();
                    }
                }
            }
            catch
            {
                throw;
            }

            // Only the four values in the table are accepted. Any other header reaches the throw
            // below.
            if (mapping.ContainsKey(versionLONGWORD))
                return mapping[versionLONGWORD];


            throw new ApplicationException("Unable to determine database file version");
        }

        /// <summary>
        /// Called by Load on every project open. It reads the checklist and custom settings XML
        /// files from the CustomSettings folder and writes a default settings file when none can be
        /// read. It then copies the settings into the master preferences, deletes removed layouts,
        /// and sets the SYDEVEX sync state.
        /// </summary>
        public void LoadCustomSettings()
        {
            var prefsFolder = Path.Combine(FlowContext.FlowAppDataDirPath, "CustomSettings");
            var customSettingsPath = Path.Combine(prefsFolder, "CustomSettings.xml");

            if (!Directory.Exists(prefsFolder))
            {
                Directory.CreateDirectory(prefsFolder);
            }

            var precapturePath = Path.Combine(prefsFolder, "PreCaptureCheckList.xml");
            // A missing checklist file leaves the property with its previous value, which is null
            // before the first successful read.
            if (File.Exists(precapturePath))
            {
                using (FileStream fs = File.OpenRead(precapturePath))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(PreCaptureCheckList));
                    this.PreCaptureCheckList = deserializer.Deserialize(fs) as PreCaptureCheckList;
                }
            }

            var exportPath = Path.Combine(prefsFolder, "ExportCheckList.xml");
            if (File.Exists(exportPath))
            {
                using (FileStream fs = File.OpenRead(exportPath))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(ExportCheckList));
                    this.ExportCheckList = deserializer.Deserialize(fs) as ExportCheckList;
                }
            }

            // A file that exists but fails to parse throws out of this method. It does not fall
            // through to the defaults below.
            if (File.Exists(customSettingsPath))
            {
                using (FileStream fs = File.OpenRead(customSettingsPath))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(CustomSettings));
                    this.CustomSettings = deserializer.Deserialize(fs) as CustomSettings;
                    CustomSettings.Initialize();
                }
            }

            // Also covers a file that parsed to something that is not CustomSettings, because the
            // as cast gives null. In either case a default file is written over the old one.
            if (CustomSettings == null)
            {
                CustomSettings = new CustomSettings();
                CustomSettings.Initialize();
                XmlSerializer serializer = new XmlSerializer(typeof(CustomSettings));
                using (StreamWriter writer = new StreamWriter(customSettingsPath))
                {
                    serializer.Serialize(writer, CustomSettings);
                }
            }

            // These two flags only switch preferences on. A false setting leaves the stored
            // preference as it was.
            if (CustomSettings.UseSubjectExcludeFlag)
            {
                this.FlowMasterDataContext.PreferenceManager.Capture.UseExcludeSubjectFlag = true;
            }

            if (CustomSettings.Force8x10Crop)
            {
                this.FlowMasterDataContext.PreferenceManager.Capture.ForcedCrop = "8x10 | 10x8";
            }

            // Layout files named in the list are deleted from the layouts folder on every load, so
            // a layout copied back in is removed again the next time a project opens.
            if (CustomSettings.RemovedLayouts.Count > 0)
            {
                foreach (string removedLayout in CustomSettings.RemovedLayouts)
                {
                    var path = Path.Combine(FlowContext.FlowLayoutsDirPath, removedLayout);
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
            }

            this.FlowMasterDataContext.PreferenceManager.Application.TurnOffLabOrderUploader = CustomSettings.TurnOffLabOrderUploader == true ? true : false;
            this.FlowMasterDataContext.PreferenceManager.Application.ShowSydevexSync = CustomSettings.ShowSydevexSync == true ? true : false;
            this.FlowMasterDataContext.PreferenceManager.Application.EnableExportValidation = CustomSettings.EnableExportValidation == true ? true : false;

            // doAutoSYDEVEXSync follows the SYDEVEX match check on every load.
            if (!SydevexController.IsSydevexMatchUser(this.FlowController))
            {
                this.FlowController.doAutoSYDEVEXSync = false;
            }
            else
            {
                this.FlowController.doAutoSYDEVEXSync = true;
            }

            // Auto SYDEVEX sync overrides the settings file: the uploader stays on and the SYDEVEX sync
            // control is shown.
            if (this.FlowController.doAutoSYDEVEXSync)
            {
                FlowMasterDataContext.PreferenceManager.Application.TurnOffLabOrderUploader = false;
                FlowMasterDataContext.PreferenceManager.Application.ShowSydevexSync = true;
            }
        }

        private void FlowProjectDataContext_UpdateNetworkProjectNeeded(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged("NetworkProjectNeedsUpdate");
        }

        /// <summary>
        /// The event starts with a handler that does nothing, so raising it needs no null check,
        /// even when no panel has subscribed.
        /// </summary>
        public void OpenCapture()
        {
            OpenCaptureInvoked(this, new EventArgs());
        }

        /// <summary>
        /// Creates an unsaved blank project with green screen off and shows the new-project panel.
        /// GenerateProject later saves it. AddSYDEVEXProject and AddLTProject below do the same but
        /// open their own panels.
        /// </summary>
        public void CreateNewProject()
        {
            logger.Info("Creating new blank project object");
            this.NewFlowProject = new FlowProject();
            this.NewFlowProject.IsGreenScreen = false;
            this._mainProjectPanel.ShowNewProjectPanel();
        }

        /// <summary>
        /// Same setup as CreateNewProject, but it opens the SYDEVEX add panel.
        /// </summary>
        public void AddSYDEVEXProject()
        {
            logger.Info("Adding SYDEVEX Project Panel");
            this.NewFlowProject = new FlowProject();
            this.NewFlowProject.IsGreenScreen = false;
            this._mainProjectPanel.ShowAddSYDEVEXProjectPanel();
        }

        public void AddLTProject()
        {
            logger.Info("Adding LT Project Panel");
            this.NewFlowProject = new FlowProject();
            this.NewFlowProject.IsGreenScreen = false;
            this._mainProjectPanel.ShowAddLTProjectPanel();
        }


        public void OpenBluePrintManager()
        {
            this._mainProjectPanel.ShowBluePrintManager();
        }

        public void OpenSearchAllProjects()
        {
            this._mainProjectPanel.ShowSearchAllProjects();
        }

        /// <summary>
        /// The panel opens at once for the project that is already open. Any other project is
        /// loaded first, and the panel opens when its subject data has loaded. Load raises that
        /// event from its background work, so the handler attached just after Load still catches
        /// it.
        /// </summary>
        public void EditProjectPreferences(FlowProject flowProject)
        {
            if (this.CurrentFlowProject == flowProject)
            {
                this._mainProjectPanel.ShowEditProjectPanel();
            }
            else
            {
                this.Load(flowProject);
                if (flowProject.FlowProjectDataContext != null)
                {
                    // The handler is attached only when Load left a data context on the project.
                    // If Load returned early, for example because the database file is missing,
                    // the panel never opens.
                    flowProject.FlowProjectDataContext.SubjectDataLoaded += (a, b) =>
                    {
                        this._mainProjectPanel.ShowEditProjectPanel();
                        if (this.CurrentFlowProject.ProblemLoadingSubjectData)
                        {
                            string message = "There was a problem loading some Subject Data in this project.\n\nYou may have some subjects that are missing required field data.";

                            FlowMessageBox fmb = new FlowMessageBox("Warning", message);
                            logger.Warn(message);
                            fmb.CancelButtonVisible = false;
                            fmb.ShowDialog();
                        }
                    };
                }
            }
        }

        /// <summary>
        /// With a project open, the export panel is shown first for that project, not for upload.
        /// The import panel is always shown after it.
        /// </summary>
        public void ImportProject(string tabName = "")
        {
            if (this.CurrentFlowProject != null)
            {
                this._mainProjectPanel.ShowProjectExportPanel(this.CurrentFlowProject, false);
            }
            this._mainProjectPanel.ShowProjectImportPanel(tabName);
        }

        public void ExportProject(FlowProject flowProject, bool forUpload, string tabName = "")
        {
            this._mainProjectPanel.ShowProjectExportPanel(flowProject, forUpload, tabName);
        }

        public void SubmitOrders(FlowProject flowProject)
        {
            this._mainProjectPanel.ShowOrderPanel(flowProject);
        }

        public void SubmitOnlineOrderData(FlowProject flowProject)
        {
            this._mainProjectPanel.ShowOnlineOrderPanel(flowProject);
        }

        public void SubmitOnlineOrders(FlowProject flowProject)
        {
            this._mainProjectPanel.ShowOnlineOrdersPanel(flowProject);
        }

        public void ViewRemoteImageServiceStatus(FlowProject flowProject)
        {
            this._mainProjectPanel.ShowRemoteImageServiceStatus(flowProject);
        }

        public void ViewSYDEVEXPanel(FlowProject flowProject)
        {
            this._mainProjectPanel.ShowSYDEVEXPanel(flowProject);
        }

        /// <summary>
        /// Triggers and image options are refreshed before the editor opens, so it shows the
        /// template's current rules.
        /// </summary>
        public void EditProjectTemplate(ProjectTemplate projectTemplate)
        {
            this.CurrentProjectTemplate = projectTemplate;
            this.CurrentProjectTemplate.UpdateProjectTemplateTriggers();
            this.CurrentProjectTemplate.UpdateImageOptions();
            this._mainProjectPanel.ShowEditProjectTemplatePanel();
        }

        /// <summary>
        /// The new template gets a fresh Guid but is not saved. SaveProjectTemplate adds it to the
        /// master list and submits it.
        /// </summary>
        public void CreateNewProjectTemplate()
        {
            this.CurrentProjectTemplate = new ProjectTemplate(this.FlowMasterDataContext);
            this.CurrentProjectTemplate.ProjectTemplateGuid = Guid.NewGuid();
            this._mainProjectPanel.ShowEditProjectTemplatePanel();
        }

        public void CreateNewFlowCatalog()
        {
            this._mainProjectPanel.ShowFlowCatalogEditor();
        }

        public void ImportNordaTiaCatalogs()
        {
            this._mainProjectPanel.ShowImportNordaTiaCatalogs();
        }

        /// <summary>
        /// The steps run in a fixed order: the master record, then the project and image folders,
        /// then the database copied from the template, then initialization from the template.
        /// Initialization runs last, after the record, folders and database file exist.
        /// </summary>
        public void GenerateProject(FlowProject newFlowProject, ProjectTemplate projectTemplate)
        {
            System.Threading.Thread.Sleep(1000);
            logger.Info("BEGIN generating new FlowProject record: name='{0}' guid='{1}'", newFlowProject.FlowProjectName, newFlowProject.FlowProjectGuid);
            this._flowMasterDataContext.SaveProject(newFlowProject, projectTemplate);
            logger.Info("a");
            IOUtil.CreateDirectory(newFlowProject.DirPath, true);
            IOUtil.CreateDirectory(newFlowProject.ImageDirPath, true);
            logger.Info("b");
            CreateProjectFiles(newFlowProject);
            logger.Info("c");
            // Runs on the new project object that was saved above. It does not connect it as the
            // current project.
            newFlowProject.InitializeProjectFromTemplate(projectTemplate);
            logger.Info("DONE generating new FlowProject record: name='{0}' guid='{1}'", newFlowProject.FlowProjectName, newFlowProject.FlowProjectGuid);
        }

        /// <summary>
        /// FileInfo.CopyTo without an overwrite flag throws when a file already exists at
        /// LocalDBPath, so a project cannot be generated over an old database.
        /// </summary>
        public void CreateProjectFiles(FlowProject newFlowProject)
        {
            FileInfo sourceFileInfo = new FileInfo(Path.Combine(FlowContext.FlowConfigDirPath, "FlowProjectTemplate.sdf"));
            sourceFileInfo.CopyTo(newFlowProject.LocalDBPath);
        }

        /// <summary>
        /// Attach project located on network share
        /// </summary>
        /// <param name="networkProjectFolder"></param>
        /// <returns></returns>
        public FlowProject AttachNetworkProject(DirectoryInfo networkProjectFolder)
        {
            logger.Info("Attaching network project: directory='{0}'", networkProjectFolder.ToString());

            // First throws when the folder holds no .sdf file. With several, the first one
            // returned by GetFiles is used.
            FileInfo file = networkProjectFolder.GetFiles().First(fn => fn.Extension == ".sdf");
            String projectLoc = file.FullName;

            // The local copy keeps the network file's name, so two network projects with the same
            // database name share one local path.
            String projectDBPath = Path.Combine(this.FlowMasterDataContext.PreferenceManager.Application.ProjectsDirectory, file.Name);
            FileCopy(file.FullName, projectDBPath, true);

            FileIOPermission permission = new FileIOPermission(FileIOPermissionAccess.Read, projectLoc);
            permission.Demand();

            // This upgrade runs on the project template file, not on the copy just made.
            SqlCeEngine engine = new SqlCeEngine(@"Data Source=" + FlowContext.FlowProjectTemplateFilePath + ";Max Database Size=1024;");
            BackupSDF35(engine, FlowContext.FlowProjectTemplateFilePath);

            // The second argument marks the attached project as a network project, which Load and
            // QuickLoad then treat with their copy-to-local path.
            return this._flowMasterDataContext.AttachProject(projectDBPath, true);
        }

        /// <summary>
        /// Looks for catalog exports in the FlowCatalogs folder and asks the user about each
        /// complete set. An accepted set is loaded into the master database, its files are moved to
        /// Done, and the master copy is checked. Nothing happens when the master has no lab
        /// catalogs.
        /// </summary>
        internal void LoadFlowCatalogs()
        {
            if(this.FlowMasterDataContext.NordaTiaCatalogList == null || this.FlowMasterDataContext.NordaTiaCatalogList.Count == 0)
            {
                return;
            }

            string flowCatalogDirPath = Path.Combine(FlowContext.FlowAppDataDirPath, "FlowCatalogs");

            string doneDir = Path.Combine(flowCatalogDirPath, "Done");

            foreach (string xmlpath in Directory.GetFiles(flowCatalogDirPath))
            {
                if (xmlpath.EndsWith("catalog.xml"))
                {
                    string catalogPath = xmlpath;
                    // Sibling names come from replacing "catalog" in the full path. For example,
                    // "studiocatalog.xml" gives "studiooptions.xml", "studiopackages.xml" and
                    // "studiocomps.xml". Replace is case-sensitive, so the "Catalogs" in the
                    // FlowCatalogs folder name is not touched.
                    string optionsPath = xmlpath.Replace("catalog", "options");
                    string packagesPath = xmlpath.Replace("catalog", "packages");
                    string compsPath = xmlpath.Replace("catalog", "comps");

                    // All four files must exist. An incomplete set is skipped without a message
                    // and is checked again on the next call.
                    if (File.Exists(catalogPath) && File.Exists(optionsPath) && File.Exists(packagesPath) && File.Exists(compsPath))
                    {
                        XmlSerializer deserializer = new XmlSerializer(typeof(Control_FlowCatalog));
                        XmlReader reader = XmlReader.Create(catalogPath);
                        Control_FlowCatalog catalog = (Control_FlowCatalog)deserializer.Deserialize(reader);
                        reader.Close();

                        deserializer = new XmlSerializer(typeof(List<Control_FlowCatalogOption>));
                        reader = XmlReader.Create(optionsPath);
                        List<Control_FlowCatalogOption> options = (List<Control_FlowCatalogOption>)deserializer.Deserialize(reader);
                        reader.Close();

                        deserializer = new XmlSerializer(typeof(List<Control_ProductPackage>));
                        reader = XmlReader.Create(packagesPath);
                        List<Control_ProductPackage> packages = (List<Control_ProductPackage>)deserializer.Deserialize(reader);
                        reader.Close();

                        deserializer = new XmlSerializer(typeof(List<Control_ProductPackageComposition>));
                        reader = XmlReader.Create(compsPath);
                        List<Control_ProductPackageComposition> compositions = (List<Control_ProductPackageComposition>)deserializer.Deserialize(reader);
                        reader.Close();

                        // Only a Yes answer (true) imports. No or a closed dialog leaves the files
                        // in place, so the same catalog is offered again next time.
                        FlowMessageBox fmb = new FlowMessageBox("New Studio Catalog Found", "Do you want to install the following catalog? " + catalog.FlowCatalogDesc);
                        bool? autoFix = fmb.ShowDialog();

                        if (autoFix == true)
                        {
                            // A set whose lab catalog key already exists in the master is loaded
                            // against that catalog as is.
                            if (this.FlowMasterDataContext.NordaTiaCatalogList.Any(iqc => iqc.PrimaryKey == catalog.NordaTiaCatalogPk))
                            {
                                logger.Info("Found existing Catalog For: " + catalog.NordaTiaCatalogPk.ToString());
                                this.FlowMasterDataContext.LoadControlCatalog(catalog, null, null, options, packages, compositions);    
                            }else if(this.FlowMasterDataContext.NordaTiaCatalogList.Count > 0)
                            {
                                try
                                {
                                    logger.Info("Importing new catalog for: " + catalog.NordaTiaCatalogPk.ToString());
                                    // A set with an unknown key is pointed at the first lab
                                    // catalog in the master before loading, so its packages attach
                                    // to a catalog that exists.
                                    catalog.NordaTiaCatalogPk = this.FlowMasterDataContext.NordaTiaCatalogList.FirstOrDefault().PrimaryKey;
                                    this.FlowMasterDataContext.LoadControlCatalog(catalog, null, null, options, packages, compositions);  
                                }
                                catch(Exception e)
                                {
                                    logger.Error("ERROR loading catalogs: " + e.Message);
                                    // A load failure stops the whole scan. The failed set's files
                                    // stay in the folder, and later sets wait for the next call.
                                    break;
                                }
                            }

                            

                            // Moving the four files into Done is what stops the same set being
                            // offered again. Older copies with the same names are deleted first,
                            // because File.Move fails when the target exists.
                            if (!Directory.Exists(doneDir))
                            {
                                Directory.CreateDirectory(doneDir);
                            }
                            string catalogDonePath = Path.Combine(doneDir, Path.GetFileName(catalogPath));
                            string optionsDonePath = Path.Combine(doneDir, Path.GetFileName(optionsPath));
                            string packagesDonePath = Path.Combine(doneDir, Path.GetFileName(packagesPath));
                            string compsDonePath = Path.Combine(doneDir, Path.GetFileName(compsPath));

                            if (File.Exists(catalogDonePath))
                            {
                                File.Delete(catalogDonePath);
                            }
                            if (File.Exists(optionsDonePath))
                            {
                                File.Delete(optionsDonePath);
                            }
                            if (File.Exists(packagesDonePath))
                            {
                                File.Delete(packagesDonePath);
                            }
                            if (File.Exists(compsDonePath))
                            {
                                File.Delete(compsDonePath);
                            }

                            File.Move(catalogPath, catalogDonePath);
                            File.Move(optionsPath, optionsDonePath);
                            File.Move(packagesPath, packagesDonePath);
                            File.Move(compsPath, compsDonePath);

                            // The loaded catalog is looked up again by its Guid. A set that was
                            // loaded under a different Guid is not checked.
                            FlowCatalog fc = this.FlowMasterDataContext.FlowCatalogs.FirstOrDefault(c => c.FlowCatalogGuid == catalog.FlowCatalogGuid);
                            if (fc != null)
                            {
                                RepairFlowCatalogIssuesInMaster(fc);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only PUD or SYDEVEX setups are checked. No change is made to the flag in the loop, so the
        /// save below never runs.
        /// </summary>
        private void RepairFlowCatalogIssuesInMaster(FlowCatalog cat)
        {
            if (this.FlowMasterDataContext.IsPUDConfiguration || this.FlowMasterDataContext.IsSYDEVEXConfiguration)
            {
                bool somethingsNotRight = false;

                foreach (ProductPackage pkg in cat.ProductPackages)
                {
                    foreach (ProductPackageComposition comp in pkg.ProductPackageCompositions)
                    {
                        if (comp.DisplayLabel != comp.NordaTiaProduct.Label)
                        {
                        }
                    }
                }

                if (somethingsNotRight)
                {
                    this.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous import of an archive. The application panel is disabled here, and
        /// importer_ImportComplete enables it again. The filter on the open project's subjects is
        /// cleared first, so that list shows everything.
        /// </summary>
        public bool AttachProject(string archiveFilePath,  bool openAfterImport, FlowController flowController, bool forceBlankUpdating)
        {
            this.ImportErrors = false;
            logger.Info("Importing Flow project PAF: archiveFilePath='{0}' openAfterImport={1}", archiveFilePath, openAfterImport.ToString());


            if (this.CurrentFlowProject != null && this.CurrentFlowProject.SubjectList != null)
            {
                CurrentFlowProject.SubjectList.ClearFilter();
            }
            // Disabling the panel blocks other work until the import ends. Each return path in the
            // completion handler enables it again, apart from a failed folder move.
            this._flowController.ApplicationPanel.IsEnabled = false;

            var guid = Guid.NewGuid().ToString();
            this._flowController = flowController;
            ProjectImporter importer = new ProjectImporter(this._flowController, this, this.FlowMasterDataContext);
            
            importer.ImportCompelete += new ProjectImporter.ImportCompleteDelegate(importer_ImportComplete);
            // BeginAsyncAttachProject starts the import and returns. The completion handler runs
            // later.
            importer.BeginAsyncAttachProject(archiveFilePath, openAfterImport, forceBlankUpdating);

            // Read as soon as the import has been started. It is true here only if something set
            // it before BeginAsyncAttachProject returned.
            if (this.ImportErrors)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same flow as AttachProject, for an unpacked project folder. It returns nothing, so
        /// callers learn the outcome only from the completion notices.
        /// </summary>
        public void AttachProjectUncompressed(string sourceDirectory, bool openAfterImport, FlowController flowController, bool forceBlankUpdating)
        {
            this.ImportErrors = false;
            logger.Info("Importing uncompressed Flow project folder: sourceDirectory='{0}' openAfterImport={1}", sourceDirectory, openAfterImport.ToString());

            if (this.CurrentFlowProject != null && this.CurrentFlowProject.SubjectList != null)
            {
                CurrentFlowProject.SubjectList.ClearFilter();
            }

            this._flowController.ApplicationPanel.IsEnabled = false;

            var guid = Guid.NewGuid().ToString();
            this._flowController = flowController;
            ProjectImporter importer = new ProjectImporter(this._flowController, this, this.FlowMasterDataContext);
            importer.ImportCompelete += new ProjectImporter.ImportCompleteDelegate(importer_ImportComplete);
            importer.BeginAsyncAttachProjectUncompressed(sourceDirectory, openAfterImport, forceBlankUpdating);
        }

        /// <summary>
        /// Finishes an import. It picks the database, moves the temporary folder to a folder named
        /// after the database, attaches the project, resets its SYDEVEX flags, and either opens it or
        /// returns to the project list. Every path that returns enables the application panel
        /// again, except when the folder move fails three times.
        /// </summary>
        private void importer_ImportComplete(ProjectImporter importer)
        {
            logger.Info("Completing project import");
            FileInfo dbFile = null;
            try
            {
                // One database file is used as is. With several, the first whose name is exactly
                // 40 characters long is chosen. When none matches, FileInfo gets null and throws.
                // So does an empty or missing list, and both land in the catch below.
                if (importer.SourceDatabaseFiles.Count() == 1)
                {
                    dbFile = new FileInfo(importer.SourceDatabaseFiles[0]);
                }
                else
                {
                    // Path.GetFileName includes the extension, so the 40 characters count the
                    // extension too.
                    dbFile = new FileInfo(importer.SourceDatabaseFiles.FirstOrDefault(f => { return Path.GetFileName(f).Length == 40; }));
                }
            }
            catch
            {
                // The failure notice goes out before the completion notice, so listeners waiting
                // for completion can tell that the import failed.
                NotifyPropertyChanged("ProjectImportFailed");
                this.NotifyPropertyChanged("ProjectImportComplete");
                logger.Error("{0} - {1}", "Error", "no database found");
                _flowController.ApplicationPanel.IsEnabled = true;
                return;
            }


            // The folder and database names come from the chosen file. For example, "abc.paf"
            // gives "abc.sdf" and the project name "abc". A temp path of "C:\Imports\tmp42" with
            // TempID "tmp42" becomes "C:\Imports\abc". Every occurrence of TempID in the path is
            // replaced.
            String desiredDBName = dbFile.Name.Replace(".paf", ".sdf");
            string projName = desiredDBName.Remove(desiredDBName.LastIndexOf('.'));
            string desiredProjectDir = importer.TempPath.Replace(importer.TempID, projName);
            
            // An older folder with the same name is removed first, because Directory.Move fails
            // when the target already exists.
            if (Directory.Exists(desiredProjectDir))
            {
                try
                {
                    Directory.Delete(desiredProjectDir, true);
                }
                catch
                {
                    FlowMessageBox fmb = new FlowMessageBox("Unable to Import", "There was an error creating the directory needed for importing, please restart flow and try to import again");
                    logger.Error("{0} - {1}", fmb.Title, fmb.txtMessage);
                    fmb.CancelButtonVisible = false;
                    fmb.ShowDialog();
                    this.ImportErrors = true;
                    _flowController.ApplicationPanel.IsEnabled = true;
                    return;
                }
            }

            //now wait a bit for the temp files to unlock
            bool keepTrying = true;
            int fs = 0;
            // Tries the move up to three times with no pause between tries. The third failure
            // rethrows out of the handler.
            while (keepTrying)
            {
                fs++;
                try
                {
                    Directory.Move(importer.TempPath, desiredProjectDir);
                    keepTrying = false;
                }
                catch (Exception e)
                {
                    if (fs == 3)
                    {
                        keepTrying = false;
                        throw e;
                    }
                }
            }

            var databaseFilepath = Path.Combine(desiredProjectDir, desiredDBName);

            // false attaches it as a local project, unlike AttachNetworkProject. The returned
            // project is not current yet.
            FlowProject detachedProj = this._flowMasterDataContext.AttachProject(databaseFilepath, false);
            // Writes the imported project's subject and image counts to its master record. It uses
            // the current project's connection when one is open.
            this.UpdatedSavedSubjectCount(detachedProj);

            detachedProj.Connect(this._flowMasterDataContext);

            // The warning appears only when the import reported a catalog problem and the
            // installation is not basic. The import goes on either way.
            if(detachedProj.ProblemImportingFlowCatalog && this.FlowMasterDataContext.PreferenceManager.Application.IsNotBasic)
            {
                FlowMessageBox fmb = new FlowMessageBox("Warning", "The project you are importing contains a catalog that does not match current Flow settings.\n" +
                    "Please check this catalog before further use of this project!\n");
                fmb.CancelButtonVisible = false;
                fmb.ShowDialog();
            }

            foreach (Subject s in detachedProj.FlowProjectDataContext.Subjects)
            {
                // Subjects with no SYDEVEX id have ReSydevex cleared, so they are not treated as needing
                // another SYDEVEX sync.
                if(String.IsNullOrEmpty(s.SydevexSubjectID))
                {
                    s.ReSydevex = false;
                }
            }

            // Opening goes through Load with version sync off, then to Capture once the subject
            // data has loaded. The problem warning is raised there because subject data is not
            // ready before that event.
            if (importer.OpenAfterImport)
            {
                this._flowController.ProjectController.Load(detachedProj, false);

                detachedProj.FlowProjectDataContext.SubjectDataLoaded += (a, b) =>
                {
                    this._flowController.Capture();
                    if (this.CurrentFlowProject.ProblemLoadingSubjectData)
                    {
                        FlowMessageBox fmb = new FlowMessageBox("Warning", "There was a problem loading some Subject Data in this project.\n\nYou may have some subjects that are missing required field data.");
                        fmb.CancelButtonVisible = false;
                        fmb.ShowDialog();
                    }
                };
            }
            else
            {
                // Without opening, the user goes back to the project list.
                this._flowController.Project();
            }

            FlowMasterDataContext.RefreshOrgList();

            // The panel is enabled, and the completion notice raised, only after the open or
            // return above has started.
            this._flowController.ApplicationPanel.IsEnabled = true;
            this.NotifyPropertyChanged("ProjectImportComplete");
            logger.Info("Project import complete");
            this.FlowController.FixFlowCatalogIssues();
        }

        /// <summary>
        /// Merges an archive or database into an open root project through MergeManager. Menus stay
        /// locked while it runs, and the completion handler reloads the root project or returns to
        /// a list view. An .sdf source is first opened with each known password and upgraded when
        /// it is old.
        /// </summary>
        internal void MergeProject(string archiveFilePath, FlowProject rootProject, bool openAfterImport, FlowController flowController, bool allowFlaggedSubjectMerge, bool forceBlankUpdating, bool DataOnlyMerge = false)
        {
            if (archiveFilePath.EndsWith(".sdf"))
            {
                //lets check the version of the file they gave us
                string password = FlowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword;
                string secureConnectionString = "";

                List<string> passes = new List<string>();
                // The stored password holds several passwords separated by ",,", and an empty one
                // is added last. For example, "a,,b" gives "a", "b" and "". The first that opens
                // the file is kept.
                passes.AddRange(password.Split(new[] { ",," }, StringSplitOptions.None));
                passes.Add(""); //1.0 and 1.1 scenario

                // When no password opens the file, the loop ends with the connection string
                // holding the last try, the empty password.
                foreach (string pass in passes)
                {
                    try
                    {
                        secureConnectionString = @"Data Source=" + archiveFilePath + ";Max Database Size=1024;File Mode = 'Read Write';Password = " + pass + @";";
                        using (SqlCeConnection cn = new SqlCeConnection(secureConnectionString))
                        {
                            cn.Open();
                            cn.Close();
                        }
                        break;
                    }
                    catch
                    {

                    }
                }

                // The upgrade engine uses the connection string found above, so it can open a
                // protected file.
                SqlCeEngine engine = new SqlCeEngine(secureConnectionString);
                BackupSDF35(engine, archiveFilePath);
                engine.Dispose();
                
            }

            // Merge work is sent to this dispatcher. Without one, the dispatcher of the thread
            // that called this method is used.
            if (rootProject.MainDispatcher == null)
            {
                rootProject.MainDispatcher = Dispatcher.CurrentDispatcher;
            }
            logger.Info("Merging Flow project PAF: archiveFilePath='{0}' openAfterImport={1}", archiveFilePath, openAfterImport.ToString());
            // All three menus stay disabled until the completion handler. It enables them again
            // only when the Flow server is off.
            this._flowController.ApplicationPanel.MainMenuItems.IsEnabled = false;
            this._flowController.ApplicationPanel.PreferencesMenuItem.IsEnabled = false;
            this._flowController.ProjectController.MainProjectPanel.Project_menu_items.IsEnabled = false;
            if(FlowController.EditController != null)
            {
                this.FlowController.EditController.ClearDataGridColumns();
            }
            if (this.CurrentFlowProject != null && this.CurrentFlowProject.SubjectList != null)
            {
                CurrentFlowProject.SubjectList.ClearFilter();
            }

            // Each merge gets its own manager and progress notice. This method keeps no reference
            // to the manager after it returns.
            MergeManager manager = new MergeManager();
            manager.AllowFlaggedSubjectMerge = allowFlaggedSubjectMerge;
            manager.ArchiveFilePath = archiveFilePath;
            manager.RootProject = rootProject;
            manager.FlowMasterDataContext = this.FlowMasterDataContext;
            manager.forceBlankUpdating = forceBlankUpdating;
            manager.DataOnlyMerge = DataOnlyMerge;
            manager.ProgressInfo = new NotificationProgressInfo("Merge project", "Initializing...");
            manager.ProgressInfo.NotificationProgress = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            // Runs when the merge ends. It raises MergeComplete, waits one second, and closes the
            // current project. It then reopens the root project or returns to the server panel or
            // project list, and catalog issues are fixed last.
            manager.MergeCompleted += new EventHandler((a, b) =>
            {
                this.NotifyPropertyChanged("MergeComplete");

                Thread.Sleep(1000);
                // The current project is cleared before the reopen, so the root project is always
                // loaded fresh with its merged data.
                this.CurrentFlowProject = null;
                logger.Info("Done merging project: archiveFilePath='{0}' openAfterImport={1}", archiveFilePath, openAfterImport.ToString());

                // Reopening passes version sync and reload as true, so Load does not stop early.
                // Capture opens once the subject data has loaded.
                if (openAfterImport)
                {
                    if (this.CurrentFlowProject != null && rootProject.FlowProjectGuid == this.CurrentFlowProject.FlowProjectGuid)
                    {
                        flowController.Capture();
                    }
                    else
                    {
                        this.Load(rootProject, true, true);
                        this.CurrentFlowProject.FlowProjectDataContext.SubjectDataLoaded += (c, d) =>
                        {
                            flowController.Capture();
                        };
                    }
                }
                else
                {
                    // Without reopening, a Flow server goes back to the server panel and any other
                    // installation goes to the project list.
                    if(FlowMasterDataContext.PreferenceManager.Application.IsFlowServer)
                    {
                        flowController.FlowServerPanel();
                    }
                    else
                    {
                        flowController.Project();
                    }
                }
                // With the server on, the menus stay locked and no message appears, since the
                // server runs unattended.
                if(!FlowServerIsOn)
                {
                    this._flowController.ApplicationPanel.MainMenuItems.IsEnabled = true;
                    this._flowController.ApplicationPanel.PreferencesMenuItem.IsEnabled = true;
                    this._flowController.ProjectController.MainProjectPanel.Project_menu_items.IsEnabled = true;
                    FlowMessageBox fmb = new FlowMessageBox("Merge Complete", "Done Merging");
                    fmb.CancelButtonVisible = false;
                    fmb.ShowDialog();
                }
                this.FlowController.FixFlowCatalogIssues();
            });
            try
            {
                
                // Before merging, the project template, then the root project's database, are
                // upgraded if they are old, each with its own engine.
                SqlCeEngine engine = new SqlCeEngine(@"Data Source=" + FlowContext.FlowProjectTemplateFilePath + ";Max Database Size=1024;");
                BackupSDF35(engine, FlowContext.FlowProjectTemplateFilePath);
                engine.Dispose();

                
                //lets check the version of the file they gave us
                string password = FlowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword;
                string secureConnectionString = "";

                List<string> passes = new List<string>();
                passes.AddRange(password.Split(new[] { ",," }, StringSplitOptions.None));
                passes.Add(""); //1.0 and 1.1 scenario

                // Same password search as above, this time on the root project's database, so the
                // upgrade engine can open it.
                foreach (string pass in passes)
                {
                    try
                    {
                        secureConnectionString = @"Data Source=" + manager.RootProject.DatabasePath + ";Max Database Size=1024;File Mode = 'Read Write';Password = " + pass + @";";
                        using (SqlCeConnection cn = new SqlCeConnection(secureConnectionString))
                        {
                            cn.Open();
                            cn.Close();
                        }
                        break;
                    }
                    catch
                    {

                    }
                }

                {
                    //YOU MUST BACKUP HERE!!
                    SqlCeEngine engine2 = new SqlCeEngine(secureConnectionString);
                    BackupSDF35(engine2, manager.RootProject.DatabasePath);
                    engine2.Dispose();

                    // The merge itself runs only after the root database has been backed up and
                    // upgraded.
                    manager.Merge();
                }
            }
            catch (Exception e)
            {
                // Any failure, from the upgrades or the merge, gets one more merge attempt after
                // eight seconds. The upgrades are not repeated.
                System.Threading.Thread.Sleep(8000);
                try
                {
                    manager.Merge();
                }
                catch
                {
                    // After the second failure the progress notice shows a possible corruption
                    // message, the application panel is enabled, and the first exception is
                    // rethrown.
                    manager.ProgressInfo.Complete("Database might be corrupt");
                    _flowController.ApplicationPanel.IsEnabled = true;
                    throw e;
                }
            }

            
        }

        /// <summary>
        /// Same as MergeProject but reads from an unpacked folder. It has no .sdf pre-check and no
        /// upgrade steps before merging. forceBlankUpdating and DataOnlyMerge are not set on the
        /// manager.
        /// </summary>
        internal void MergeProjectUncompressed(string sourceDirectory, FlowProject rootProject, bool openAfterImport, FlowController flowController, bool allowFlaggedSubjectMerge, bool forceBlankUpdating)
        {
            if (rootProject.MainDispatcher == null)
            {
                rootProject.MainDispatcher = Dispatcher.CurrentDispatcher;
            }
            logger.Info("Merging uncompressed Flow project folder: sourceDirectory='{0}' openAfterImport={1}", sourceDirectory, openAfterImport.ToString());
            this._flowController.ApplicationPanel.MainMenuItems.IsEnabled = false;
            this._flowController.ApplicationPanel.PreferencesMenuItem.IsEnabled = false;
            this._flowController.ProjectController.MainProjectPanel.Project_menu_items.IsEnabled = false;
            if (FlowController.EditController != null)
            {
                this.FlowController.EditController.ClearDataGridColumns();
            }

            if (this.CurrentFlowProject != null && this.CurrentFlowProject.SubjectList != null)
            {
                CurrentFlowProject.SubjectList.ClearFilter();
            }

            MergeManager manager = new MergeManager();
            manager.AllowFlaggedSubjectMerge = allowFlaggedSubjectMerge;
            manager.SourceDirectory = sourceDirectory;
            manager.RootProject = rootProject;
            manager.FlowMasterDataContext = this.FlowMasterDataContext;
            manager.ProgressInfo = new NotificationProgressInfo("Merge project", "Initializing...");
            manager.ProgressInfo.NotificationProgress = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            // Here the project is cleared before MergeComplete is raised, the reverse of
            // MergeProject. Exceptions inside the handler are swallowed.
            manager.MergeCompleted += new EventHandler((a, b) =>
            {
                try
                {
                    Thread.Sleep(1000);
                    this.CurrentFlowProject = null;
                    this.NotifyPropertyChanged("MergeComplete");
                    logger.Info("Done merging uncompressed project folder: sourceDirectory='{0}' openAfterImport={1}", sourceDirectory, openAfterImport.ToString());

                    if (openAfterImport)
                    {
                        // Load and the panel switch are sent through the root project's
                        // dispatcher, so they run on the thread that owns that dispatcher.
                        rootProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            this.Load(rootProject, true, true);
                            this.CurrentFlowProject.FlowProjectDataContext.SubjectDataLoaded += (c, d) =>
                                    {
                                        flowController.Capture();
                                    };
                        }));
                    }
                    else
                    {
                        rootProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            if (FlowMasterDataContext.PreferenceManager.Application.IsFlowServer)
                            {
                                flowController.FlowServerPanel();
                            }
                            else
                            {
                                flowController.Project();
                            }
                        }));
                    }
                    if (!FlowServerIsOn)
                    {
                        this._flowController.ApplicationPanel.MainMenuItems.IsEnabled = true;
                        this._flowController.ApplicationPanel.PreferencesMenuItem.IsEnabled = true;
                        this._flowController.ProjectController.MainProjectPanel.Project_menu_items.IsEnabled = true;
                        FlowMessageBox fmb = new FlowMessageBox("Merge Complete", "Done Merging");
                        fmb.CancelButtonVisible = false;
                        fmb.ShowDialog();
                    }
                }
                catch(Exception)
                {
                    //maybe its disposed, ignore everything
                }
            });

            // The same single retry after eight seconds as in MergeProject, and the same rethrow
            // of the first error.
            try
            {
                manager.Merge();
            }
            catch (Exception e)
            {
                System.Threading.Thread.Sleep(8000);
                try
                {
                    manager.Merge();
                }
                catch
                {
                    manager.ProgressInfo.Complete("Database might be corrupt");
                    _flowController.ApplicationPanel.IsEnabled = true;
                    throw e;
                }
            }
        }

        /// <summary>
        /// Begins an async project upload operation
        /// </summary>
        public void UploadProject(FlowProject flowProject, bool withDetach, bool withReducedImages, string reducedSize, bool isNewProject, string selectedExportPath = null)
        {
            // forceUpload and the comments collect the user's answers to each check below and go
            // to ProjectUploader. Any Cancel along the way returns without uploading.
            bool forceUpload = false;
            string forceUploadComments = "";
            // The Salesforce job check runs only for an existing project and only when an access
            // token is stored.
            if (!string.IsNullOrEmpty(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceAccessToken) && !isNewProject)
            {
                SalesForceController sfController = new SalesForceController();
                // All six Salesforce settings must be set. If any is empty, the user sees an error
                // and the upload stops.
                if (string.IsNullOrEmpty(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceURL)
                    || string.IsNullOrEmpty(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceUsername)
                    || string.IsNullOrEmpty(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForcePassword)
                    || string.IsNullOrEmpty(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceAccessToken)
                    || string.IsNullOrEmpty(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceClientKey)
                    || string.IsNullOrEmpty(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceClientSecret))
                {
                    FlowMessageBox fmbException = new FlowMessageBox("Error", "Salesforce Settings are incomplete.");
                    fmbException.ShowDialog();
                    return;
                }

                // The photographer numbers come from the open project, not from flowProject. The
                // two are the same only when the project being uploaded is the open one.
                List<string> allPhotographerNumbers = this.CurrentFlowProject.FlowProjectDataContext.ImageSourceList;
                try
                {
                    clsSalesforceLoginResponse login = sfController.Login(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceURL
                        , this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceClientKey
                        , this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceClientSecret
                        , this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceUsername
                        , this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForcePassword
                        , this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SalesForceAccessToken);
                    string accesToken = login.access_token;
                    string url = login.instance_url;
                    // The job is looked up by the open project's name with the token and instance
                    // address from the login.
                    clsSalesforceGetJobResponse job = sfController.GetJobInfo_LTPD(this.CurrentFlowProject.FlowProjectName, url, accesToken);
                    // A missing job may be uploaded anyway. A Yes asks for a reason that goes into
                    // the comments, but forceUpload stays false.
                    if(job == null)
                    {
                        FlowMessageBox fmbJob = new FlowMessageBox("Unable to locate Job in Salesforce", "We were unable to locate the job info in Salesforce, would you like to continue?");
                        fmbJob.buttonCancel.Content = "Cancel";
                        fmbJob.buttonOkay.Content = "Yes";
                        bool? userInput = fmbJob.ShowDialog();

                        if (userInput == true)
                        {
                            FlowMessageBox fmb = new FlowMessageBox("Unable to locate Job in Salesforce", "Please let us know why this Job is not in Salesforce:");
                            fmb.CancelButtonVisible = false;
                            fmb.buttonOkay.Content = "Continue";
                            fmb.txtUserMessage.Visibility = Visibility.Visible;
                            fmb.ShowDialog();

                            // The reason is added as its own line, so later comments follow it.
                            forceUploadComments = forceUploadComments + fmb.txtUserMessage.Text + "\n";
                        }
                        else
                        {
                            //Otherwise abort Upload
                            return;
                        }
                    }
                    else
                    {
                        string missingPhotographerNumbers = "";
                        string unrecognizedPhotographerNumbers = "";
                        // The numbers are compared in both directions, ignoring case. For example,
                        // with "P1" and "P2" on the job and "p1" and "P3" in the project, "P2" is
                        // missing and "P3" is unrecognized. Job entries with no number are never
                        // matched.
                        foreach (Photographer photographer in job.photographer)
                        {
                            if (!allPhotographerNumbers.Any(ph => photographer.PhotographerNumber != null && ph.ToLower() == photographer.PhotographerNumber.ToLower()))
                            {
                                missingPhotographerNumbers += photographer.PhotographerNumber + ", ";
                            }
                        }
                        // Removes the trailing separator. For example, "P2, " becomes "P2".
                        missingPhotographerNumbers = missingPhotographerNumbers.Trim().Trim(',').Trim().Trim(',');
                        foreach (string p in allPhotographerNumbers)
                        {
                            if (!job.photographer.Any(ph => { return ph.PhotographerNumber != null && ph.PhotographerNumber.ToLower() == p.ToLower(); }))
                            {
                                unrecognizedPhotographerNumbers += p + ", ";
                            }
                        }
                        unrecognizedPhotographerNumbers = unrecognizedPhotographerNumbers.Trim().Trim(',').Trim();

                        
                        // Any difference needs confirmation. A Yes sets forceUpload and asks for a
                        // reason.
                        if (missingPhotographerNumbers.Length > 0 || unrecognizedPhotographerNumbers.Length > 0)
                        {
                            string photoInfo = "\n";

                            if (missingPhotographerNumbers.Length > 0)
                            {
                                photoInfo = photoInfo + "The following photographer numbers were not found in this project: " + missingPhotographerNumbers + "\n\n";
                            }
                            if (unrecognizedPhotographerNumbers.Length > 0)
                            {
                                photoInfo = photoInfo + "The following photographer numbers are in this project but not recognized: " + unrecognizedPhotographerNumbers + "\n\n";
                            }

                            FlowMessageBox fmb = new FlowMessageBox("Photographer number missing or unrecognized", photoInfo + "Would you like to continue to upload this project anyway?");

                            fmb.buttonCancel.Content = "Cancel";
                            fmb.buttonOkay.Content = "Yes, Continue";

                            bool? userInput = fmb.ShowDialog();

                            if (userInput == true)
                            {
                                // This reason is added after any reason given for a missing job.
                                forceUpload = true;
                                FlowMessageBox fmb2 = new FlowMessageBox("Photographer number missing or unrecognized", photoInfo + "Please let us know why there was a discrepancy with photographer numbers:");
                                fmb2.CancelButtonVisible = false;
                                fmb2.buttonOkay.Content = "Continue";
                                fmb2.txtUserMessage.Visibility = Visibility.Visible;
                                fmb2.ShowDialog();

                                forceUploadComments = forceUploadComments + fmb2.txtUserMessage.Text + "\n";
                            }
                            else
                            {
                                //abort upload
                                return;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception from the login through the photographer prompts ends up here
                    // and stops the upload with this message.
                    FlowMessageBox fmbException = new FlowMessageBox("Unable to Connect to SalesForce", "Unable to Connect to SalesForce, Check your internet connection and try again.");
                    fmbException.CancelButtonVisible = false;
                    fmbException.ShowDialog();
                    return;
                }
            }


            // The archive name is the project's file-safe name with ".paf", unless an export path
            // was chosen, in which case that path's file name is used.
            string fileName = flowProject.FileSafeProjectName + ".paf";
            if (!string.IsNullOrEmpty(selectedExportPath))
            {
                fileName = Path.GetFileName(selectedExportPath);
            }

            // The group approval and existing-upload checks run only when an S3 access key is
            // stored.
            if (!string.IsNullOrEmpty(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.S3AccessKey))
            {
                if (FlowMasterDataContext.PreferenceManager.Application.ApproveGroups)
                {
                    // Unapproved groups block only projects with more than five images. For
                    // example, five images with an unapproved group upload with no prompt.
                    if (CurrentFlowProject.GroupList.Any(g => { return g.IsApproved == false; }) && CurrentFlowProject.ImageList.Count > 5)
                    {
                        FlowMessageBox fmb2 = new FlowMessageBox("Groups Not Approved", "Please let us know why groups were not approved in the comments below:");
                        fmb2.CancelButtonVisible = true;
                        fmb2.buttonCancel.Content = "Cancel";
                        fmb2.buttonOkay.Content = "Continue";
                        fmb2.txtUserMessage.Visibility = Visibility.Visible;
                        bool? userInput = fmb2.ShowDialog();
                        // Only an explicit false cancels. Any other answer continues with the
                        // reason added.
                        if (userInput == false)
                        {
                            return;
                        }
                        forceUploadComments = forceUploadComments + "Groups Not Approved: " + fmb2.txtUserMessage.Text + "\n";
                    }
                }

                // This uploader is used only to ask whether the archive name is already stored.
                // The upload itself goes through ProjectUploader.
                LabOrderUploader lou = new LabOrderUploader(this.FlowController, null);
                // An archive already on the server needs an explicit Replace. That sets
                // forceUpload and adds a reason to the comments.
                if (lou.S3ExistsFile(fileName, isNewProject))
                {
                    FlowMessageBox fmb = new FlowMessageBox("Job Already Uploaded", "This Job has already been uploaded, would you like to replace it?");

                    fmb.buttonCancel.Content = "Cancel";
                    fmb.buttonOkay.Content = "Replace";

                    bool? userInput = fmb.ShowDialog();

                    if (userInput == true)
                    {
                        forceUpload = true;
                        FlowMessageBox fmb2 = new FlowMessageBox("Job Already Uploaded", "Please let us know why you need to reupload this Job in the comments below:");
                        fmb2.CancelButtonVisible = false;
                        fmb2.buttonOkay.Content = "Continue";
                        fmb2.txtUserMessage.Visibility = Visibility.Visible;
                        fmb2.ShowDialog();
                        forceUploadComments = forceUploadComments + "Reuploading Job: " + fmb2.txtUserMessage.Text + "\n";
                    }
                    else
                    {
                        //abort upload
                        return;
                    }
                }
            }

            // Every answer collected above goes to the uploader, which runs in the background with
            // the main panel's dispatcher for its UI work.
            ProjectUploader uploader = new ProjectUploader(this.FlowController, this._flowMasterDataContext, flowProject, withDetach, withReducedImages, this._mainProjectPanel.Dispatcher, reducedSize, selectedExportPath, isNewProject, forceUpload, forceUploadComments);
            uploader.BeginAsyncUploadProject();
        }

        /// <summary>
        /// Single throws when no project, or more than one, has this id, so callers must pass an id
        /// that exists.
        /// </summary>
        public void Load(int flowProjectID)
        {
            this.Load(this._flowMasterDataContext.FlowProjects.Single(p => p.FlowProjectID == flowProjectID));
        }

        public void Load(Guid flowProjectGuid)
        {
            this.Load(this._flowMasterDataContext.FlowProjects.Single(p => p.FlowProjectGuid == flowProjectGuid));
        }

        /// <summary>
        /// The short overloads load with version sync on and reload off. A second Load of the open
        /// project therefore stops early.
        /// </summary>
        public void Load(FlowProject flowProject)
        {
            this.Load(flowProject, true);
        }

        public void Load(FlowProject flowProject, bool performVersionSynch)
        {
            this.Load(flowProject, performVersionSynch, false);
        }

        /// <summary>
        /// Holds the background loop that pushes a network project back to its server every fifteen
        /// minutes. Load and QuickLoad replace it on every network project open.
        /// </summary>
        public FlowBackgroundWorker networkProjectUpdater { get; set; }
     
        /// <summary>
        /// Saves the open project locally and drops a copy of its database into the project's
        /// "incoming" folder on the server. The name is "&lt;ticks&gt;_&lt;session
        /// id&gt;_&lt;machine&gt;.sdf". When the copy has the same length as the local file, every
        /// subject's merge flag is cleared and saved.
        /// </summary>
        public void UpdateNetworkParent()
        {
            this.CurrentFlowProject.PrepareForExport();
            this.CurrentFlowProject.FlowProjectDataContext.SubmitChangesLocal();

            // Tick counts grow with the clock, so later drops sort after earlier ones by name.
            string ticks = DateTime.Now.Ticks.ToString();
            String incomingDir = Path.Combine(CurrentFlowProject.DirPath, "incoming");
            if (!Directory.Exists(incomingDir))
            {
                Directory.CreateDirectory(incomingDir);
            }

            // Only earlier drops from this session, matched by "_<session id>_" in the name, are
            // deleted. Drops from other sessions stay.
            foreach (string file in Directory.GetFiles(incomingDir).Where(s => { return Path.GetFileName(s).Contains("_" + FlowController.FlowSessionID + "_"); }))
            {
                File.Delete(Path.Combine(incomingDir, file));
            }

            // The third argument to File.Copy overwrites a file with the same name.
            string uploadPath = Path.Combine(incomingDir, ticks + "_" + FlowController.FlowSessionID + "_" + System.Environment.MachineName + ".sdf");

                File.Copy(CurrentFlowProject.LocalDBPath, uploadPath, true);
            FileIOPermission permission = new FileIOPermission(FileIOPermissionAccess.Read, uploadPath);
            permission.Demand();

            // The length check is the only test that the copy worked. Equal lengths count as
            // success.
            long localLength = new FileInfo(CurrentFlowProject.LocalDBPath).Length;
            long serverLength = 0;
            if (File.Exists(uploadPath))
            {
                serverLength = new FileInfo(uploadPath).Length;
            }

            // Merge flags are cleared only after a copy whose length matches. A failed copy keeps
            // the flags, so the next save sends those subjects again.
            if (localLength == serverLength)
            {
                //all is fine, mark all as merged on local server
                foreach (Subject subject in CurrentFlowProject.SubjectList)
                {
                    subject.FlagForMerge = false;
                }
            }
            else
            {
                FlowMessageBox errorSaving = new FlowMessageBox("Failed To Save", "Your changes failed to save on the server, please hit Save again");
                errorSaving.CancelButtonVisible = false;
                errorSaving.ShowDialog();
            }

            // Saves the cleared merge flags to the local database.
            this.CurrentFlowProject.FlowProjectDataContext.SubmitChangesLocal();          
        }

        /// <summary>
        /// Prepares a project for a server without leaving it open. The current project is
        /// prepared, if this is a server, and its subject initialization is stopped. The given
        /// project is synced, connected as current, prepared, saved and disconnected, and the
        /// current project is then cleared.
        /// </summary>
        public void PrepareServerProject(FlowProject flowProject)
        {
            if (this.CurrentFlowProject != null)
            {
                if (FlowMasterDataContext.PreferenceManager.Application.IsFlowServer)
                {
                    this.CurrentFlowProject.PrepareForExport();
                }
                this.CurrentFlowProject.initingSubjects = false;
            }

            if (this.NewFlowProject != null)
            {
                this.NewFlowProject = null;
            }

            flowProject.FlowMasterDataContext = this.FlowMasterDataContext;

            // The version sync runs before connecting, so the connection sees the current schema.
            DbVersionManager.SynchFlowProject(flowProject);
            this.CurrentFlowProject = flowProject.Connect(this._flowMasterDataContext);

            flowProject.PrepareForExport();
            flowProject.FlowProjectDataContext.SubmitChanges();
            flowProject.Disconnect();
            // Leaves no project open. Each assignment to CurrentFlowProject logs and raises
            // IsProjectLoaded.
            this.CurrentFlowProject = null;
        }

        /// <summary>
        /// Connects a project and returns it without making it current or touching the UI. A
        /// network project goes through the same local copy, password and upgrade steps as Load. It
        /// returns null when the network database cannot be found.
        /// </summary>
        public FlowProject QuickLoad(FlowProject flowProject, bool performVersionSynch = true, bool allowReload = true)
        {
            flowProject.FlowMasterDataContext = this.FlowMasterDataContext;
            if (flowProject.IsNetworkProject == true)
            {
                // Returns null before anything is copied. Callers must handle a null result.
                if (!File.Exists(flowProject.DatabasePath))
                {
                    return null;
                }

                String incomingDir = Path.Combine(flowProject.DirPath, "incoming");
                String qcDir = Path.Combine(flowProject.DirPath, "qc");
                bool alreadyOpenLocally = false;
                bool takeFromServerBackup = false;
                // An existing local copy is kept only when reload is off and the
                // "latestfromserver.txt" marker is absent. The "incoming" or "qc" folder must also
                // hold files, which means the server is processing the project.
                if (!allowReload && File.Exists(flowProject.LocalDBPath) && (!File.Exists(Path.Combine(FlowContext.FlowCommonAppDataDirPath, "latestfromserver.txt"))))
                {
                    if ((Directory.Exists(incomingDir) && Directory.GetFiles(incomingDir).Count() > 0) || (Directory.Exists(qcDir) && Directory.GetFiles(qcDir).Count() > 0))
                    {
                        if (allowReload)
                        {
                            takeFromServerBackup = true;
                        }
                        else
                        {
                            alreadyOpenLocally = true;
                        }

                    }
                }

                if (!alreadyOpenLocally)
                {
                    // The old local copy is deleted before copying, unless the local and network
                    // paths are the same file.
                    if (File.Exists(flowProject.DatabasePath))
                    {
                        if (File.Exists(flowProject.LocalDBPath) && flowProject.DatabasePath != flowProject.LocalDBPath)
                        {
                            File.Delete(flowProject.LocalDBPath);
                        }
                    }
                    int backupAttempts = 0;

                    // Each failure waits one second and tries again. The eleventh failure
                    // rethrows. Success sets the counter to 100, which ends the loop.
                    while (backupAttempts < 88)
                    {
                        try
                        {
                            String dbTODownload = flowProject.DatabasePath;
                            if(takeFromServerBackup)
                            {
                                string backupDir = Path.Combine(new FileInfo(flowProject.DatabasePath).Directory.FullName, "backup");
                                dbTODownload = Path.Combine(backupDir, Path.GetFileName(flowProject.DatabasePath));
                            }
                            logger.Info("about to copy the network project db to a local folder: " + dbTODownload);
                            FileCopy(dbTODownload, flowProject.LocalDBPath, true);
                            FileCopy(flowProject.DatabasePath, flowProject.LocalDBPath, true);

                            
                            // 100 is above the loop limit of 88, so this ends the loop after a
                            // successful copy.
                            backupAttempts = 100;
                        }
                        catch (Exception e)
                        {
                            // The loop limit of 88 is never reached, because the counter throws
                            // once it passes 10.
                            backupAttempts++;
                            if(backupAttempts > 10)
                            {
                                throw e;
                            }
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    
                    FileIOPermission permission = new FileIOPermission(FileIOPermissionAccess.Read, flowProject.DatabasePath);
                    permission.Demand();
                }

                // Same password search as in MergeProject, run on the local copy.
                string password = this.FlowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword;
                string secureConnectionString = "";

                List<string> passes = new List<string>();
                passes.AddRange(password.Split(new[] { ",," }, StringSplitOptions.None));
                passes.Add(""); //1.0 and 1.1 scenario

                foreach(string pass in passes)
                {
                    try
                    {
                        secureConnectionString = @"Data Source=" + flowProject.LocalDBPath + ";Max Database Size=1024;File Mode = 'Read Write';Password = " + pass + @";";
                        using (SqlCeConnection cn = new SqlCeConnection(secureConnectionString))
                        {
                            cn.Open();
                            cn.Close();
                        }
                        break;
                    }
                    catch
                    {

                    }
                }

                // The local copy is backed up and upgraded with the connection string found above.
                SqlCeEngine engine = new SqlCeEngine(secureConnectionString);
                BackupSDF35(engine, flowProject.LocalDBPath);
                engine.Dispose();


                // The project template is checked as well, since new project databases are copied
                // from it.
                engine = new SqlCeEngine(@"Data Source=" + FlowContext.FlowProjectTemplateFilePath + ";Max Database Size=1024;");
                BackupSDF35(engine, FlowContext.FlowProjectTemplateFilePath);
                engine.Dispose();

                // Copies the master control tables into the local copy before it is connected.
                this.FlowMasterDataContext.ApplyControlTables(flowProject.LocalDBPath, true, flowProject);

                this.FlowController.FixFlowCatalogIssues();

                Guid currGUID = flowProject.FlowProjectGuid;


                // A loop left over from an earlier open is asked to cancel before a new one starts
                // for this project.
                if (this.networkProjectUpdater != null)
                {
                    this.networkProjectUpdater.CancelAsync();
                    networkProjectUpdater = null;
                }

                if (this.networkProjectUpdater == null)
                {
                    // The loop ends when the project stops being a network project, or after a
                    // wake when a different project is current.
                    this.networkProjectUpdater = FlowBackgroundWorkerManager.RunWorker(new DoWorkEventHandler((a, e) =>
                    {
                        while (flowProject.IsNetworkProject == true)
                        {
                            // 900000 ms is fifteen minutes between checks.
                            Thread.Sleep(900000);
                            // The push happens only when auto-sync is on and the project has
                            // marked itself as changed. The flag is cleared first, so changes made
                            // during the push set it again for the next round.
                            if (this.FlowMasterDataContext.PreferenceManager.Application.AutoSyncFlowServer && flowProject.FlowProjectDataContext.UpdateNetworkProject)
                            {
                                flowProject.FlowProjectDataContext.UpdateNetworkProject = false;
                                this.UpdateNetworkParent();
                            }
                            // The check runs after the wait and the push, so the last round still
                            // pushes before the loop ends.
                            if (CurrentFlowProject.FlowProjectGuid != flowProject.FlowProjectGuid)
                            {
                                break;
                            }
                        }
                    }));
                    this.networkProjectUpdater.WorkerSupportsCancellation = true;
                }

                string localDbPath = flowProject.LocalDBPath;

                //LOG
                string loginfo = Path.Combine(FlowContext.FlowAppDataDirPath, "CustomSettings", "LastLoadedProject.txt");
                // The record is deleted and rewritten as "<local path>,<project name>". Load
                // deletes it again when it leaves a network project.
                if (File.Exists(loginfo))
                {
                    File.Delete(loginfo);
                }
                File.WriteAllText(loginfo, localDbPath + "," + flowProject.FlowProjectName);
            }


            // A non-network project gets the master context here. The network branch has already
            // set it at the start.
            if (flowProject.FlowMasterDataContext == null)
            {
                flowProject.FlowMasterDataContext = this.FlowMasterDataContext;
            }
            DbVersionManager.SynchFlowProject(flowProject);

            // Connect returns the project object to use, and that object is the one returned.
            flowProject = flowProject.Connect(this._flowMasterDataContext);

            if (flowProject.ImageFormatSeparatorChar == null)
            {
                flowProject.ImageFormatSeparatorChar = "- ";
            }

            return flowProject;
        }

        /// <summary>
        /// Opens a project. It first winds down the open one and, for a network project, refreshes
        /// the local copy from the server. It then connects the project, makes it current and
        /// applies settings. A background worker initializes subjects and finishes the UI setup on
        /// the project's dispatcher. The application panel stays disabled until that dispatcher
        /// work enables it.
        /// </summary>
        public void Load(FlowProject flowProject, bool performVersionSynch, bool allowReload)
        {
            // Auto SYDEVEX upload is switched off before anything else, so it cannot run against a
            // half-loaded project.
            this.AutoSYDEVEXIsOn = false;
            // A null project just clears the current one. The previous project is not wound down
            // in this case.
            if (flowProject == null)
            {
                this.CurrentFlowProject = null;
                return;
            }

            // Clears the merge path for a missing database. The next check then shows a message
            // and returns, leaving the open project in place.
            if (!File.Exists(flowProject.DatabasePath))
            {
                flowProject.MergeDatabasePath = null;
            }

            if (!File.Exists(flowProject.DatabasePath))
            {
                var failToLocateDialog = new FlowMessageBox("Missing Project", "Failed to locate the project database");
                failToLocateDialog.CancelButtonVisible = false;
                failToLocateDialog.ShowDialog();
                return;
            }

            // Barcode scans start empty for every project that passes the missing-database check.
            this.BarcodeScans = new List<string>();

            // The uploader is started on every load that gets this far, before the old project is
            // wound down.
            this.FlowController.StartUploader();
            
            // Winding down the open project: a server prepares it for export, its saved subject
            // count is recorded, and its subject initialization is stopped. A network project is
            // also pushed to the server.
            if(this.CurrentFlowProject != null)
            {
                if (FlowMasterDataContext.PreferenceManager.Application.IsFlowServer)
                {
                    //always prepare on close in event of network project
                    this.CurrentFlowProject.PrepareForExport();
                }

                //log the number of saved subjects to the master project
                this.UpdatedSavedSubjectCount();

                // Stops a running initializeSubjectData loop, which checks this flag before each
                // subject.
                this.CurrentFlowProject.initingSubjects = false;

                logger.Info("Status of UpdateNetworkProject: " + this.CurrentFlowProject.FlowProjectDataContext.UpdateNetworkProject);
                logger.Info("Is this a network project?: " + this.CurrentFlowProject.IsNetworkProject);
                // The change flag is cleared before the push so that the background loop does not
                // push the same changes again.
                if (this.CurrentFlowProject.IsNetworkProject == true)
                {
                    logger.Info("About to UpdateNetworkParent");
                    this.CurrentFlowProject.FlowProjectDataContext.UpdateNetworkProject = false;
                    this.UpdateNetworkParent();
                    Thread.Sleep(500);
                    string loginfo = Path.Combine(FlowContext.FlowAppDataDirPath, "CustomSettings", "LastLoadedProject.txt");
                    if (File.Exists(loginfo))
                    {
                        File.Delete(loginfo);
                    }
                }
            }

            // A project under construction is dropped when any project opens.
            if(this.NewFlowProject != null)
            {
                this.NewFlowProject = null;
            }

            // This check comes after the wind-down above. Reopening the same project without
            // reload therefore still saves and pushes it, then returns.
            if (allowReload == false && this.CurrentFlowProject == flowProject)
            {
                return;
            }
            flowProject.FlowMasterDataContext = this.FlowMasterDataContext;

            // A network project whose server copy is missing clears the current project, which was
            // already wound down, and stops.
            if (flowProject.IsNetworkProject == true)
            {
                if (!File.Exists(flowProject.DatabasePath))
                {
                    new FlowMessageBox("Network Project", "Failed to open network project, you may not be connected to the network") { CancelButtonVisible = false }.ShowDialog();
                    this.CurrentFlowProject = null;
                    return;
                }

                String incomingDir = Path.Combine(flowProject.DirPath, "incoming");
                String qcDir = Path.Combine(flowProject.DirPath, "qc");
                bool alreadyOpenLocally = false;
                bool takeFromServerBackup = false;
                // Same reuse test as QuickLoad. Here the user decides. OK keeps the current local
                // copy, and any other answer returns with the previous project still current.
                if (!allowReload && File.Exists(flowProject.LocalDBPath) && (!File.Exists(Path.Combine(FlowContext.FlowCommonAppDataDirPath, "latestfromserver.txt"))))
                {
                    if ((Directory.Exists(incomingDir) && Directory.GetFiles(incomingDir).Count() > 0) || (Directory.Exists(qcDir) && Directory.GetFiles(qcDir).Count() > 0))
                    {
                        if (allowReload)
                        {
                            takeFromServerBackup = true;
                        }
                        else
                        {
                            FlowMessageBox fmb = new FlowMessageBox("Open Network Project", "The server is currently processing this project. If you open this project it may not contain the latest changes.");

                            // Only a true result keeps the local copy. Closing the dialog returns
                            // as Cancel does.
                            bool? userInput = fmb.ShowDialog();

                            if (userInput == true)
                            {
                                alreadyOpenLocally = true;
                            }
                            else
                            {
                                return;
                            }
                        }

                    }
                }

                // A fresh copy from the server replaces the local one, with the same retry rules
                // as QuickLoad.
                if (!alreadyOpenLocally)
                {

                    if(File.Exists(flowProject.DatabasePath))
                    {
                        if ((File.Exists(flowProject.LocalDBPath) && flowProject.DatabasePath != flowProject.LocalDBPath))
                        {
                            File.Delete(flowProject.LocalDBPath);
                        }
                    }
                    // Each failure waits one second and tries again. The eleventh failure rethrows
                    // out of Load.
                    int backupAttempts = 0;

                    while (backupAttempts < 88)
                    {
                        try
                        {
                            String dbTODownload = flowProject.DatabasePath;
                            if (takeFromServerBackup)
                            {
                                string backupDir = Path.Combine(new FileInfo(flowProject.DatabasePath).Directory.FullName, "backup");
                                dbTODownload = Path.Combine(backupDir, Path.GetFileName(flowProject.DatabasePath));
                            }
                            logger.Info("about to copy the network project db to a local folder: " + dbTODownload);
                            FileCopy(dbTODownload, flowProject.LocalDBPath, true);
                            FileCopy(flowProject.DatabasePath, flowProject.LocalDBPath, true);
                           
                            backupAttempts = 100;
                        }
                        catch (Exception e)
                        {
                            backupAttempts++;
                            if (backupAttempts > 10)
                            {
                                throw e;
                            }
                            System.Threading.Thread.Sleep(1000);
                        }
                    }

                    FileIOPermission permission = new FileIOPermission(FileIOPermissionAccess.Read, flowProject.DatabasePath);
                    permission.Demand();
                }

                // Password search on the local copy, as in MergeProject. The last try, with the
                // empty password, stays in the string if none opened the file.
                string password = this.FlowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword;
                string secureConnectionString = "";

                List<string> passes = new List<string>();
                passes.AddRange(password.Split(new[] { ",," }, StringSplitOptions.None));
                passes.Add(""); //1.0 and 1.1 scenario

                foreach (string pass in passes)
                {
                    try
                    {
                        secureConnectionString = @"Data Source=" + flowProject.LocalDBPath + ";Max Database Size=1024;File Mode = 'Read Write';Password = " + pass + @";";
                        using (SqlCeConnection cn = new SqlCeConnection(secureConnectionString))
                        {
                            cn.Open();
                            cn.Close();
                        }
                        break;
                    }
                    catch
                    {

                    }
                }

                // The local copy, then the project template, are backed up and upgraded if old.
                SqlCeEngine engine = new SqlCeEngine(secureConnectionString);
                BackupSDF35(engine, flowProject.LocalDBPath);
                engine.Dispose();


                engine = new SqlCeEngine(@"Data Source=" + FlowContext.FlowProjectTemplateFilePath + ";Max Database Size=1024;");
                BackupSDF35(engine, FlowContext.FlowProjectTemplateFilePath);
                engine.Dispose();

                // The master control tables are written into the local copy before it is connected
                // below.
                this.FlowMasterDataContext.ApplyControlTables(flowProject.LocalDBPath, true, flowProject);

                this.FlowController.FixFlowCatalogIssues();
                Guid currGUID = flowProject.FlowProjectGuid;


                // Replaces any loop from an earlier network open with one that watches this
                // project.
                if (this.networkProjectUpdater != null)
                {
                    this.networkProjectUpdater.CancelAsync();
                    networkProjectUpdater = null;
                }

                if (this.networkProjectUpdater == null)
                {
                    // Same fifteen-minute push loop as in QuickLoad.
                    this.networkProjectUpdater = FlowBackgroundWorkerManager.RunWorker(new DoWorkEventHandler((a, e) =>
                    {
                        while (flowProject.IsNetworkProject == true)
                        {
                            Thread.Sleep(900000);
                            if (this.FlowMasterDataContext.PreferenceManager.Application.AutoSyncFlowServer && flowProject.FlowProjectDataContext.UpdateNetworkProject)
                            {
                                flowProject.FlowProjectDataContext.UpdateNetworkProject = false;
                                this.UpdateNetworkParent();
                            }
                            if (CurrentFlowProject.FlowProjectGuid != flowProject.FlowProjectGuid)
                            {
                                break;
                            }
                        }
                    }));
                    this.networkProjectUpdater.WorkerSupportsCancellation = true;
                }

                string localDbPath = flowProject.LocalDBPath;

                //LOG
                string loginfo = Path.Combine(FlowContext.FlowAppDataDirPath, "CustomSettings", "LastLoadedProject.txt");
                // The record is rewritten so it always names the most recently opened network
                // project.
                if (File.Exists(loginfo))
                {
                    File.Delete(loginfo);
                }
                File.WriteAllText(loginfo, localDbPath + "," + flowProject.FlowProjectName);
            }

            
            // Every open starts with the first image filter. The application panel stays disabled
            // until the UI step near the end of the background work enables it.
            this.FlowMasterDataContext.PreferenceManager.Edit.ImageFilterIndex = 0;
            // From here on the user cannot act on the half-loaded project.
            this._flowController.ApplicationPanel.IsEnabled = false;
            if (FlowController.EditController != null)
            {
                this.FlowController.EditController.ClearDataGridColumns();
            }
            


            if (flowProject.FlowMasterDataContext == null)
            {
                flowProject.FlowMasterDataContext = this.FlowMasterDataContext;
            }

            // The version sync is skipped when the caller asks, for example when reloading the
            // current project.
            if (performVersionSynch)
            {
                DbVersionManager.SynchFlowProject(flowProject);
            }

            // The project becomes current as soon as it is connected. The CurrentFlowProject
            // notice waits until the background setup has finished.
            this.CurrentFlowProject = flowProject.Connect(this._flowMasterDataContext);

            this.CurrentFlowProject.FlowProjectDataContext.InitOrderFilter();

            // Older projects may have no green-screen value. It is set to false so that later true
            // and false checks do not see null.
            if (CurrentFlowProject.IsGreenScreen == null)
            {
                CurrentFlowProject.IsGreenScreen = false;
            }


            CurrentFlowProject.UpdateSelectedGroupImageFlags();

            if (this.CurrentFlowProject.ImageFormatSeparatorChar == null)
            {
                this.CurrentFlowProject.ImageFormatSeparatorChar = "- ";
            }

            // Settings are read again on every open, after connect and before
            // ReportStackSortDefault is read below.
            LoadCustomSettings();

            // Runs on the main panel's UI thread and waits for it, so the extra columns exist
            // before the background work starts.
            _mainProjectPanel.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                CurrentFlowProject.FlowProjectDataContext.addMoreColumnsToSubjectFields();
            }));

            

            // This notice is attached to the project and completed when the background worker
            // ends.
            IShowsNotificationProgress progressNotification = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            NotificationProgressInfo progressInfo = new NotificationProgressInfo("Loading Project", "Loading...");
            progressInfo.NotificationProgress = progressNotification;
            this.CurrentFlowProject.LoadingProgressInfo = progressInfo;

            // Background steps below send UI work through this dispatcher, which belongs to the
            // thread that called Load.
            this.CurrentFlowProject.MainDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            

            // Only runs when capture and its layout preview exist. Event trigger setting 3 decides
            // between auto-print on, or preview and auto-print off.
            if(this.FlowController.CaptureController != null && this.FlowController.CaptureController.LayoutPreviewController != null)
            {
                if (this.CurrentFlowProject.GetEventTriggerSetting(3))
                {
                    this.FlowController.CaptureController.LayoutPreviewController.TurnOnAutoPrint();
                }
                else
                {
                    this.FlowController.CaptureController.LayoutPreviewController.TurnOffLayoutPreview();
                    this.FlowController.CaptureController.LayoutPreviewController.TurnOffAutoPrint();
                }
            }


            // The project's report sort always follows the custom setting, so a value stored in
            // the project is replaced on each open.
            if (CustomSettings.ReportStackSortDefault == true)
            {
                this.CurrentFlowProject.IsReportStackSorted = true;
            }
            else
            {
                this.CurrentFlowProject.IsReportStackSorted = false;
            }
            // Groups without a data context get the project's, so group code can reach the
            // database.
            if(CurrentFlowProject.GroupList != null)
            {
                foreach (Group g in CurrentFlowProject.GroupList)
                {
                    if (g.FlowProjectDataContext == null)
                    {
                        g.FlowProjectDataContext = this.CurrentFlowProject.FlowProjectDataContext;
                    }
                }
            }

            logger.Info("about to save proj");
            // Saves the setup changes above before the background work starts reading the project.
            CurrentFlowProject.FlowProjectDataContext.SubmitChangesLocal();

            // Background part of the load. It initializes the subject list, preloads a project
            // layout and checks green-screen backgrounds. It then runs the large UI step,
            // initializes subject data and prepares the project for export. Each UI change is sent
            // through MainDispatcher.
            FlowBackgroundWorkerManager.RunWorker(new DoWorkEventHandler(delegate(object a, DoWorkEventArgs b)
            {

                // Another Load or a delete may have cleared the project before the worker starts.
                if (CurrentFlowProject == null)
                {
                    return;
                }
                // Four seconds pass before the subject list is built on this worker thread.
                Thread.Sleep(4000);
                CurrentFlowProject.FlowProjectDataContext.InitSubjectList();
                logger.Info("done init subjectects, about to save proj");
                // The save and the image-count update run on the UI thread, and the worker waits
                // for them.
                CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {

                    CurrentFlowProject.FlowProjectDataContext.SubmitChangesLocal();
                    this.FlowController.ApplicationPanel.UpdateSYDEVEXImageNumbersInCapture(false);
                }));

                if (CurrentFlowProject != null)
                {
                    // A project with files in its own Layouts folder uses the first file GetFiles
                    // returns as the default capture layout.
                    string walkThroughProjectPath = Path.Combine(this.CurrentFlowProject.DirPath, "Layouts");

                    if (Directory.Exists(walkThroughProjectPath) && Directory.GetFiles(walkThroughProjectPath).Count() > 0)
                    {
                        // This changes the shared CustomSettings object in memory only. The
                        // settings file is not rewritten.
                        this.CustomSettings.DefaultCaptureLayout = Directory.GetFiles(walkThroughProjectPath)[0];

                        if(this.FlowController.CaptureController != null && this.FlowController.CaptureController.LayoutPreviewController != null)
                        {
                            //preload the layout last 
                            int seconds = 0;
                            string ellipses = ".";
                            Thread.Sleep(3000);
                            logger.Info("check if subjects are loading");
                            // Polls every three seconds while subjects are initializing, so the
                            // layout preloads only after that work is done.
                            while (CurrentFlowProject.initingSubjects)
                            {
                                logger.Info("subjects are loading. wait 3 seconds and recheck");
                                ellipses += ".";
                                seconds++;
                                Thread.Sleep(3000);
                                // After 180 polls of three seconds (540 seconds, nine minutes) the
                                // flag is cleared, so the next check leaves the wait.
                                if (seconds == 180)
                                {
                                    //cancel out of subject init
                                    CurrentFlowProject.initingSubjects = false;
                                }
                            }
                            logger.Info("DONE check if subjects are loading");

                            
                            Thread.Sleep(3000);
                            // The preload runs on the UI thread after a further three-second
                            // pause.
                            CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {

                                this.FlowController.CaptureController.LayoutPreviewController.PreLoadLayout();
                            }));
                        }
                    }
                }


                // Only green-screen projects look up their default background. The search compares
                // file names only, not folders.
                if (CurrentFlowProject.IsGreenScreen == true)
                {
                    CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {

                        CurrentFlowProject.FlowMasterDataContext.initGreenScreenBackgroundList();
                    }));

                    string defaultBG = CurrentFlowProject.DefaultGreenScreenBackground; //this is the full path
                    GreenScreenBackground gi = null;
                    // defaultBG holds a full path, and only its file name is compared with the
                    // names in the background list.
                    if(!String.IsNullOrEmpty(defaultBG))
                    {
                        gi = CurrentFlowProject.FlowMasterDataContext.GreenScreenBackgrounds.FirstOrDefault(g => { return g.FileName == (new FileInfo(defaultBG)).Name; });
                    }

                    // Up to five more tries, one second apart, reading the project's default again
                    // on each try.
                    if (gi == null)
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            Thread.Sleep(1000);
                            defaultBG = CurrentFlowProject.DefaultGreenScreenBackground; //this is the full path
                            if(!String.IsNullOrEmpty(defaultBG))
                            {
                                gi = CurrentFlowProject.FlowMasterDataContext.GreenScreenBackgrounds.FirstOrDefault(g => { return g.FileName == (new FileInfo(defaultBG)).Name; });
                            }
                            if (gi != null)
                            {
                                // Setting i to 100 ends the loop at once after a match.
                                i = 100;
                            }
                        }
                    }

                    // With fewer than five backgrounds loaded, the list is built again on the UI
                    // thread and the lookup runs one last time.
                    if(gi == null)
                    {
                        if(CurrentFlowProject.FlowMasterDataContext.GreenScreenBackgrounds.Count < 5)
                        {
                            CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {

                                CurrentFlowProject.FlowMasterDataContext.initGreenScreenBackgroundList();
                            }));
                        }
                        defaultBG = CurrentFlowProject.DefaultGreenScreenBackground; //this is the full path
                        if(!String.IsNullOrEmpty(defaultBG))
                        {
                            gi = CurrentFlowProject.FlowMasterDataContext.GreenScreenBackgrounds.FirstOrDefault(g => { return g.FileName == (new FileInfo(defaultBG)).Name; });
                        }
                    }

                    // A background that is still missing only raises a warning. The load goes on.
                    if(gi == null)
                    {
                        CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            FlowMessageBox fmb = new FlowMessageBox("Warning", "Unable to find the default Greenscreen background for this project.\nPlease fix this in project preferences.\n\n" + defaultBG);
                            fmb.CancelButtonVisible = false;
                            fmb.ShowDialog();
                        }));
                    }
                }

                
                // One large synchronous step on the UI thread. It finishes the project setup,
                // repairs older data, raises the subject-loaded event and the CurrentFlowProject
                // notice, and enables the screens. The worker waits for it before initializing
                // subject data.
                CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    CurrentFlowProject.IsReportShowFooter = this.FlowMasterDataContext.PreferenceManager.Application.ReportShowFooter;
                    {

                        // OnLoad decodes the image completely at EndInit, so the placeholder is
                        // ready before it is handed to the project.
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.UriSource = new Uri("pack://application:,,,/Images/missing.png", UriKind.RelativeOrAbsolute);
                        image.EndInit();

                        CurrentFlowProject.FlowProjectDataContext.MissingImage = image;

                        
                        // Gallery settings stored in the master database for this project are
                        // moved into the project. This runs only when the project has no gallery
                        // of its own. Every field is copied to a new project gallery.
                        if (this.FlowMasterDataContext.FlowProjectGalleries.Any(g => g.FlowProjectGuid == flowProject.FlowProjectGuid)
                            && !flowProject.FlowProjectDataContext.ProjectGalleries.Any())
                        {
                            //hot fix to move gallery data to project
                            FlowProjectGallery fpg = this.FlowMasterDataContext.FlowProjectGalleries.First(g => g.FlowProjectGuid == flowProject.FlowProjectGuid);

                            ProjectGallery pg = new ProjectGallery();
                            pg.FlowProjectGuid = fpg.FlowProjectGuid;
                            pg.EventID = fpg.EventID;
                            pg.GalleryURL = fpg.GalleryURL;
                            pg.DirectShip = fpg.DirectShip;
                            pg.GalleryName = fpg.GalleryName;
                            pg.WelcomeImage = fpg.WelcomeImage;
                            pg.WelcomeText = fpg.WelcomeText;
                            pg.GalleryPassword = fpg.GalleryPassword;
                            pg.OneImagePerPackage = fpg.OneImagePerPackage;
                            pg.ShippingCost = fpg.ShippingCost;
                            pg.HandlingCost = fpg.HandlingCost;
                            pg.TaxRate = fpg.TaxRate;
                            pg.TaxShipping = fpg.TaxShipping;
                            pg.ShowBWSepia = fpg.ShowBWSepia;
                            pg.DisableFullControlCropping = fpg.DisableFullControlCropping;
                            pg.SwitchShippingDate = fpg.SwitchShippingDate;
                            pg.SwitchShipping = fpg.SwitchShipping;
                            pg.PickupText = fpg.PickupText;
                            pg.WatermarkText = fpg.WatermarkText;
                            pg.WatermarkLocation = fpg.WatermarkLocation;
                            pg.PickupShip = fpg.PickupShip;
                            pg.CustomerChoiceShip = fpg.CustomerChoiceShip;
                            pg.PricesheetID = fpg.PricesheetID;
                            pg.GalleryCode = fpg.GalleryCode;
                            pg.GalleryBackgroundList = fpg.GalleryBackgroundList;
                            pg.YearbookSelection = fpg.YearbookSelection;
                            pg.ApplyCrops = fpg.ApplyCrops;
                            pg.YearbookPoses = fpg.YearbookPoses;
                            pg.EventDate = fpg.EventDate;
                            pg.ExpirationDate = fpg.ExpirationDate;
                            pg.Keyword = fpg.Keyword;
                            pg.MinOrderAmount = fpg.MinOrderAmount;
                            pg.ShippingLabel = fpg.ShippingLabel;
                            pg.HandlingLabel = fpg.HandlingLabel;
                            pg.HandlingRateType = fpg.HandlingRateType;
                            pg.TaxLabel = fpg.TaxLabel;
                            pg.TaxAllOrders = fpg.TaxAllOrders;
                            pg.OrderThankyouMessage = fpg.OrderThankyouMessage;
                            pg.DisableCropping = fpg.DisableCropping;
                            pg.DefaultShowImageName = fpg.DefaultShowImageName;
                            pg.Theme = fpg.Theme;
                            pg.Wallpaper = fpg.Wallpaper;
                            pg.DoNotUpdateExistingPricesheet = fpg.DoNotUpdateExistingPricesheet;
                            
                            // Both changes are only queued here. They reach each database on that
                            // context's next submit, such as the saves later in this step.
                            flowProject.FlowProjectDataContext.ProjectGalleries.InsertOnSubmit(pg);
                            this.FlowMasterDataContext.FlowProjectGalleries.DeleteOnSubmit(fpg);
                        }

                        // For PUD projects, order product options that lack their map or group
                        // label get them from the master lab option groups. The changes are saved
                        // straight after the loop.
                        if (CurrentFlowProject.isPUD == true)
                        {
                            foreach (OrderProductOption opo in CurrentFlowProject.FlowProjectDataContext.OrderProductOptions)
                            {
                                if (opo.NordaTiaOptionPk != null && opo.Map == null)
                                {
                                    NordaTiaOptionGroup optionGroup = this.FlowMasterDataContext.NordaTiaOptionGroups.FirstOrDefault(iqog => iqog.PrimaryKey == opo.NordaTiaOptionGroupPk);
                                    if (optionGroup != null)
                                    {
                                        NordaTiaOption iqoMatch = optionGroup.OptionList.FirstOrDefault(iqo => iqo.PrimaryKey == opo.NordaTiaOptionPk);

                                        // Only resource URLs shorter than 16 characters are copied
                                        // as the map. For example, "ABC" is copied and a
                                        // 20-character URL is left out.
                                        if (iqoMatch != null && iqoMatch.ResourceURL.Length < 16)
                                        {
                                            opo.Map = iqoMatch.ResourceURL;
                                        }
                                    }
                                }

                                // A missing group label is filled from the group with the same
                                // key. An unknown key leaves it empty.
                                if (opo.NordaTiaOptionGroupPk != null && opo.OptionGroupLabel == null)
                                {
                                    NordaTiaOptionGroup iqogTemp = this.FlowMasterDataContext.NordaTiaOptionGroups.FirstOrDefault(iqog => iqog.PrimaryKey == opo.NordaTiaOptionGroupPk);
                                    if (iqogTemp != null)
                                    {
                                        opo.OptionGroupLabel = iqogTemp.Label;
                                    }
                                }
                            }

                            CurrentFlowProject.FlowProjectDataContext.SubmitChangesLocal();
                        }

                        // The second PUD pass repairs options whose group key no longer exists in
                        // the master. The group is found again by label, then the option by map.
                        // These changes are saved by a later submit on the project context.
                        if (CurrentFlowProject.isPUD == true)
                        {
                            foreach (OrderProductOption opo in CurrentFlowProject.FlowProjectDataContext.OrderProductOptions)
                            {
                                if (opo.OptionGroupLabel != null)
                                {
                                    // Only options whose group key matches no master group are
                                    // touched. Options with valid keys are skipped.
                                    if (this.FlowMasterDataContext.NordaTiaOptionGroups.Count(i => i.PrimaryKey == opo.NordaTiaOptionGroupPk) == 0)
                                    {
                                        NordaTiaOptionGroup iqogTemp = this.FlowMasterDataContext.NordaTiaOptionGroups.FirstOrDefault(iqog => iqog.Label == opo.OptionGroupLabel);
                                        if (iqogTemp != null)
                                        {
                                            opo.NordaTiaOptionGroupPk = iqogTemp.PrimaryKey;
                                            if (opo.Map != null)
                                            {
                                                // The option key is repointed only when it is not in
                                                // the new group. The match is on ResourceURL equal
                                                // to the option's map.
                                                if (iqogTemp.OptionList.Count(j => j.PrimaryKey == opo.NordaTiaOptionPk) == 0)
                                                {
                                                    NordaTiaOption optionMatch = iqogTemp.OptionList.FirstOrDefault(iqo => iqo.ResourceURL == opo.Map);
                                                    if (optionMatch != null)
                                                    {
                                                        opo.NordaTiaOptionPk = optionMatch.PrimaryKey;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Old order history rows are folded into the packages and then deleted.
                        // The table is empty after the save, so later opens skip this block.
                        if (CurrentFlowProject.FlowProjectDataContext.OrderHistories.Count() > 0)
                        {
                            foreach (OrderPackage o in CurrentFlowProject.FlowProjectDataContext.OrderPackages)
                            {
                                if (o.LabOrderID == null && o.OrderHistories.Count > 0)
                                {
                                    // Packages that already have a lab order id keep it. Others
                                    // take the id and date of their last history row.
                                    // Convert.ToInt32 throws on an id that is not a number.
                                    o.LabOrderID = Convert.ToInt32(o.OrderHistories.Last().OrderID);
                                    o.ModifyDate = DateTime.Now;
                                    o.LabOrderDate = o.OrderHistories.Last().OrderSubmittedDate;                                 
                                }
                            }

                            // All history rows are deleted, including rows for packages that
                            // already had an id.
                            CurrentFlowProject.FlowProjectDataContext.OrderHistories.DeleteAllOnSubmit(CurrentFlowProject.FlowProjectDataContext.OrderHistories);
                            CurrentFlowProject.FlowProjectDataContext.SubmitChangesLocal();
                        }
                        
                        this.FixMisMatchedOrderedPackageProducts();
                        

                        // The saved subject index is used only when it is above 0 and below the
                        // subject count. For example, index 5 with three subjects is ignored, and
                        // index 0 leaves the list's own current item.
                        int selectedImageIndex = FlowMasterDataContext.PreferenceManager.Application.CurrentSubjectIndex;
                        if (flowProject.SubjectList != null && flowProject.SubjectList.Count() > 0)
                        {
                            if (selectedImageIndex < flowProject.SubjectList.Count() && selectedImageIndex > 0)
                            {
                                flowProject.SubjectList.CurrentItem = flowProject.SubjectList[selectedImageIndex];
                            }
                        }


                        // A network project was just copied from the server, so every merge flag
                        // is cleared and saved.
                        if (flowProject.IsNetworkProject == true)
                        {
                            foreach (Subject s in flowProject.SubjectList)
                            {
                                s.FlagForMerge = false;
                            }

                            flowProject.FlowProjectDataContext.SubmitChangesLocal();
                        }

                        // Green-screen settings on a project that is not green screen are removed
                        // from every image. Images already synced to SYDEVEX are marked for another
                        // sync, and their subjects are flagged for merge. A save runs only when
                        // something changed.
                        if (flowProject.IsGreenScreen == false)
                        {
                            bool foundInvItem = false;

                            foreach (SubjectImage i in flowProject.ImageList.Where(i => !string.IsNullOrEmpty(i.GreenScreenSettings)))
                            {
                                i.GreenScreenSettings = null;
                                i.GreenScreenBackground = null;
                                i.DateModified = DateTime.Now;
                                if (!String.IsNullOrEmpty(i.SydevexSubjectImageID))
                                {
                                    i.ReSydevex = true;
                                }

                                i.Subject.FlagForMerge = true;
                                foundInvItem = true;
                            }

                            if (foundInvItem)
                            {
                                flowProject.FlowProjectDataContext.SubmitChanges();
                            }
                        }

                        // From here on each move in the subject list clears the previous subject's
                        // images and saves the new position.
                        if (flowProject.SubjectList != null)
                        {
                            flowProject.SubjectList.CurrentChanged += new EventHandler<Flow.Lib.Helpers.EventArgs<Subject>>(SubjectList_CurrentChanged);
                        }

                        // Each group image gets the project's data context before the capture
                        // panel is bound to the list.
                        foreach(GroupImage gi in this.CurrentFlowProject.FlowProjectDataContext.GroupImageList)
                        {
                            gi.Initialize(this.CurrentFlowProject.FlowProjectDataContext);
                        }

                        // The capture screen is bound to the new project's group images, and the
                        // previous image is cleared.
                        if (this.FlowController.CaptureController != null)
                        {
                            this.FlowController.CaptureController.CaptureDockPanel.pnlGroupPhotos.DataContext = this.CurrentFlowProject.FlowProjectDataContext.GroupImageList;
                            this.FlowController.CaptureController.CaptureDockPanel.pnlGroupPhotos.FlowController = this.FlowController;
                            this.FlowController.CaptureController.CaptureDockPanel.CurrentImagePanel.ClearCurrentImage();
                        }

                        // CurrentGroup is never left null: it is the first group, or an empty
                        // Group for a project without groups.
                        if (this.CurrentFlowProject != null)
                        {
                            if (this.CurrentFlowProject.GroupList != null && this.CurrentFlowProject.GroupList.Count > 0)
                            {
                                this.CurrentFlowProject.CurrentGroup = this.CurrentFlowProject.GroupList.FirstOrDefault();
                            }
                            else
                            {
                                this.CurrentFlowProject.CurrentGroup = new Group();
                            }
                        }

                        // Handlers attached to SubjectDataLoaded, for example by
                        // EditProjectPreferences or the import completion, run here.
                        CurrentFlowProject.SubjectList.RaiseSubjectDataLoaded();
                        this.UpdatedSavedSubjectCount();

                        // Removed images have their files moved back to the hot folder.
                        CurrentFlowProject.FlowProjectDataContext.SubjectImagesRemoved += new EventHandler<Flow.Lib.Helpers.EventArgs<IEnumerable<SubjectImage>>>(FlowProjectDataContext_SubjectImagesRemoved);

                        //log the number of saved subjects (or we may be on a new, nonsaved subject)
                        this.UpdatedSavedSubjectCount();
                        // Each add or remove in the subject list updates the counts in the master
                        // record and submits the master context.
                        this.CurrentFlowProject.SubjectList.CollectionChanged += new NotifyCollectionChangedEventHandler((s, e) =>
                            {
                                this.CurrentFlowProject.SavedSubjectCount = this.CurrentFlowProject.SubjectList.Count();
                                this.UpdatedSavedSubjectCount();
                                this._flowMasterDataContext.SubmitChanges(); 
                                
                            });

                        //chained so that the notify happens when the project is actually done loading.
                        this.SubjectList_CurrentChanged();

                        // Raised here, once setup is complete, because the CurrentFlowProject
                        // setter raises only IsProjectLoaded.
                        this.NotifyPropertyChanged("CurrentFlowProject");

                        // The subject data warning appears after the project is fully shown.
                        if (this.CurrentFlowProject.ProblemLoadingSubjectData)
                        {
                            FlowMessageBox fmb = new FlowMessageBox("Warning", "There was a problem loading some Subject Data in this project.\n\nYou may have some subjects that are missing required field data.");
                            fmb.CancelButtonVisible = false;
                            fmb.ShowDialog();
                        }

                        this._flowController.ApplicationPanel.IsEnabled = true;
                        // A loaded project enables the screens that work on it (the Project screen
                        // disables them while no project is loaded, as removing the project does).
                        this._flowController.ApplicationPanel.uxCapture.IsEnabled = true;
                        this._flowController.ApplicationPanel.uxEdit.IsEnabled = true;
                        this._flowController.ApplicationPanel.uxReports.IsEnabled = true;

                        Thread.Sleep(1000);
                        // Catalog work runs only when the project has a catalog. Errors in the
                        // repair and option marking are dropped.
                        if (this.CurrentFlowProject != null && this.CurrentFlowProject.FlowCatalog != null)
                        {
                            try
                            {
                                RepairFlowCatalogIssues();
                                
                                // An order option counts as used when at least one order row
                                // refers to its Guid. All others are marked unused.
                                foreach (FlowCatalogOption fco in this.CurrentFlowProject.FlowCatalog.FlowCatalogOrderOptionList)
                                {
                                    if (this.CurrentFlowProject.FlowProjectDataContext.OrderOrderOptions.Count(ooo => ooo.FlowCatalogOptionGuid == fco.FlowCatalogOptionGuid) > 0)
                                    {
                                        fco.UseOption = true;
                                    }
                                    else
                                    {
                                        fco.UseOption = false;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                //do nothing, usually backwards compat issue
                            }


                            // A project with no shipping option gets the first catalog shipping
                            // option marked as default. With no default, it stays empty.
                            if (this.CurrentFlowProject.FlowProjectDataContext.OrderShippingOptions.Count() == 0)
                            {
                                var shipOpts = this.CurrentFlowProject.FlowCatalog.FlowCatalogShippingOptionList.Where(so => so.NordaTiaCatalogOption.IsDefault == true);
                                if (shipOpts.Count() > 0)
                                {
                                    FlowCatalogOption fco = shipOpts.First();
                                    OrderShippingOption os = new OrderShippingOption();
                                    os.FlowCatalogOptionGuid = fco.FlowCatalogOptionGuid.Value;
                                    os.ResourceURL = fco.NordaTiaCatalogOption.ResourceURL;
                                    this.CurrentFlowProject.FlowProjectDataContext.OrderShippingOptions.InsertOnSubmit(os);
                                    this.CurrentFlowProject.FlowProjectDataContext.SubmitChangesLocal();
                                }
                            }
                            // Same rule for packaging: the first default packaging option is added
                            // only when the project has none.
                            if (this.CurrentFlowProject.FlowProjectDataContext.OrderPackagingOptions.Count() == 0)
                            {
                                var packOpts = this.CurrentFlowProject.FlowCatalog.FlowCatalogPackagingOptionList.Where(so => so.NordaTiaCatalogOption.IsDefault == true);
                                if (packOpts.Count() > 0)
                                {
                                    FlowCatalogOption fco = packOpts.First();
                                    OrderPackagingOption op = new OrderPackagingOption();
                                    op.FlowCatalogOptionGuid = fco.FlowCatalogOptionGuid.Value;
                                    op.ResourceURL = fco.NordaTiaCatalogOption.ResourceURL;
                                    this.CurrentFlowProject.FlowProjectDataContext.OrderPackagingOptions.InsertOnSubmit(op);
                                    this.CurrentFlowProject.FlowProjectDataContext.SubmitChangesLocal();
                                }
                            }
                        }

                        // Search fields are rebuilt from the project's subject fields before
                        // search is used.
                        CurrentFlowProject.UpdateProjectSubjectFieldListForSearch();

                        //set the image flag filter stuff
                        if(FlowMasterDataContext.PreferenceManager.Capture.UseAutoImageFlag == true && this.FlowController.CaptureController != null)
                        {
                            this.FlowController.CaptureController.DefaultImageFlag = null;
                            this.FlowController.CaptureController.CaptureDockPanel.cmbAutoImageFlag.SelectedIndex = 0; 
                        }

                        //initSubjectChangeWatcher
                        if(this.FlowController.CaptureController != null)
                        {
                            this.FlowController.CaptureController.initSubjectChangeWatcher();
                        }

                        this.FlowController.ApplicationPanel.Focus();

                        // Images archived for this project in the app data folder (spelled
                        // "HotFolderArchieve") are moved into the project's own HotFolderArchive.
                        // The app data folder is removed once it is empty.
                        string tempArchiveFolder = Path.Combine(FlowContext.FlowAppDataDirPath, "HotFolderArchieve", CurrentFlowProject.FileSafeProjectName);
                        if (Directory.Exists(tempArchiveFolder))
                        {
                            //move all files from this dir
                            string projectHotFolderArchiveDir = Path.Combine(CurrentFlowProject.DirPath, "HotFolderArchive");
                            if (!Directory.Exists(projectHotFolderArchiveDir))
                            {
                                Directory.CreateDirectory(projectHotFolderArchiveDir);
                            }

                            foreach (string file in Directory.GetFiles(tempArchiveFolder))
                            {
                                string archiveFile = Path.Combine(projectHotFolderArchiveDir, Path.GetFileName(file));
                                // A file with a new name is moved as is.
                                if (!File.Exists(archiveFile))
                                {
                                    File.Move(file, archiveFile);
                                }
                                else
                                {
                                    // Files with the same name are compared byte for byte. An
                                    // identical copy is deleted. A different one is moved under
                                    // the name with "_" and a six-character ticket added, so no
                                    // archived file is overwritten.
                                    bool filesAreEqual = File.ReadAllBytes(file).SequenceEqual(File.ReadAllBytes(archiveFile));
                                    if (filesAreEqual)
                                    {
                                        //dont allow duplicate images of the same name
                                        File.Delete(file);
                                    }
                                    else
                                    {
                                        //alter name and move
                                        archiveFile = Path.Combine(projectHotFolderArchiveDir, Path.GetFileNameWithoutExtension(file) + "_" + TicketGenerator.GenerateTicketString(6) + Path.GetExtension(file));
                                        File.Move(file, archiveFile);
                                    }
                                }
                            }

                            // The folder is deleted only when every file was moved or deleted, so
                            // any leftover keeps it for the next open.
                            if(Directory.GetFiles(tempArchiveFolder).Count() == 0)
                            {
                                Directory.Delete(tempArchiveFolder);
                            }
                        }

                        //if this.CurrentFlowProject has a missing catalog, warn the user
                        //currently AutoSYDEVEX will not work without the catalog
                        if(!allowReload && !IsNetworkProject && this.CurrentFlowProject != null)
                        {
                            // The missing-catalog check runs only for a normal open, not a reload
                            // or network project, at Background priority after other UI work. Only
                            // projects with live gallery images or orders are flagged.
                            CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                            {
                                if (FlowController.CaptureController != null)
                                {
                                    FlowController.CaptureController.UpdateGroupBehavior();
                                    FlowController.CaptureController.CaptureDockPanel.GroupPanel.GroupChanged();
                                }

                                logger.Info("Check for missing catalog");
                                if (this.CurrentFlowProject != null && CurrentFlowProject.FlowCatalog == null)
                                {
                                    // A missing catalog matters only when the project already has
                                    // live gallery images or order packages.
                                    if (CurrentFlowProject.GalleryLiveImageCount > 0 || (CurrentFlowProject.FlowProjectDataContext.OrderPackages != null && CurrentFlowProject.FlowProjectDataContext.OrderPackages.Count() > 0))
                                    {
                                        logger.Error("Project Has a missing catalog!!!!");
                                        FlowMessageBox fmbErrorDebug = new FlowMessageBox("Missing Catalog", "This Flow project has a missing catalog");
                                        fmbErrorDebug.CancelButtonVisible = false;
                                        fmbErrorDebug.ShowDialog();
                                    }
                                }
                                logger.Info("Done with check for missing catalog");
                            }));
                        }
                    }
                }));//end thread dispatch for project caputure

                //init subject data after all previews are done loading / error check all previews and data
                Thread.Sleep(2000);
                // Subject data is initialized after a two-second pause unless an export has
                // started, since an export would compete with it for the project.
                if (CurrentFlowProject != null && !CurrentFlowProject.ExportInProgress)
                {
                    this.initializeSubjectData();
                }

                logger.Info("Done loading Project Background Worker");
                if (CurrentFlowProject != null)
                {
                    // The project is prepared for export at the end of the load, on the UI thread.
                    CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        CurrentFlowProject.PrepareForExport();
                    }));
                }
            }), delegate { progressInfo.IsComplete = true; }); // the load has ended (an export waits for this)
            logger.Info("Done loading Project Main Thread");
        }

        /// <summary>
        /// PUD configurations only. Each project catalog option is matched to a master lab option
        /// by trimmed resource URL against trimmed map. Option keys and order image URLs that
        /// differ are corrected, and a save runs only when something changed. Load calls this
        /// inside a try whose errors it drops.
        /// </summary>
        private void RepairFlowCatalogIssues()
        {
            if (this.FlowMasterDataContext.IsPUDConfiguration)
            {
                bool somethingsNotRight = false;


                foreach (Control_FlowCatalogOption tempOpt in this.CurrentFlowProject.FlowProjectDataContext.Control_FlowCatalogOptions)
                {
                    // An option with a null map throws here and stops the repair. Load's catch
                    // drops that error.
                    NordaTiaCatalogOption opt = this.FlowMasterDataContext.NordaTiaCatalogOptions.FirstOrDefault(ico => ico.ResourceURL.Trim() == tempOpt.Map.Trim());
                    if (opt != null)
                    {
                        if (tempOpt.NordaTiaCatalogOptionPrimaryKey != opt.NordaTiaCatalogOptionID)
                        {
                            tempOpt.NordaTiaCatalogOptionPrimaryKey = opt.NordaTiaCatalogOptionID;
                            somethingsNotRight = true;
                        }

                        // Order image options that use this catalog option take the master URL, so
                        // orders point at the current resource.
                        foreach (OrderImageOption oio in this.CurrentFlowProject.FlowProjectDataContext.OrderImageOptions.Where(oio => oio.FlowCatalogOptionGuid == tempOpt.FlowCatalogOptionGuid))
                        {
                            if (oio.ResourceURL != opt.ResourceURL)
                            {
                                oio.ResourceURL = opt.ResourceURL;
                                somethingsNotRight = true;
                            }
                        }
                    }
                }
                


                // No save runs when every key and URL already matched.
                if (somethingsNotRight)
                {
                    this.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Copies a file by streams instead of File.Copy. The source is opened with
        /// FileShare.ReadWrite, so a database another process still has open for writing can be
        /// read.
        /// </summary>
        private void FileCopy(string source, string dest, bool overwrite)
        {
            if(overwrite && File.Exists(dest))
            {
                File.Delete(dest);
            }
            
            // If the source cannot be opened, the target has already been deleted, so the old
            // local copy is gone.
            // Both streams are closed even when a read or write fails.
            using (FileStream sourcestream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (FileStream newstream = new FileStream(dest, FileMode.Create))
            {
                // Copies one byte at a time. FileStream buffers the reads and writes, so this does
                // not mean one disk access per byte.
                int value; 
                while ((value = sourcestream.ReadByte()) != -1)  
                {              
                  newstream.WriteByte((byte)value); 
                }
            }
        }

        /// <summary>
        /// Touches each subject's data on the UI thread so it is loaded before search needs it,
        /// with a progress notice the user can cancel. The loop stops when the project closes, when
        /// initingSubjects is cleared elsewhere, or on cancel. It always ends with the flag cleared
        /// and the notice completed.
        /// </summary>
        public void initializeSubjectData()
        {
            // Set first so that waits in Load and MassUpdatePackageSummary hold off until this run
            // finishes.
            this.CurrentFlowProject.initingSubjects = true;

            IShowsNotificationProgress progressNotification = ObjectFactory.GetInstance<IShowsNotificationProgress>();

            int initSubjectCount = 0;
            if(this.CurrentFlowProject.SubjectList != null)
            {
                initSubjectCount = this.CurrentFlowProject.SubjectList.Count();
            }
            // A project without subjects gives a maximum of 0. The loop then never runs and the
            // notice completes straight away.
            NotificationProgressInfo progressInfo = new NotificationProgressInfo("Preparing Subjects", "Please Wait While we Initialize Subjects for Search...", 0, initSubjectCount, 1);

            progressInfo.NotificationProgress = progressNotification;
            progressInfo.AllowCancel = true;
            progressInfo.Display(true);
            progressInfo.Update("Initializing Subject {0} of {1}", 0, initSubjectCount, 1, true);

            // Reading the field list once on the UI thread loads it in a single query before the
            // per-subject loop.
            this.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Background, new Action(() => 
            {
                var s = this.CurrentFlowProject.ProjectSubjectFieldList;//preload all in one hit
            }));

            int i = 0;
            while(i < initSubjectCount)
            {
                // Checked before each subject, so clearing the flag elsewhere stops the loop
                // within one subject.
                if (
                    this.CurrentFlowProject == null ||
                    this.CurrentFlowProject.initingSubjects != true ||
                progressInfo.IsCanceled == true)
                {
                    break;
                }

                Subject subject = this.CurrentFlowProject.SubjectList[i];

                progressInfo++;
                i++;
                try
                {
                    // Each subject's data is read on the UI thread at Background priority, so user
                    // input runs between subjects. The read is skipped if the project closed or
                    // the flag was cleared meanwhile.
                    this.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        if (this.CurrentFlowProject == null || this.CurrentFlowProject.initingSubjects == false)
                        {
                            
                        }
                        else
                        {
                            var sd = subject.SubjectData;
                        }
                    }));
                }
                catch (Exception exw)
                {
                    // An error clears the flag, so the next check leaves the loop.
                    this.CurrentFlowProject.initingSubjects = false;
                    progressInfo.Complete("Done Initializing Subjects");
                }
            }

            // The flag is cleared again at the end for a project that is still open, covering a
            // cancel and a normal finish alike.
            if(this.CurrentFlowProject != null)
            {
                this.CurrentFlowProject.initingSubjects = false;
            }            

            progressInfo.Complete("Done Initializing Subjects");
        }

        /// <summary>
        /// Uses the open project. The overload below reads the project's connection and ImageList.
        /// </summary>
        public void UpdatedSavedSubjectCount()
        {
            UpdatedSavedSubjectCount(CurrentFlowProject);
        }

            /// <summary>
            /// Writes the subject count, image count and SYDEVEX-uploaded image count for a project
            /// into its master record. It reuses the current project's open connection, and
            /// otherwise opens the project's own connection. An image counts as uploaded when its
            /// SYDEVEX id is longer than 3 characters.
            /// </summary>
            public void UpdatedSavedSubjectCount(FlowProject proj)
        {
            proj.FlowMasterDataContext = FlowMasterDataContext;
            if (CurrentFlowProject != null
                 && CurrentFlowProject.FlowProjectDataContext != null
                 && CurrentFlowProject.FlowProjectDataContext.Connection != null
                 && CurrentFlowProject.FlowProjectDataContext.Connection.State == System.Data.ConnectionState.Open)
            {
                System.Data.SqlServerCe.SqlCeConnection c = CurrentFlowProject.FlowProjectDataContext.Connection as System.Data.SqlServerCe.SqlCeConnection;
                // The subject count comes from the database rows, while the image counts come from
                // the in-memory ImageList.
                SqlCeResultSet resultSet = new SqlCeCommand("select count(*) from Subject", c).ExecuteResultSet(ResultSetOptions.None);

                while (resultSet.Read())
                {
                    int count = resultSet.GetInt32(0);
                    if (this._flowMasterDataContext.FlowProjects.Any(fp => fp.FlowProjectGuid == proj.FlowProjectGuid))
                    {
                        this._flowMasterDataContext.FlowProjects.First(fp => fp.FlowProjectGuid == proj.FlowProjectGuid).SavedSubjectCount = count;
                        this._flowMasterDataContext.FlowProjects.First(fp => fp.FlowProjectGuid == proj.FlowProjectGuid).SavedImageCount = proj.ImageList.Count;
                        this._flowMasterDataContext.FlowProjects.First(fp => fp.FlowProjectGuid == proj.FlowProjectGuid).UploadedImageCount = proj.ImageList.Count(i => (!String.IsNullOrEmpty(i.SydevexSubjectImageID) && i.SydevexSubjectImageID.Length > 3));

                        this._flowMasterDataContext.SubmitChanges();
                    }
                }
            }
            else
            {
                // A project without an open connection gets its own connection, which is closed
                // and disposed after the counts are written.
                SqlCeConnection conn = new SqlCeConnection(proj.ConnectionString);
                conn.Open();
                SqlCeResultSet resultSet = new SqlCeCommand("select count(*) from Subject", conn).ExecuteResultSet(ResultSetOptions.None);

                while (resultSet.Read())
                {
                    int count = resultSet.GetInt32(0);
                    if (this._flowMasterDataContext.FlowProjects.Any(fp => fp.FlowProjectGuid == proj.FlowProjectGuid))
                    {
                        this._flowMasterDataContext.FlowProjects.First(fp => fp.FlowProjectGuid == proj.FlowProjectGuid).SavedSubjectCount = count;
                        if (proj != null && proj.ImageList != null)
                        {
                            this._flowMasterDataContext.FlowProjects.First(fp => fp.FlowProjectGuid == proj.FlowProjectGuid).SavedImageCount = proj.ImageList.Count;
                            this._flowMasterDataContext.FlowProjects.First(fp => fp.FlowProjectGuid == proj.FlowProjectGuid).UploadedImageCount = proj.ImageList.Count(i => (!String.IsNullOrEmpty(i.SydevexSubjectImageID) && i.SydevexSubjectImageID.Length > 3));
                        }
                        this._flowMasterDataContext.SubmitChanges();
                    }
                }
                // The connection is closed only after the result has been read. An exception
                // before this point leaves it open.
                conn.Close();
                conn.Dispose();
            }            
        }  

        private void SubjectList_CurrentChanged(object sender, EventArgs e)
        {
            this.SubjectList_CurrentChanged();
        }

        /// <summary>
        /// The images of the subject at the saved index are cleared to free them. The list's
        /// current position is then stored as the new index and saved. For example, a saved index
        /// of 2 with the list now at 4 clears subject 2's images and saves 4.
        /// </summary>
        private void SubjectList_CurrentChanged()
        {
            int prefIndex = FlowMasterDataContext.PreferenceManager.Application.CurrentSubjectIndex;
            // The saved index must point inside the list. A negative or too large index skips the
            // clearing.
            if (prefIndex >= 0
                && this.CurrentFlowProject.SubjectList != null
                && this.CurrentFlowProject.SubjectList.HasItems
                && this.CurrentFlowProject.SubjectList.Count > 0
                && FlowMasterDataContext.PreferenceManager.Application.CurrentSubjectIndex < this.CurrentFlowProject.SubjectList.Count)
            {
                foreach (SubjectImage currentImage in this.CurrentFlowProject.SubjectList[FlowMasterDataContext.PreferenceManager.Application.CurrentSubjectIndex].SubjectImages)
                {
                    currentImage.ClearImage();
                }
            }

            // Preferences are saved only when the position actually changed.
            if (FlowMasterDataContext.PreferenceManager.Application.CurrentSubjectIndex != this.CurrentFlowProject.SubjectList.CurrentPosition)
            {
                FlowMasterDataContext.PreferenceManager.Application.CurrentSubjectIndex = this.CurrentFlowProject.SubjectList.CurrentPosition;
                FlowMasterDataContext.SavePreferences();
            }
        }

        /// <summary>
        /// Version sync is off and reload on, so Load does not stop early for the same project.
        /// </summary>
        public void ReLoadCurrentProject()
        {
            this.Load(this.CurrentFlowProject, false, true);
            logger.Info("Reloaded current project");
        }

        /// <summary>
        /// Stamps the dates and adds the template to the master list. It does not submit, so
        /// SaveProjectTemplate must follow for the template to be stored.
        /// </summary>
        public void GenerateProjectTemplate()
        {
            this._currentProjectTemplate.DateCreated = DateTime.Now;
            this._currentProjectTemplate.DateModified = DateTime.Now;
            this._flowMasterDataContext.ProjectTemplateList.Add(this._currentProjectTemplate);

            logger.Info("Generated new project template: id={0} desc='{1}'", this._currentProjectTemplate.ProjectTemplateID, this._currentProjectTemplate.ProjectTemplateDesc);
        }

        /// <summary>
        /// A new template is added to the master list first. SubmitChanges then saves new and
        /// changed templates alike.
        /// </summary>
        internal void SaveProjectTemplate()
        {
            if (this._currentProjectTemplate.IsNew)
            {
                GenerateProjectTemplate();
            }
            this._currentProjectTemplate.DateModified = DateTime.Now;
            this._flowMasterDataContext.SubmitChanges();
            logger.Info("Saved project template: id={0} desc='{1}'", this._currentProjectTemplate.ProjectTemplateID, this._currentProjectTemplate.ProjectTemplateDesc);
        }

        /// <summary>
        /// Files of removed images go back to the hot folder under their own names, and the SYDEVEX
        /// image numbers on the capture screen are refreshed.
        /// </summary>
        private void FlowProjectDataContext_SubjectImagesRemoved(object sender, Flow.Lib.Helpers.EventArgs<IEnumerable<SubjectImage>> e)
        {
            foreach (SubjectImage image in e.Data)
            {
                MoveFile(image.ImagePath, Path.Combine(FlowContext.FlowHotFolderDirPath, image.ImageFileName));
            }
            this.FlowController.ApplicationPanel.UpdateSYDEVEXImageNumbersInCapture(false);


        }

        /// <summary>
        /// Moves a file, and after a failure asks the user whether to try again. It keeps going
        /// until the move works or the user declines. The prompt runs on the open project's
        /// dispatcher, so a project must be open.
        /// </summary>
        public void MoveFile(string sourceFilePath, string destFilePath)
        {
            var keepTrying = true;
            while (keepTrying)
            {
                try
                {
                    IOUtil.MoveFile(sourceFilePath, destFilePath);
                    keepTrying = false;
                }
                catch (Exception e)
                {
                    keepTrying = false;
                    // Invoke waits for the answer, so keepTrying is set before the loop checks it
                    // again.
                    CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        bool? tryAgain = new FlowMessageBox("Problem Moving File", "Flow could not remove the old file after it was copied to the new location.\n\n" + sourceFilePath + "\n\nWould you like to try and remove the old file again?"){ buttonOkay = { Content = "Try Again"}}.ShowDialog();
                        if (tryAgain == true)
                        {
                            keepTrying = true;
                        }
                        else
                        {
                            keepTrying = false;
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Deletes with the default warning and the confirmation dialog.
        /// </summary>
        internal void DeleteProject(FlowProject flowProject)
        {
            this.DeleteProject(flowProject, null, true, false);
        }

        /// <summary>
        /// abortDelete shows an error and stops. Otherwise, after confirmation, the project is
        /// removed from the master database before its files are deleted. The project lists are
        /// rebuilt and the main panel shown even when the user cancels.
        /// </summary>
        internal void DeleteProject(FlowProject flowProject, string message, bool showMessage, bool abortDelete)
        {
            if (abortDelete)
            {
                var alert = new FlowMessageBox("Deleting Project", "There was an Error, the project can't be deleted at this time");
                alert.CancelButtonVisible = false;
                alert.ShowDialog();
                return;
            }

            if (message == null)
            {
                message = "Are you sure you want to delete this project from Flow?" +
                          "\n\nTHIS CANNOT BE UNDONE!";
            }

            bool confirmed = true;

            // With showMessage false there is no prompt, and the delete counts as confirmed.
            if (showMessage)
            {
                var confirm = new FlowMessageBox("Deleting Project", message);
                confirm.setButtonText("Delete", "Cancel");
                confirm.setConfirmationText("I am positive I want to remove this project from my computer");
                bool? result = confirm.ShowDialog();
                confirmed = result.Value;
            }

            if (confirmed)
            {
                logger.Info("Deleting project: name='{0}' guid={1}", flowProject.FlowProjectName, flowProject.FlowProjectGuid);

                // The master record is removed and saved first, so the project leaves the list
                // even if deleting its files fails.
                this.FlowMasterDataContext.DetachProject(flowProject);
                this.FlowMasterDataContext.SubmitChanges();

                try
                {
                    // A network project loses only its local database copy. The server copy is not
                    // touched. A local project loses its whole folder.
                    if (flowProject.IsNetworkProject == true)
                    {
                        File.Delete(flowProject.LocalDBPath);
                    }
                    else
                    {
                        Directory.Delete(flowProject.DirPath, true);
                    }
                }
                catch (Exception e)
                {
                    logger.WarnException("Problem deleting project, ignoring", e);
                }
            }

            // Deleting the open project closes it and disables Capture, Edit and Reports.
            if (confirmed && flowProject == this.CurrentFlowProject)
            {
                this.CurrentFlowProject = null;
                this._mainProjectPanel.FlowController.ApplicationPanel.uxCapture.IsEnabled = false;
                this._mainProjectPanel.FlowController.ApplicationPanel.uxEdit.IsEnabled = false;
                this._mainProjectPanel.FlowController.ApplicationPanel.uxReports.IsEnabled = false;
                this.NotifyPropertyChanged("IsProjectLoaded");
            }
            // The filtered list is cleared, rebuilt, then set to every master project, so the list
            // shows all projects after a delete.
            this.FlowMasterDataContext.FilteredFlowProjectList = null;
            this.FlowMasterDataContext.RefreshFilteredProjectList();
            this.FlowMasterDataContext.RefreshOrgList();
            this.FlowMasterDataContext.FilteredFlowProjectList = this.FlowMasterDataContext.FlowProjects.ToList();
            this._mainProjectPanel.FlowController.ApplicationPanel.UpdateLayout();

            // Runs on every path except abortDelete, including a cancel.
            this.FlowController.ApplicationPanel.ShowMainProjectPanel();
        }

        /// <summary>
        /// The overloads default to not batch mode and skipping verification.
        /// </summary>
        internal void ArchiveDeleteProject(FlowProject flowProject)
        {
            this.ArchiveDeleteProject(flowProject, false);
        }


        internal void ArchiveDeleteProject(FlowProject flowProject, bool batchmode)
        {
            this.ArchiveDeleteProject(flowProject, batchmode, true);
        }
        /// <summary>
        /// Archives a project and then deletes it. A project whose folder is gone has only its
        /// master record deleted. An archive folder must be set. The open project is exported at
        /// once, while any other project is loaded first and exported once its subject data has
        /// loaded.
        /// </summary>
        internal void ArchiveDeleteProject(FlowProject flowProject, bool batchmode, bool skipVerification)
        {
            // With no folder left there is nothing to archive, so only the record is removed.
            if (!Directory.Exists(flowProject.DirPath))
            {
                this.FlowMasterDataContext.FlowProjects.DeleteOnSubmit(flowProject);
                this.FlowMasterDataContext.SubmitChanges();
                return;
            }

            // A null setting stops with a message. An archive folder that does not exist yet is
            // created.
            string archiveFolder = this.FlowMasterDataContext.PreferenceManager.Application.ProjectArchiveDirectory;
            if (archiveFolder == null)
            {
                FlowMessageBox fmb = new FlowMessageBox("Archive Folder not Specified", "Before archiving a project,\nplease specify an archive folder in Preferences -> Application");
                fmb.CancelButtonVisible = false;
                fmb.ShowDialog();
                return;
            }

            if (!Directory.Exists(archiveFolder))
            {
                Directory.CreateDirectory(archiveFolder);
            }
            // The open project is prepared and exported at once.
            if (flowProject == this.CurrentFlowProject)
            {
                flowProject.PrepareForExport();
                this.ExportAfterPrepare(flowProject, archiveFolder, batchmode, skipVerification);
            }
            else
            {
                // Loading makes this project current. The export waits for SubjectDataLoaded so
                // the archive includes the loaded subject data.
                this.Load(flowProject);
                flowProject.Connect(this.FlowMasterDataContext);

                flowProject.FlowProjectDataContext.InitSubjectList();

                flowProject.FlowProjectDataContext.SubjectDataLoaded += (a, b) =>
                {
                    flowProject.PrepareForExport();
                    this.ExportAfterPrepare(flowProject, archiveFolder, batchmode, skipVerification);
                };
            }
        }

        /// <summary>
        /// Only one export runs at a time. A call while one is running returns without exporting.
        /// When the export ends, DeleteProject runs with the export's arguments, then the flag is
        /// cleared.
        /// </summary>
        private void ExportAfterPrepare(FlowProject flowProject, string archiveFolder, bool batchmode, bool skipVerification)
        {
            // A second request while IsExporting is set is dropped without a message.
            if (IsExporting)
            {
                return;
            }
            IsExporting = true;
            ProjectExporter exporter = new ProjectExporter(flowProject, archiveFolder, this.FlowMasterDataContext);
            exporter.BatchMode = batchmode;
            exporter.SkipVerification = skipVerification;
            
            // Handlers run in the order added, so the project is deleted before IsExporting is
            // cleared. The delegate's four arguments match DeleteProject's project, message,
            // showMessage and abortDelete parameters.
            exporter.ExportComplete += new ProjectExporter.ExportCompleteDelegate(DeleteProject);
            exporter.ExportComplete += new ProjectExporter.ExportCompleteDelegate((FlowProject a, string b, bool c, bool d) => { IsExporting = false; });
            exporter.BeginAsyncExportProject();
        }

        public bool IsUploading { get; set; }

        /// <summary>
        /// Number of subjects left by the last filter applied in the filter panel.
        /// </summary>
        public int FilterRecordCount { get; set; }

        internal void UpdateAllProjectsSearchResults()
        {
            NotifyPropertyChanged("AllProjectsSearchResults");
        }

        /// <summary>
        /// Makes the first subject whose TicketCode exactly matches current and returns true. A
        /// match is case-sensitive. With no match the current subject stays and the result is
        /// false.
        /// </summary>
        public bool GotoTicketID(string ticketId)
        {
            var item = from s in this.FlowController.ProjectController.CurrentFlowProject.SubjectList where s.TicketCode == ticketId select s;
            if (item != null && item.Count() > 0)
            {
                this.FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem = item.First();
                return true;
            }
            return false;
        }

        public bool IsExporting { get; set; }


        /// <summary>
        /// Sends a GET with the customer's credentials and a 15-second timeout and returns the
        /// response body. Up to five tries are made on WebException. After the fifth it returns
        /// null. Other exceptions reach the caller.
        /// </summary>
        private string GetJson(string uri, string custId, string custPw, string postData)
        {
            logger.Info("a " + uri);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Credentials = new NetworkCredential(custId, custPw);
            request.Headers.Add("x-iq-token", "YOUR_IQ_TOKEN");
            request.KeepAlive = false;
            request.Headers.Add("x-iq-user", custId);
            request.Timeout = 15000;
            request.Method = "GET";
            // The same request object is sent again on each try, with no pause in between.
            int trys = 0;
            while (trys < 5)
            {
                try
                {
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    string jsonResponse = reader.ReadToEnd();
                    reader.Close();
                    response.Close();
                    return jsonResponse;
                }
                catch (WebException e)
                {
                    trys++;
                    continue;
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the cached overlay and raises the notice, so the next read builds it again from
        /// the current image and preferences.
        /// </summary>
        public void UpdateOverlayImage()
        {
            this._overlayImage = null;
            this.NotifyPropertyChanged("OverlayImage");
        }

        private BitmapImage _overlayImage;
        /// <summary>
        /// Built once and cached until UpdateOverlayImage. A wide image gets the horizontal overlay
        /// and any other the vertical one. With no overlay set, the first file in the overlays
        /// folder is used, and an empty folder throws. Null is returned, and nothing cached, while
        /// no image is selected.
        /// </summary>
        public BitmapImage OverlayImage
        {
            get
            {
                if (this._overlayImage == null)
                {
                    string overlaysDir = this.FlowMasterDataContext.PreferenceManager.Edit.OverlaysDirectory;
                    string overlayPath = "";

                    SubjectImage currSubImage = this.FlowController._imageAdjustments.CurrentImage;
                    if (currSubImage == null)
                    {
                        return null;
                    }
                    // An image without a thumbnail counts as not wide and gets the vertical
                    // overlay.
                    if (currSubImage.FlowImage.Thumbnail != null && currSubImage.FlowImage.Thumbnail.Width > currSubImage.FlowImage.Thumbnail.Height)
                    {
                        overlayPath = this.FlowMasterDataContext.PreferenceManager.Edit.CurrentAdjustHorizontalImageOverlay;
                    }
                    else
                    {
                        overlayPath = this.FlowMasterDataContext.PreferenceManager.Edit.CurrentAdjustImageOverlay;
                    }

                    string overlay;
                    // A stored name is combined with the overlays folder. The fallback already
                    // holds a full path from GetFiles.
                    if (overlayPath != null)
                    {
                        overlay = System.IO.Path.Combine(overlaysDir, overlayPath);
                    }
                    else
                    {
                        overlay = Directory.GetFiles(overlaysDir)[0];
                        overlayPath = overlay;
                    }

                    String overlayFileName = overlay;
                    this._overlayImage = new BitmapImage();

                    // A missing file leaves an empty BitmapImage in the cache, so nothing shows
                    // until UpdateOverlayImage clears it.
                    if (File.Exists(overlayFileName))
                    {
                        this._overlayImage.BeginInit();
                        this._overlayImage.UriSource = new Uri(overlayFileName);
                        this._overlayImage.DecodePixelHeight = 300; //resize the height, because we need to limit things to memory caches, this is like 75KB instead of 1.7MB
                        this._overlayImage.EndInit();
                    }
                }
                return this._overlayImage;
            }
        }

        /// <summary>
        /// Makes sure the open project has a gallery. A new one gets built-in defaults, overridden
        /// from the configuration fetched from the online ordering service when a customer id is
        /// set, and is then saved. The gallery's shipping flags and empty fields are then repaired.
        /// </summary>
        public void initOnlineGallerySettings()
        {
            if (this.CurrentFlowProject == null)
            {
                return;
            }

            ProjectGallery currFlowProjectGallery;


            // The defaults apply only when the project has no gallery. An existing gallery keeps
            // its settings and only goes through the repairs below.
            if (this.CurrentFlowProject != null && this.CurrentFlowProjectGallery == null)
            {
                string loginURL = this.FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaLoginURL;
                string custId = FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerID;
                string custPw = FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerPassword;

                ProjectGallery gal = new ProjectGallery(this.CurrentFlowProject.FlowProjectGuid, this.CurrentFlowProject.FlowProjectName);
                gal.DirectShip = false;
                gal.CustomerChoiceShip = false;
                gal.PickupShip = true;
                gal.OneImagePerPackage = true;
                gal.GalleryPassword = "";
                gal.WelcomeImage = this.FlowMasterDataContext.PreferenceManager.Upload.OnlineOrder.WelcomeImagePath;
                gal.WelcomeText = "Welcome to Online Ordering";
                gal.SwitchShipping = false;
                gal.SwitchShippingDate = DateTime.Now.AddDays(45);
                gal.ShowBWSepia = false;
                gal.DisableFullControlCropping = true;//this is now auto cropping for us!
                gal.ShippingCost = Convert.ToDecimal(6.5);
                gal.HandlingCost = Convert.ToDecimal(3.75);
                gal.TaxRate = Convert.ToDecimal(5.25);
                gal.TaxShipping = false;
                gal.WatermarkText = "";
                gal.WatermarkLocation = "middle-center";
                gal.PickupText = "School";
                gal.EventDate = DateTime.Today;
                gal.ExpirationDate = DateTime.Today.AddMonths(3);
                gal.Keyword = "key";
                gal.MinOrderAmount = 1M;
                gal.ShippingLabel = "Shipping";
                gal.HandlingLabel = "Handling";
                gal.HandlingRateType = "percent";
                gal.TaxLabel = "Tax";
                gal.TaxAllOrders = false;
                gal.OrderThankyouMessage = "Thank You!";
                gal.DisableCropping = true;
                gal.DefaultShowImageName = true;
                gal.Theme = "black";
                gal.Wallpaper = "https://nordatia.s3.amazonaws.com/vando/wallpapers/school01.jpg";
                gal.ApplyCrops = true;
                gal.DoNotUpdateExistingPricesheet = true;

                // Without a customer id the defaults are saved as they are.
                if (!string.IsNullOrEmpty(custId))
                {
                    string final = loginURL + "/" + custId + "?filter=IQ";
                    string json = this.GetJson(final, custId, custPw, "");

                    // Only responses longer than 65 characters are parsed. Shorter ones, or a
                    // failed request, leave the defaults in place.
                    if (json != null && json.Length > 65)
                    {
                        JsonObject tempJson = new JsonParser(new StringReader(json), true).ParseObject();

                        gal.MinOrderAmount = Convert.ToDecimal(((JsonNumber)((JsonObject)tempJson["galleryConfig"])["min-order-amount"]).Value);
                        gal.ShippingLabel = ((JsonObject)tempJson["galleryConfig"])["shipping-label"].ToString();
                        gal.HandlingLabel = ((JsonObject)tempJson["galleryConfig"])["handling-label"].ToString();
                        gal.HandlingRateType = ((JsonObject)tempJson["galleryConfig"])["handling-rate-type"].ToString();
                        gal.TaxLabel = ((JsonObject)tempJson["galleryConfig"])["tax-label"].ToString();
                        gal.TaxAllOrders = ((JsonBoolean)((JsonObject)tempJson["galleryConfig"])["tax-all-orders"]).Value;
                        gal.OrderThankyouMessage = ((JsonObject)tempJson["galleryConfig"])["order-thankyou-message"].ToString();
                        gal.DisableCropping = ((JsonBoolean)((JsonObject)tempJson["galleryConfig"])["disable-cropping"]).Value;
                        gal.DefaultShowImageName = ((JsonBoolean)((JsonObject)tempJson["galleryConfig"])["default-show-image-names"]).Value;
                        // "pickup" and "direct" choose those modes. Any other value gives customer
                        // choice.
                        if (((JsonObject)tempJson["galleryConfig"])["shipmentType"].ToString() == "pickup")
                        {
                            gal.PickupShip = true;
                            gal.DirectShip = false;
                            gal.CustomerChoiceShip = false;
                        }
                        else if (((JsonObject)tempJson["galleryConfig"])["shipmentType"].ToString() == "direct")
                        {
                            gal.PickupShip = false;
                            gal.DirectShip = true;
                            gal.CustomerChoiceShip = false;
                        }
                        else
                        {
                            gal.PickupShip = false;
                            gal.DirectShip = false;
                            gal.CustomerChoiceShip = true;
                        }

                        // A date in the form of eight digits (year, month, day) turns on the
                        // switch to shipping. A null value turns it off and clears the date.
                        if (((JsonObject)tempJson["galleryConfig"])["shipStartDate"] != JsonNull.Null)
                        {
                            gal.SwitchShippingDate = DateTime.ParseExact(((JsonObject)tempJson["galleryConfig"])["shipStartDate"].ToString(), "yyyyMMdd", CultureInfo.CurrentCulture);
                            gal.SwitchShipping = true;
                        }
                        else
                        {
                            gal.SwitchShippingDate = null;
                            gal.SwitchShipping = false;
                        }
                        gal.PickupText = ((JsonObject)tempJson["galleryConfig"])["pickupLabel"].ToString();

                        // Zero or negative amounts become 0. For example, a shipping value of -1
                        // is stored as 0.
                        if (((JsonNumber)((JsonObject)tempJson["galleryConfig"])["shipping"]).Value > 0)
                        {
                            gal.ShippingCost = Convert.ToDecimal(((JsonNumber)((JsonObject)tempJson["galleryConfig"])["shipping"]).Value);
                        }
                        else
                        {
                            gal.ShippingCost = 0;
                        }
                        if (((JsonNumber)((JsonObject)tempJson["galleryConfig"])["handling"]).Value > 0)
                        {
                            gal.HandlingCost = Convert.ToDecimal(((JsonNumber)((JsonObject)tempJson["galleryConfig"])["handling"]).Value);
                        }
                        else
                        {
                            gal.HandlingCost = 0;
                        }
                        if (((JsonNumber)((JsonObject)tempJson["galleryConfig"])["tax"]).Value > 0)
                        {
                            gal.TaxRate = Convert.ToDecimal(((JsonNumber)((JsonObject)tempJson["galleryConfig"])["tax"]).Value);
                        }
                        else
                        {
                            gal.TaxRate = 0;
                        }
                        if (((JsonNumber)((JsonObject)tempJson["galleryConfig"])["handling"]).Value > 0)
                        {
                            gal.HandlingCost = Convert.ToDecimal(((JsonNumber)((JsonObject)tempJson["galleryConfig"])["handling"]).Value);
                        }
                        else
                        {
                            gal.HandlingCost = 0;
                        }
                        gal.TaxShipping = ((JsonBoolean)((JsonObject)tempJson["galleryConfig"])["tax-shipping"]).Value;
                        gal.ShowBWSepia = ((JsonBoolean)((JsonObject)tempJson["galleryConfig"])["show-bw-sepia"]).Value;
                        gal.Theme = ((JsonObject)tempJson["galleryConfig"])["theme"].ToString();
                        gal.Wallpaper = ((JsonObject)tempJson["galleryConfig"])["wallpaper"].ToString();
                    }
                }

                // Only a new gallery is inserted and saved here. The repairs below change the
                // gallery without saving it.
                this.CurrentFlowProject.FlowProjectDataContext.ProjectGalleries.InsertOnSubmit(gal);
                this.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            }


            currFlowProjectGallery = this.CurrentFlowProjectGallery;

            #region check and repair bad data in project gallery table
            // Repairs the shipping flags. For example, all three false gives (true != false), so
            // pickup is switched on. A single flag set on its own gives false and is left alone.
            if ((currFlowProjectGallery.DirectShip == currFlowProjectGallery.PickupShip) != currFlowProjectGallery.CustomerChoiceShip)
            {
                currFlowProjectGallery.PickupShip = true;
            }

            // Empty older fields get the same defaults a new gallery gets.
            if (currFlowProjectGallery.WatermarkLocation == null)
            {
                currFlowProjectGallery.WatermarkLocation = "middle-center";
            }

            if (currFlowProjectGallery.OneImagePerPackage == null)
            {
                currFlowProjectGallery.OneImagePerPackage = true;
            }

            if (currFlowProjectGallery.PickupText == null || currFlowProjectGallery.PickupText.Length < 1)
            {
                currFlowProjectGallery.PickupText = "School";
            }

            if (currFlowProjectGallery.ApplyCrops == null)
            {
                currFlowProjectGallery.ApplyCrops = true;
            }

            bool test = currFlowProjectGallery.DoNotUpdateExistingPricesheet;
            #endregion
        }

        public void FixMisMatchedOrderedPackageProducts()
        {
        }

        /// <summary>
        /// Reattaches JPG files in the image folder that no subject image refers to. Each name is
        /// split on "_", or on "-" when there is no "_". The first part is taken as the last name
        /// and the second as the first name. When exactly one subject's formal name matches, the
        /// image is assigned to it and saved.
        /// </summary>
        internal void FixOrphanedImages()
        {
            logger.Info("Started fixing orphaned images");
            int count = 0;
            // The extension check ignores case and looks for "jpg" at the end of the name.
            foreach (string path in Directory.GetFiles(CurrentFlowProject.ImageDirPath).ToList())
            {
                if (path.ToLower().EndsWith("jpg"))
                {
                    bool found = false;
                    string filename = new FileInfo(path).Name;
                    // File names are compared without case, so a referenced file is never treated
                    // as orphaned because of case.
                    if (!this.CurrentFlowProject.FlowProjectDataContext.SubjectImages.Any(si => si.ImageFileName.ToLower() == filename.ToLower()))
                    {
                        //orhpaned imgage!!!
                        string[] filenameParts = filename.Split('_');
                        // The '-' split is used only when '_' gives fewer than two parts. Names
                        // with neither separator are skipped.
                        if (filenameParts.Count() < 2)
                        {
                            filenameParts = filename.Split('-');
                        }
                        if (filenameParts.Count() > 1)
                        {
                            string firstname = filenameParts[1];
                            string lastname = filenameParts[0];

                            List<Subject> matches = new List<Subject>();
                            foreach (Subject s in this.CurrentFlowProject.FlowProjectDataContext.Subjects)
                            {
                                // For example, "lastname_firstname_1.jpg" matches a subject whose
                                // formal name is "lastname, firstname", ignoring case.
                                if (s.FormalFullName.ToLower() == lastname.ToLower() + ", " + firstname.ToLower())
                                {
                                    matches.Add(s);
                                }
                            }

                            // With several matches, the one subject that already has images is
                            // chosen. If none, or more than one, has images, nothing is assigned.
                            if (matches.Count > 1)
                            {
                                //check and see if only 1 subject has an image, pontentially that is the right one!
                                List<Subject> assignedMatches = new List<Subject>();
                                foreach (Subject ms in matches)
                                {
                                    if (ms.HasAssignedImages)
                                    {
                                        assignedMatches.Add(ms);
                                    }
                                }

                                if (assignedMatches.Count == 1)
                                {
                                    matches = assignedMatches;
                                }
                            }

                            // Each assignment is saved straight away, so an error later keeps the
                            // images already fixed.
                            if (matches.Count == 1)
                            {
                                count++;
                                matches[0].AssignImage(filename, true, FlowMasterDataContext.LoginID);
                                found = true;
                                this.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                            }
                        }

                    }
                }
            }


            logger.Info("Done fixing orphaned images");
            // The count shows only the images assigned in this run.
            new FlowMessageBox("fix image", "Done fixing orphaned images: " + count) { CancelButtonVisible = false }.ShowDialog();
        }

        /// <summary>
        /// Replaces a JPG subject image with a PNG of the same name. For example, 'a.png' is
        /// matched to 'a.JPG', then to 'a_1.JPG', ignoring case. Green-screen settings are cleared,
        /// the subject is flagged for merge, and SYDEVEX-synced images are marked for another sync.
        /// For group images the group and every member are repointed too.
        /// </summary>
        internal void JpgPngSwap(string pngFilePath, string remoteimageservicestatus)
        {
            string incomingFilename = new FileInfo(pngFilePath).Name;
            string jpgFileName = incomingFilename.Replace(".png", ".JPG");
            
            logger.Info("Swapping incoming: " + incomingFilename + " With existing: " + jpgFileName);
            // File names are compared without case. The "_1" form is tried only when the plain
            // name finds nothing.
            SubjectImage si = this.CurrentFlowProject.FlowProjectDataContext.SubjectImages.FirstOrDefault(i => i.ImageFileName.ToLower() == jpgFileName.ToLower());
            if (si == null)
            {
                logger.Info("Had to search for the _1 version of the file");
                jpgFileName = incomingFilename.Replace(".png", "_1.JPG");
                si = this.CurrentFlowProject.FlowProjectDataContext.SubjectImages.FirstOrDefault(i => i.ImageFileName.ToLower() == jpgFileName.ToLower());
            }

            if (si != null)
            {
                si.ImagePath = pngFilePath;
                si.ImagePathFullRes = pngFilePath;
                si.ImageFileName = incomingFilename;
                si.GreenScreenSettings = null;

                si.DateModified = DateTime.Now;

                si.Subject.FlagForMerge = true;
                si.Subject.DateModified = DateTime.Now;
                if (!string.IsNullOrEmpty(si.SydevexSubjectImageID))
                {
                    si.ReSydevex = true;
                }

                if (si.IsGroupImage)
                {
                    si.GroupImage.ImagePath = pngFilePath;
                    si.GroupImage.ImageFileName = (new FileInfo(pngFilePath)).Name;

                    foreach (SubjectImage member in si.GroupImage.GetSubjectImageList)
                    {
                        member.ImagePath = pngFilePath;
                        member.ImagePathFullRes = pngFilePath;
                        member.ImageFileName = (new FileInfo(pngFilePath)).Name;
                        member.GreenScreenSettings = null;

                        member.DateModified = DateTime.Now;

                        member.Subject.FlagForMerge = true;
                        member.Subject.DateModified = DateTime.Now;

                        member.RefreshImage();

                        member.Subject.ClearGSCache(Path.Combine(this.CurrentFlowProject.ImageDirPath, "PLCache", "GreenScreen"));
                    }
                    si.GroupImage.RefreshImage();
                }

                si.Subject.ClearGSCache(Path.Combine(this.CurrentFlowProject.ImageDirPath, "PLCache", "GreenScreen"));

                // The remote service status is recorded only when it is not empty. Otherwise the
                // stored status stays.
                if (remoteimageservicestatus != null && remoteimageservicestatus.Length > 0)
                {
                    si.RemoteImageServiceStatus = remoteimageservicestatus;
                    si.DateModified = DateTime.Now;
                }
                // A single save writes the image, its group and every member together.
                this.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            }
        }

        /// <summary>
        /// Restores the capture screen's dock layout from the default file in the config folder. It
        /// does nothing when capture is not set up or the file is missing.
        /// </summary>
        internal void ResetCaptureScreen()
        {
            if (_flowController == null || _flowController.CaptureController == null)
            {
                return;
            }

            string dockFilePath = Path.Combine(FlowContext.FlowConfigDirPath, "DefaultDockSettings.xml");
            if (File.Exists(dockFilePath))
            {
                try
                {
                    // Restores the saved layout, then updates the dock manager so the restored
                    // layout is applied.
                    _flowController.CaptureController.CaptureDockPanel.DockMgr.RestoreLayout(dockFilePath);
                    this._flowController.CaptureController.CaptureDockPanel.DockMgr.UpdateLayout();
                }
                catch (Exception e)
                {
                    // A failed restore turns off saving the layout when capture closes.
                    _flowController.CaptureController.SaveLayoutOnClose = false;
                }
            }
        }

        /// <summary>
        /// Counts the .jpg and .png files in the project's HotFolderArchive, ignoring case. It
        /// returns 0 when the folder does not exist.
        /// </summary>
        internal int GetArchiveImageCount()
        {
            string archiveCaptureImageDir = Path.Combine(this.FlowController.ProjectController.CurrentFlowProject.DirPath, "HotFolderArchive");
            if (Directory.Exists(archiveCaptureImageDir))
            {
                return Directory.GetFiles(archiveCaptureImageDir).ToList().Where(s => s.ToLower().EndsWith(".jpg") || s.ToLower().EndsWith(".png")).ToList().Count();
            }

            return 0;
        }

        /// <summary>
        /// Counts archived images whose file names appear in the upload log. The log is read before
        /// the folder check, so a missing folder with no log gives 0.
        /// </summary>
        internal int GetArchiveImageUploadedCount()
        {
            string archiveCaptureImageDir = Path.Combine(this.FlowController.ProjectController.CurrentFlowProject.DirPath, "HotFolderArchive");
            List<string> uploadedFiles = this.getFilesUploaded(archiveCaptureImageDir);
            int count = 0;
            if (Directory.Exists(archiveCaptureImageDir))
            {
                foreach (string file in Directory.GetFiles(archiveCaptureImageDir).ToList().Where(s => s.ToLower().EndsWith(".jpg") || s.ToLower().EndsWith(".png")).ToList())
                {
                    // Names are matched exactly, including case, against whole log lines.
                    if (uploadedFiles.Contains(Path.GetFileName(file)))
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Returns each line of uploadLog.txt as a file name, or an empty list when there is no
        /// log.
        /// </summary>
        public List<string> getFilesUploaded(string hotfolderArchiveDir)
        {
            string uploadLogPath = Path.Combine(hotfolderArchiveDir, "uploadLog.txt");

            if (File.Exists(uploadLogPath))
            {
                return File.ReadAllLines(uploadLogPath).ToList();
            }
            return new List<string>();
        }

        /// <summary>
        /// Appends one name per line, the format getFilesUploaded reads back. The log file is
        /// created on first use.
        /// </summary>
        public void logArchiveFileUploaded(string hotfolderArchiveDir, string fileName)
        {
            File.AppendAllText(Path.Combine(hotfolderArchiveDir, "uploadLog.txt"), fileName + "\n");
        }
    }
}
