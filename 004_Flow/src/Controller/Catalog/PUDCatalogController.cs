/*
 * Imports a catalog XML file from a URL into the catalog tables of the master data context. The
 * import runs on a background worker while the application panel is disabled. ProcessPUD resets
 * identity seeds on empty tables, captures the calling thread's dispatcher, shows a progress
 * notification and starts CatalogSync. CatalogSync_Completed then finishes the notification,
 * re-enables the panel and rebinds the product group list. CatalogSync skips the work when the
 * stored ModifyDate matches the server's Last-Modified time, unless forceUpdate is set. Otherwise
 * it finds or creates the catalog, a "Units" product group, one product per Unit element with its
 * node and option groups, and one catalog option per option element, submitting often so generated
 * IDs can be copied into keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml;
using Flow.Schema.LinqModel.DataContext;
using System.IO;
using Flow.Lib;
using System.ComponentModel;
using System.Net;
using System.Windows.Threading;
using StructureMap;

namespace Flow.Controller.Catalog
{
    /// <summary>
    /// ProcessPUD sets the dispatcher and notification fields that the worker and the completion
    /// handler later read, so one ProcessPUD call drives one import through this instance.
    /// </summary>
    class PUDCatalogController
    {
        /// <summary>
        /// Full catalog URL. It is the target of the Last-Modified request and the XML source, and
        /// its last path segment without the query string becomes the catalog label.
        /// </summary>
        private string _pudURL;
        /// <summary>
        /// Created in ProcessPUD and completed by CatalogSync_Completed on both the error and
        /// success paths.
        /// </summary>
        private NotificationProgressInfo _notificationInfo;
        /// <summary>
        /// When true, CatalogSync imports even if the stored ModifyDate equals the server date. It
        /// is read on the worker thread, so set it before ProcessPUD.
        /// </summary>
        public bool forceUpdate = false;


        /// <summary>
        /// Dispatcher of the thread that called ProcessPUD. The worker marshals its edits of bound
        /// lists through it with synchronous Invoke calls.
        /// </summary>
        private Dispatcher dispatcher { get; set; }
        private FlowCatalogController _flowCatalogController { get; set; }     

        /// <summary>
        /// Only stores its arguments. No database, network or UI work happens until ProcessPUD.
        /// </summary>
        public PUDCatalogController(string pudURL, FlowCatalogController fcc) {
            _pudURL = pudURL;
            _flowCatalogController = fcc;

        }

        /// <summary>
        /// Runs on the calling thread up to RunWorker and returns before the import finishes. The
        /// result arrives later through CatalogSync_Completed.
        /// </summary>
        internal void ProcessPUD()
        {
            // For each catalog table that is empty, the identity column is redefined with seed 1
            // and step 1, so the next row inserted there gets ID 1. Tables that already hold rows
            // keep their current numbering.
            if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs.Count() == 0) {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaCatalog ALTER COLUMN NordaTiaCatalogID IDENTITY (1,1);");
            } if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.Count() == 0) {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaCatalogOption ALTER COLUMN NordaTiaCatalogOptionID IDENTITY (1,1);");
            } if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptionGroups == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptionGroups.Count() == 0) {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaCatalogOptionGroup ALTER COLUMN NordaTiaCatalogOptionGroupID IDENTITY (1,1);");
            } if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptions == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptions.Count() == 0) {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaOption ALTER COLUMN NordaTiaOptionID IDENTITY (1,1);");
            } if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptionCommands == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptionCommands.Count() == 0) {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaOptionCommand ALTER COLUMN NordaTiaOptionCommandID IDENTITY (1,1);");
            } if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptionGroups == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptionGroups.Count() == 0) {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaOptionGroup ALTER COLUMN NordaTiaOptionGroupID IDENTITY (1,1);");
            } if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProducts == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProducts.Count() == 0) {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaProduct ALTER COLUMN NordaTiaProductID IDENTITY (1,1);");
            } if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductGroups == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductGroups.Count() == 0) {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaProductGroup ALTER COLUMN NordaTiaProductGroupID IDENTITY (1,1);");
            } if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductNodes == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductNodes.Count() == 0) {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaProductNode ALTER COLUMN NordaTiaProductNodeID IDENTITY (1,1);");
            }

            // Captured before the worker starts, because CatalogSync runs on another thread and
            // cannot read the UI thread's dispatcher itself.
            dispatcher = Dispatcher.CurrentDispatcher;

            IShowsNotificationProgress notifShow = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            this._notificationInfo = new NotificationProgressInfo("Catalog Download", "Processing PUD Catalog...");
            _notificationInfo.NotificationProgress = notifShow;
            notifShow.ShowNotification(_notificationInfo);
            // Stays disabled until CatalogSync_Completed turns it back on, which it does whether
            // the worker failed or succeeded.
            _flowCatalogController.FlowController.ApplicationPanel.IsEnabled = false;


            var cat = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList;

            // CatalogSync does the import and CatalogSync_Completed runs afterwards, reading the
            // worker's error from its event arguments.
            FlowBackgroundWorkerManager.RunWorker(new DoWorkEventHandler(CatalogSync), new RunWorkerCompletedEventHandler(CatalogSync_Completed));
        }

        /// <summary>
        /// Worker body. It does the HTTP date check, then the catalog lookup, XML load, per-unit
        /// products and the global options, and records ModifyDate last. Any exception ends the
        /// import, and the rows submitted so far remain.
        /// </summary>
        private void CatalogSync(object sender, DoWorkEventArgs e)
        {
            // For a URL ending in "dir/Cat.pud?v=2", the split on '/' gives "Cat.pud?v=2" and the
            // split on '?' gives "Cat.pud".
            String pudName = _pudURL.Split('/').Last();
            pudName = pudName.Split('?').First();
            
            // This request happens before any database work. If it throws, the worker fails and
            // the completion handler shows the error.
            DateTime pudDate = GetLastModifiedDate();

            NordaTiaCatalog catalog = null;
            if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs != null && _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs.Count() > 0)
            {
                if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs.Any(iqc => iqc.Label == pudName))
                {
                    catalog = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs.First(iqc => iqc.Label == pudName);
                    // Returning here still completes the worker normally, so the completion
                    // handler reports "Finished processing catalog" even though nothing was
                    // imported.
                    if (!forceUpdate && (catalog.ModifyDate == pudDate)) return;
                }
            }
            if (catalog == null)
            {
                catalog = new NordaTiaCatalog();
                catalog.Label = pudName;
                // A new catalog takes the hash code of its label as PrimaryKey, while
                // NordaTiaCatalogID comes from the identity column on submit.
                catalog.PrimaryKey = pudName.GetHashCode();
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs.InsertOnSubmit(catalog);
                // Submitting here assigns NordaTiaCatalogID. The product group and products below
                // copy that ID as their foreign key.
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

                if (!_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.Contains(catalog))
                {
                    // NordaTiaCatalogList is bound to the UI, so it is changed only on the
                    // dispatcher thread. Any exception from the add is swallowed.
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        delegate()
                        {
                            try
                            {
                                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.Add(catalog);
                            }
                            catch
                            {
                            }

                        }));
                }
            }

            // A catalog that was found and one that was just created both get the data context
            // here, before the per-unit refresh calls below.
            catalog.FlowMasterDataContext = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext;

            // Moves the shared list's current item to its first catalog. The completion handler
            // later binds to CurrentItem, which is this first entry and not necessarily the
            // imported catalog.
            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.MoveCurrentToFirst();


            //CATALOG
            XmlDocument pudXML = new XmlDocument();
            // Neither the document nor the reader has a resolver, while DTD processing is set to
            // Parse.
            pudXML.XmlResolver = null;
            XmlReaderSettings pudReaderSettings = new XmlReaderSettings();
            pudReaderSettings.DtdProcessing = DtdProcessing.Parse;
            pudReaderSettings.XmlResolver = null;
            // This fetches the file again from the same URL, separately from the Last-Modified
            // request.
            using (XmlReader pudReader = XmlReader.Create(_pudURL, pudReaderSettings))
            {
                pudXML.Load(pudReader);
            }

            if (!Directory.Exists(FlowContext.FlowProductCatalogsDirPath))
            {
                Directory.CreateDirectory(FlowContext.FlowProductCatalogsDirPath);
            }
            // Every import writes to the same file name, so it replaces the copy from the previous
            // import.
            pudXML.Save(Path.Combine(FlowContext.FlowProductCatalogsDirPath, "PUDCatalog.pud"));

            NordaTiaProductGroup prodGroup;

            // All products are placed in a single group labelled "Units", which is reused on later
            // imports of the same catalog.
            if (catalog.NordaTiaProductGroups.Any(p => p.Label == "Units"))
            {
                prodGroup = catalog.NordaTiaProductGroups.First(p => p.Label == "Units");
            }
            else {
                prodGroup = new NordaTiaProductGroup();
                prodGroup.Label = "Units";
                prodGroup.NordaTiaCatalogID = catalog.NordaTiaCatalogID;
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductGroups.InsertOnSubmit(prodGroup);
                // This submit gives the "Units" group its ID before any product references
                // NordaTiaProductGroupID.
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        delegate()
                        {
                            if (!catalog.ProductGroupList.Contains(prodGroup))
                            {
                                catalog.ProductGroupList.Add(prodGroup);
                            }               
                        }));
            }


            // Unit elements are matched anywhere in the document by tag name. Each one yields or
            // updates one product.
            foreach (XmlNode node in pudXML.GetElementsByTagName("Unit")) {
                
                // Unit elements with fewer than two child nodes are skipped entirely.
                if(node.ChildNodes.Count >= 2){

                    String resourceURL = "";
                    // Map is optional. Without it the resource URL stays empty, and all units
                    // lacking Map resolve to the same product.
                    if (node["Map"] != null)
                    {
                         resourceURL = node["Map"].InnerText;
                    }

                    // Description, X and Y are required. If one is missing the indexer returns
                    // null and InnerText throws, which fails the whole worker.
                    String label = node["Description"].InnerText;
                    String width = node["X"].InnerText;
                    String height = node["Y"].InnerText;
                
                    NordaTiaProduct prod = null;
                    
                    // Products are matched by ResourceURL, so re-importing updates the existing
                    // product's label and size instead of adding a duplicate.
                    if(catalog.ProductList.Any(p => p.ResourceURL == resourceURL)){
                        prod = catalog.NordaTiaProducts.First(p => p.ResourceURL == resourceURL);
                    } else{
                        prod = new NordaTiaProduct();
                        prod.ResourceURL = resourceURL;
                        prod.NordaTiaProductGroupID = prodGroup.NordaTiaProductGroupID;
                        prod.NordaTiaCatalogID = catalog.NordaTiaCatalogID;
                        _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProducts.InsertOnSubmit(prod);
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        delegate()
                        {
                            if (!prodGroup.NordaTiaProducts.Contains(prod))
                            {
                                prodGroup.NordaTiaProducts.Add(prod);
                            }
                        }));
                    }
                    prod.Label = label;
                    // Invariant culture means "12.5" always reads as 12.5, whatever the machine's
                    // decimal separator is.
                    prod.Width = Convert.ToDouble(width, System.Globalization.CultureInfo.InvariantCulture);
                    prod.Height = Convert.ToDouble(height, System.Globalization.CultureInfo.InvariantCulture);
                    prod.Map = resourceURL;
                    // The first submit assigns NordaTiaProductID. The second submit stores that
                    // ID as PrimaryKey.
                    _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                    prod.PrimaryKey = prod.NordaTiaProductID;
                    _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

                    NordaTiaProductNode prodNode;
                    // Each product keeps one node carrying its ID. An existing node is reused, and
                    // a new node is added to the product's list through the dispatcher.
                    if (prod.ProductNodeList.Any(p => p.NordaTiaProductID == prod.NordaTiaProductID))
                    {
                        prodNode = prod.ProductNodeList.First(p => p.NordaTiaProductID == prod.NordaTiaProductID);
                    }
                    else
                    {
                        prodNode = new NordaTiaProductNode();
                        prodNode.ResourceURL = resourceURL;
                        prodNode.NordaTiaProductID = prod.NordaTiaProductID;
                        prodNode.Type = NordaTiaProductNodeType.COMPONENT.GetHashCode();
                        _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductNodes.InsertOnSubmit(prodNode);
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        delegate()
                        {
                            if (!prod.ProductNodeList.Contains(prodNode))
                            {
                                prod.ProductNodeList.Add(prodNode);
                            }
                        }));
                    }

                    // This submit assigns the node ID. The PrimaryKey copied from it is written by
                    // a later SubmitChanges in this loop.
                    _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                    prodNode.PrimaryKey = prodNode.NordaTiaProductNodeID;


                    // The option elements are gathered from the whole document, not from this
                    // Unit, so every product gets the same set of image options.
                    XmlNodeList imageNodeSet = pudXML.GetElementsByTagName("RiplynxOption");

                    List<XmlNode> imageNodeList = new List<XmlNode>();

                    foreach (XmlNode n in imageNodeSet) {
                        String xsiType = null;
                        try
                        {
                            // If any element along this path is missing, the null access throws
                            // and is swallowed, xsiType stays null and the element is skipped.
                            xsiType = n["Primitive"]["PrimitivesArray"]["anyType"]["PrimitiveObject"].GetAttribute("xsi:type");
                        }
                        catch { 
                        
                        }
                        if (xsiType != null && !(xsiType == "ColorManagement" || xsiType == "BackgroundImage"))
                        {
                            imageNodeList.Add(n);
                        }
                    }
                    // Caps the number of option groups at three. With 5 image options i is 3, with
                    // 2 it is 2, and with none the loop below does nothing.
                    int i = 3;

                    if (imageNodeList.Count < 3) {
                        i = imageNodeList.Count;
                    }

                    for(int j = 0; j < i; j++){

                        NordaTiaOptionGroup opg = null;
                        // Groups are identified by label, "option 1:" to "option 3:", so a
                        // re-import reuses them.
                        if (prod.NordaTiaOptionGroups != null && prod.NordaTiaOptionGroups.Count > 0 && prod.NordaTiaOptionGroups.Any(o => o.Label == "option " + (j + 1) + ":"))
                        {
                            opg = prod.NordaTiaOptionGroups.First(o => o.Label == "option " + (j + 1) + ":");
                        }
                        if (opg == null)
                        {
                            opg = new NordaTiaOptionGroup();
                            // PrimaryKey is the product's group count plus 1001. A product with no
                            // groups gets 1001, 1002 and 1003, because the synchronous Invoke adds
                            // each group before the next count.
                            opg.PrimaryKey = prod.NordaTiaOptionGroups.Count() + 1 + 1000;
                            opg.NordaTiaProduct = prod;
                            opg.Label = "option " + (j + 1) + ":";
                            opg.ResourceURL = "option " + (j + 1) + ":";
                            opg.Parent = prod;
                            dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate()
                            {
                                prod.NordaTiaOptionGroups.Add(opg);
                                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptionGroups.InsertOnSubmit(opg);
                            }));
                        }

                        foreach (XmlNode n in imageNodeList)
                        {
                            // Map, Description and Cost are required on every collected option
                            // element. A missing one throws and stops the import.
                            String resourcePath = n["Map"].InnerText;

                            String tmplabel = n["Description"].InnerText;
                            String cost = n["Cost"].InnerText;

                            NordaTiaOption opt = null;
                            // Within a group, options are matched by label, so each group holds at
                            // most one option per distinct Description.
                            if (opg.NordaTiaOptions != null && opg.NordaTiaOptions.Count > 0 && opg.NordaTiaOptions.Any(o => o.Label == tmplabel))
                            {
                                opt = opg.NordaTiaOptions.First(o => o.Label == tmplabel);
                            }
                            if (opt == null)
                            {
                                opt = new NordaTiaOption();
                                opt.ResourceURL = resourcePath;
                                opt.Label = tmplabel;
                                opt.NordaTiaOptionGroupID = opg.NordaTiaOptionGroupID;
                                opt.NordaTiaOptionGroup = opg;
                                opt.NordaTiaOptionGroupPk = opg.PrimaryKey;
                                opt.IsDefault = false;
                                // PrimaryKey is the table-wide option count plus 3001. With 4
                                // options already stored the new one gets 3005, and each later
                                // option sees the increased count because it is submitted inside
                                // the Invoke.
                                opt.PrimaryKey = (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptions.Count() + 1) + 3000;
                                // Insert and submit both run on the dispatcher thread, and Invoke
                                // waits for them before the loop continues.
                                dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate()
                                {
                                    opg.NordaTiaOptions.Add(opt);
                                    _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptions.InsertOnSubmit(opt);
                                    _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                                }));
                            }
                        }
                    }

                    // If 3002, 3003 or 3004 occurs on more than one option, every option in the
                    // table is renumbered 3001, 3002, and so on in enumeration order. For example,
                    // two rows with 3003 trigger a full renumbering.
                    if(!(_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptions.Where(iqo => iqo.PrimaryKey == 3002).Count() <= 1
                        && _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptions.Where(iqo => iqo.PrimaryKey == 3003).Count() <= 1
                        && _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptions.Where(iqo => iqo.PrimaryKey == 3004).Count() <= 1)){
                        
                        int num = 1;
                        foreach(NordaTiaOption op in _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptions){
                            op.PrimaryKey = (3000) + num;
                            num += 1;
                        }
                        
                    }

                    // Persists the renumbered keys and any pending PrimaryKey changes for this
                    // unit before the catalog lists are refreshed.
                    _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                    catalog.RefreshCatalogOptionList();
                    catalog.RefreshProductList();
                }
            }

            // GLOBAL
            NordaTiaCatalogOptionGroup opGroup = null;

            // Catalog-wide options go into one group labelled "Image Options", reused on later
            // imports.
            if (catalog.NordaTiaCatalogOptionGroups.Any(p => p.Label == "Image Options"))
            {
                opGroup = catalog.NordaTiaCatalogOptionGroups.First(p => p.Label == "Image Options");
            }
            else {
                opGroup = new NordaTiaCatalogOptionGroup();
                opGroup.Label = "Image Options";
                opGroup.NordaTiaCatalogID = catalog.NordaTiaCatalogID;
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptionGroups.InsertOnSubmit(opGroup);
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                // The submit above assigns the group ID, which then becomes its PrimaryKey.
                // Options read PrimaryKey as NordaTiaCatalogOptionGroupPk.
                opGroup.PrimaryKey = opGroup.NordaTiaCatalogOptionGroupID;
                dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        delegate()
                        {
                            if (!catalog.CatalogOptionGroupList.Contains(opGroup))
                            {
                                catalog.CatalogOptionGroupList.Add(opGroup);
                            }
                        }));
            }

            // Unlike the per-product list, this loop takes every option element, including
            // ColorManagement, BackgroundImage and untyped ones.
            foreach (XmlNode node in pudXML.GetElementsByTagName("RiplynxOption")) { 
                
                String resourceURL = node["Map"].InnerText;
                String label = node["Description"].InnerText;
                String price = node["Cost"].InnerText;
                String xsiType = null;
                try
                {
                    xsiType = node["Primitive"]["PrimitivesArray"]["anyType"]["PrimitiveObject"].GetAttribute("xsi:type");
                }
                catch { 
                
                }
                // For a background image the label becomes the file name of its Filename element,
                // for example "imgs\sky.jpg" becomes "sky.jpg". If that lookup fails, Description
                // is kept.
                if(xsiType == "BackgroundImage"){
                    try
                    {
                        label = new FileInfo(node["Primitive"]["PrimitivesArray"]["anyType"]["PrimitiveObject"]["Filename"].InnerText).Name;
                    }
                    catch
                    { 
                    
                    }            
                }

                NordaTiaCatalogOption op = null;

                // The match by ResourceURL spans the whole catalog option table, not only this
                // catalog's options.
                if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.Any(p => p.ResourceURL == resourceURL)){
                    op = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.First(p => p.ResourceURL == resourceURL);
                }
                else{
                    op = new NordaTiaCatalogOption();
                    op.ResourceURL = resourceURL;
                    op.NordaTiaCatalogOptionGroupID = opGroup.NordaTiaCatalogOptionGroupID;
                    _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.InsertOnSubmit(op);
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        delegate()
                        {
                            if (opGroup.Parent == null)
                            {
                                opGroup.Parent = catalog;
                            }
                            if (!opGroup.OptionList.Contains(op))
                            {
                                opGroup.OptionList.Add(op);
                            }
                            if (!catalog.CatalogOptionList.Contains(op))
                            {
                                catalog.CatalogOptionList.Add(op);
                            }
                        }));
                }
                // Every option defaults to "Image", and only a BackgroundImage type switches it to
                // "Background".
                op.AppliesTo = "Image";
                if (xsiType == "BackgroundImage")
                {
                    op.AppliesTo = "Background";
                }
                op.Label = label;
                op.NordaTiaCatalogOptionGroupPk = opGroup.PrimaryKey;
                // Cost is parsed with the invariant culture, like X and Y.
                op.Price = Convert.ToDecimal(price, System.Globalization.CultureInfo.InvariantCulture);

                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                // The first submit produces NordaTiaCatalogOptionID, and the second stores it as
                // PrimaryKey.
                op.PrimaryKey = op.NordaTiaCatalogOptionID;
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
            }

            // ModifyDate is written only after all units and options succeed. An import that fails
            // earlier therefore leaves the old date, and the next run imports again even without
            // forceUpdate.
            catalog.ModifyDate = pudDate;
            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
        }
        
        /// <summary>
        /// Issues a separate HTTP request to the catalog URL and returns the response's
        /// Last-Modified value. Network or HTTP errors propagate to the worker.
        /// </summary>
        private DateTime GetLastModifiedDate()
        {
            HttpWebRequest objRequest = (HttpWebRequest)(HttpWebRequest.Create(new Uri(this._pudURL)));
            
            HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse();
            DateTime lastModified = objResponse.LastModified;            
            // The response is closed immediately, since only its header is needed.
            objResponse.Close();
            
            return lastModified;
        }

        /// <summary>
        /// The worker's completion handler. It reports the outcome, re-enables the panel, and on
        /// success refreshes the imported catalog and rebinds the product group list.
        /// </summary>
        private void CatalogSync_Completed(object sender, RunWorkerCompletedEventArgs e){

            // On failure the notification carries the exception message and the panel is
            // re-enabled. None of the list rebinding below runs.
            if (e.Error != null)
            {
                _notificationInfo.Complete("Error processing catalog: " + e.Error.Message);
                _flowCatalogController.FlowController.ApplicationPanel.IsEnabled = true;
                return;
            }

            // The completion handler refreshes the catalog whose label matches the imported file.
            string pudName = _pudURL.Split('/').Last().Split('?').First();
            // The catalog is looked up again by the same label derived from the URL. If none is
            // found, the refresh calls are skipped.
            NordaTiaCatalog cat = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs.FirstOrDefault(c => c.Label == pudName);

            if (cat != null)
            {
                cat.RefreshProductList();
                cat.RefreshCatalogOptionList();
            }

            _notificationInfo.Complete("Finished processing catalog");
            Console.Write("-----------------\n-----------------\nDONE WITH PUD CATALOG SYNC\n-----------------\n-----------------\n");

            _flowCatalogController.FlowController.ApplicationPanel.IsEnabled = true;

            // Clearing ItemsSource first makes the control rebind even when the current catalog's
            // list is the same instance as before.
            _flowCatalogController.NordaTiaCatalogPanel.CatalogProductGroupList.ItemsSource = null;
            _flowCatalogController.NordaTiaCatalogPanel.CatalogProductGroupList.ItemsSource = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem.ProductGroupList;
            

            // The catalog list is rebuilt, and then the current catalog's products are refreshed
            // again before layout is forced.
            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.UpdateNordaTiaCatalogList();
            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem.RefreshProductList();
            _flowCatalogController.NordaTiaCatalogPanel.CatalogProductGroupList.UpdateLayout();
        }
    }
}
