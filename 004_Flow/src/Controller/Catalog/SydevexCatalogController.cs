/*
 * Downloads a lab catalog as JSON over HTTP and stores the raw text twice: in a file under the app
 * data directory and in a SYDEVEXCatalog row. It then merges the catalog's option groups, options,
 * filters, products, image nodes and product options into the NordaTia tables of the master data
 * context. ProcessSydevexCatalog runs on the calling thread, captures its dispatcher, disables the
 * application panel and starts CatalogSync on a background worker. CatalogSync calls Authenticate
 * when no AccessToken is set, then GetCatalog, then GenerateFlowLabCatalog. It marshals dialogs
 * and many queries and inserts back through the captured dispatcher, while most SubmitChanges
 * calls run on the worker thread. CatalogSync_Completed re-enables the panel and rebinds the
 * catalog lists.
 */
using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using NLog;
using StructureMap;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Threading;
using Flow.Lib.Helpers;

namespace Flow.Controller.Catalog
{
    class SydevexCatalogController
    {
        /// <summary>
        /// Captured by ProcessSydevexCatalog from the thread that calls it. Every Invoke in
        /// CatalogSync and GenerateFlowLabCatalog runs its work on that thread, so the dialogs and
        /// list changes depend on ProcessSydevexCatalog being called from the UI thread.
        /// </summary>
        Dispatcher dispatcher { get; set; }
        /// <summary>
        /// Catalog address. CatalogSync needs its last path segment, taken before any '?', to parse
        /// as a Guid. CatalogSync also trims a trailing '/' from it before GenerateFlowLabCatalog
        /// stores it and hashes its last segment.
        /// </summary>
        String _catURL;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// When this is null at sync time, CatalogSync logs in with the catalog credentials from
        /// the preferences and fills it. A value set by the caller skips the login, and the token
        /// is kept for later runs of the same instance.
        /// </summary>
        public string AccessToken { get; set; }
        FlowCatalogController _flowCatalogController { get; set; }
        /// <summary>
        /// Created on the dispatcher only after the update dialog has been shown. It stays null
        /// when CatalogSync returns early, which is why the completion handler checks it before
        /// calling Complete.
        /// </summary>
        NotificationProgressInfo _notificationInfo;
        /// <summary>
        /// CatalogSync also sets this to false when the stored catalog's ModifyDate equals the
        /// downloaded one, so no completion message appears. Nothing in this class sets it back to
        /// true, so it stays false for later runs on the same instance.
        /// </summary>
        public Boolean ShowNotification = true;
        /// <summary>
        /// When true, CatalogSync skips the ModifyDate comparison and regenerates the catalog even
        /// if the lab's LastModifiedDate is unchanged.
        /// </summary>
        public Boolean forceUpdate = false;
        /// <summary>
        /// Only stores the address and the owning controller. No network or database work happens
        /// until ProcessSydevexCatalog is called.
        /// </summary>
        public SydevexCatalogController( String catURL, FlowCatalogController fcc)
        {
            _catURL = catURL;
            _flowCatalogController = fcc;
        }

        /// <summary>
        /// Prepares the database and hands the sync to a background worker. It first turns each
        /// NordaTia ID column into an identity column, but only for tables that are empty, since
        /// the comments above tie this to a freshly recreated catalog. It then captures the
        /// dispatcher, blocks the application panel and starts CatalogSync, with
        /// CatalogSync_Completed as its completion callback.
        /// </summary>
        internal void ProcessSydevexCatalog() 
        {
            //we need to change these database tables to have ID columns that auto increment
            //the types are already autoincremented if the datacontext tables were recreated, we just need to change the table itself as well

            //if this entire catalog was deleted befor once, and is just being added back in then all the autoincremented changes on the tables were deleted which may have caused errors se we will check nd change the datatables back to the proper state
            if(_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs.Count() == 0)//only run this if the catalog is empty
            {
                //this actually changes the data table 
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaCatalog ALTER COLUMN NordaTiaCatalogID IDENTITY (1,1);");
            }

            // Each table is checked on its own. A database whose catalog table has rows but whose
            // option table is empty still gets the option table's ID column changed.
            if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.Count() == 0) //only run this if the catalog is empty
            {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaCatalogOption ALTER COLUMN NordaTiaCatalogOptionID IDENTITY (1,1);");
            }

            if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptionGroups == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptionGroups.Count() == 0) //only run this if the catalog is empty
            {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaCatalogOptionGroup ALTER COLUMN NordaTiaCatalogOptionGroupID IDENTITY (1,1);");
            }

            if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptions == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptions.Count() == 0) //only run this if the catalog is empty
            {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaOption ALTER COLUMN NordaTiaOptionID IDENTITY (1,1);");
            }

            if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptionCommands == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptionCommands.Count() == 0) //only run this if the catalog is empty
            {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaOptionCommand ALTER COLUMN NordaTiaOptionCommandID IDENTITY (1,1);");
            }

            if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptionGroups == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptionGroups.Count() == 0) //only run this if the catalog is empty
            {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaOptionGroup ALTER COLUMN NordaTiaOptionGroupID IDENTITY (1,1);");
            }

            if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProducts == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProducts.Count() == 0) //only run this if the catalog is empty
            {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaProduct ALTER COLUMN NordaTiaProductID IDENTITY (1,1);");
            }

            if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductGroups == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductGroups.Count() == 0) //only run this if the catalog is empty
            {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaProductGroup ALTER COLUMN NordaTiaProductGroupID IDENTITY (1,1);");
            }

            if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductNodes == null || _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductNodes.Count() == 0) //only run this if the catalog is empty
            {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.ExecuteCommand("ALTER TABLE NordaTiaProductNode ALTER COLUMN NordaTiaProductNodeID IDENTITY (1,1);");
            }

            // This must be set before RunWorker, because the worker calls dispatcher.Invoke and
            // would otherwise dereference a null dispatcher.
            dispatcher = Dispatcher.CurrentDispatcher;
            // The panel stays disabled for the whole download and merge. Only
            // CatalogSync_Completed turns it back on.
            _flowCatalogController.FlowController.ApplicationPanel.IsEnabled = false;
            var productGroupsList = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList; //execute one of the lists that will build a lot data into the datacontext obejct so all the lists are not working... this is the parent list
            // CatalogSync runs on the worker thread, and CatalogSync_Completed runs when it ends.
            // This method returns at once and does not wait for the sync.
            FlowBackgroundWorkerManager.RunWorker(CatalogSync, CatalogSync_Completed);
        }

        /// <summary>
        /// Runs after CatalogSync ends, whether it merged a catalog, returned early or found
        /// nothing to download. It refreshes the first stored catalog, finishes the notification,
        /// re-enables the panel and, when a catalog exists, rebinds the product group list and
        /// reloads the catalog list.
        /// </summary>
        private void CatalogSync_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Takes the first NordaTiaCatalog row in the table, which is not necessarily the
            // catalog that was just synced when more than one exists.
            var latestIQPG = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs.FirstOrDefault();
            if (latestIQPG != null)
            {
                latestIQPG.RefreshProductList();
                latestIQPG.RefreshCatalogOptionList();

            }

            // Both conditions hold only when CatalogSync got past the date check. That path
            // creates _notificationInfo and leaves ShowNotification unchanged.
            if(ShowNotification && _notificationInfo != null)
                _notificationInfo.Complete("Finished processing catalog");

            Console.Write("-----------------\n-----------------\nDONE WITH SYDEVEX CATALOG SYNC\n-----------------\n-----------------\n");
            _flowCatalogController.FlowController.ApplicationPanel.IsEnabled = true;
            // Returning here, after the panel has been re-enabled, keeps the rebinding below from
            // reading CurrentItem of a catalog list that has nothing to show.
            if (latestIQPG == null)
                return;

            if (_flowCatalogController.NordaTiaCatalogPanel != null)
            {
                // Clearing ItemsSource first makes the list control drop its old items before the
                // current catalog's ProductGroupList is assigned, even when the same collection
                // object comes back.
                _flowCatalogController.NordaTiaCatalogPanel.CatalogProductGroupList.ItemsSource = null;
                _flowCatalogController.NordaTiaCatalogPanel.CatalogProductGroupList.ItemsSource = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem.ProductGroupList;
                _flowCatalogController.NordaTiaCatalogPanel.CatalogProductGroupList.UpdateLayout();
            }

            // UpdateNordaTiaCatalogList runs before the count check, so the check and the
            // CurrentItem refresh see the reloaded list.
            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.UpdateNordaTiaCatalogList();

            if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.Count > 0)
            {
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.CurrentItem.RefreshProductList(); // this makes sure the current item has produts (uncached)
            }
        }

        /// <summary>
        /// Worker-thread body of the sync. The steps are: get a token, download the JSON, save it
        /// to a file and to SYDEVEXCatalogs, compare the lab's modified date with the stored
        /// catalog, ask the user, show progress, merge the catalog, add digital products, report
        /// retired products still in use, and optionally import backed-up catalog XML files. Every
        /// dialog and UI list change is marshalled through dispatcher.Invoke, which blocks this
        /// thread until the UI thread has run it.
        /// </summary>
        private void CatalogSync(object sender, DoWorkEventArgs e)
        {
            // GetCatalog returns null on any WebException. In that case nothing is written and no
            // dialog is shown.
            // The catalog is asked for with a token got from the catalog login in the preferences.
            if (AccessToken == null)
            {
                // The credentials come from the upload preferences of the master data context, and
                // the same catalog address is passed to Authenticate.
                var catalogRequest = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Upload.CatalogRequest;
                string auth = Authenticate(catalogRequest.GetCatalogUsername, catalogRequest.GetCatalogPassword, _catURL);
                // Authenticate returns "" after 20 failed attempts. AccessToken then stays null
                // and the catalog request goes out with an empty bearer value.
                if (!String.IsNullOrEmpty(auth))
                    AccessToken = new JavaScriptSerializer().Deserialize<AuthenticateResults>(auth).access_token;
            }
            // currToken holds the catalog JSON body returned by GetCatalog, not a token. A null
            // here ends the worker before any file or database write.
            string currToken = GetCatalog(_catURL, AccessToken);
            if (currToken == null)
                return;
            // The file name keeps only the part before '?'. For example, "abc?format=json" gives
            // "SYDEVEX_abc.json".
            var catalogname = Path.GetFileName(_catURL);
            if (catalogname.Contains("?"))
            {
                var sbstrings = catalogname.Split('?');
                catalogname = sbstrings[0];
            }
            // Creates the folder on first use, so the WriteAllText below has a directory to write
            // into.
            if(!Directory.Exists(Path.Combine(FlowContext.FlowAppDataDirPath, "ProductCatalogs")))
            {
                Directory.CreateDirectory(Path.Combine(FlowContext.FlowAppDataDirPath, "ProductCatalogs"));
            }
            // The file is overwritten on every successful download that reaches this line, even
            // when the catalog turns out to be unchanged.
            File.WriteAllText(Path.Combine(FlowContext.FlowAppDataDirPath, @"ProductCatalogs\SYDEVEX_" + catalogname + ".json"), currToken); //save a copy of the raw catalog for reference
            JavaScriptSerializer js = new JavaScriptSerializer();
            // The catalog itself sits in the content property of the deserialized object. Its Name
            // and LastModifiedDate drive the lookups and the date check below.
            var SydevexCatalog = js.Deserialize<CatalogContent>(currToken);


            // Example: "a/b/<guid>/" becomes "a/b/<guid>", and its last segment is the guid. With
            // "a/b/<guid>?format=json" the last segment is "<guid>?format=json", and the '?' split
            // keeps "<guid>". If the segment is not a valid Guid, the constructor throws and the
            // worker ends without a database write.
            _catURL = _catURL.TrimEnd('/');
            var catGuidSegment = _catURL.Split('/').Last().Split('?').First(); //have to accomodate "?format=json" for some users who both the same url for sydevex and cannvas
            Guid thisCatalogGuid = new Guid(catGuidSegment);

            //save the json into the data base:
            var thisSydevexCatalog = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SYDEVEXCatalogs.Where(pc => pc.Guid == thisCatalogGuid).FirstOrDefault();
            // The same timestamp is used for CreateDate and ModifiedDate, so a new row has equal
            // values in both.
            DateTime now = DateTime.Now;

            // Rows are matched by the Guid from the URL. A new row takes the catalog's Name. An
            // existing row only gets fresh JSON and ModifiedDate, so its Name is not changed here.
            if (thisSydevexCatalog == null)
            {
                thisSydevexCatalog = new SYDEVEXCatalog();
                thisSydevexCatalog.CreateDate = now;
                thisSydevexCatalog.Guid = thisCatalogGuid;
                thisSydevexCatalog.JSON = currToken;
                thisSydevexCatalog.ModifiedDate = now;
                thisSydevexCatalog.Name = SydevexCatalog.content.Name;
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SYDEVEXCatalogs.InsertOnSubmit(thisSydevexCatalog);
            }
            
            else
            {
                thisSydevexCatalog.JSON = currToken;
                thisSydevexCatalog.ModifiedDate = now;
            }
            // This is submitted before the date check, so the SYDEVEXCatalog row holds the latest
            // JSON even when the method returns below without merging.
            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

            // GenerateFlowLabCatalog stores this same LastModifiedDate, converted the same way, as
            // the catalog's ModifyDate. That is what makes the equality test below work.
            DateTime catalogModifyDate = Convert.ToDateTime(SydevexCatalog.content.LastModifiedDate);

            NordaTiaCatalog flowLabCatalog = null;

            if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs != null && _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs.Count() > 0)
            {
                // The existing catalog is matched by Label against the catalog's Name, not by
                // Guid. When several rows share the label, the first one is used.
                if (_flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs.Any(iqc => iqc.Label == SydevexCatalog.content.Name))
                {
                    flowLabCatalog = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogs.Where(iqc => iqc.Label == SydevexCatalog.content.Name).First();
                    if (!forceUpdate)
                    {
                        // The test is exact equality, so any difference in the lab date, even of a
                        // second, leads to a full merge. Equal dates end the sync and silence the
                        // completion notification.
                        if (flowLabCatalog.ModifyDate == catalogModifyDate)
                        {
                            ShowNotification = false;
                            return;
                        }
                    }
                }
            }

            Boolean dlgresult = false;
            // The dialog is modal on the UI thread, and Invoke blocks this thread until it closes.
            // With the cancel button hidden, the user can only acknowledge the update before the
            // merge continues.
            dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                FlowMessageBox dlg = new FlowMessageBox("Catalog Update", "A new lab catalog is available, click okay to update now") { CancelButtonVisible = false };
                dlgresult = (Boolean)dlg.ShowDialog();
            }));

            // Display Notification
            dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // The notification object is created whether or not it is shown. This lets
                // CatalogSync_Completed call Complete on it later, and that call is guarded by
                // ShowNotification as well.
                IShowsNotificationProgress notifRef = ObjectFactory.GetInstance<IShowsNotificationProgress>();
                _notificationInfo = new NotificationProgressInfo("Catalog Download", "Checking for new catalog...");
                _notificationInfo.NotificationProgress = notifRef;

                if (ShowNotification)
                    notifRef.ShowNotification(_notificationInfo);
            }));

            // A catalog not matched by name gets a new NordaTiaCatalog. It is added to
            // NordaTiaCatalogList on the UI thread before GenerateFlowLabCatalog fills it and
            // submits.
            if (flowLabCatalog == null)
            {
                flowLabCatalog = new NordaTiaCatalog();
                dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogList.Add(flowLabCatalog);
                }));
            }
            GenerateFlowLabCatalog(SydevexCatalog.content, flowLabCatalog);
            // Submitted before AddDigitalProducts and FindRetiredProducts, so those calls see the
            // merged catalog rows and the RetiredOn dates set at the end of the merge.
            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

            _flowCatalogController.FlowController.AddDigitalProducts();
            var RetiredProductsInUse = _flowCatalogController.FlowController.FindRetiredProducts(null);
            // Retired products still in use are listed one per line in CatalogErrors.txt in the
            // temp folder, and the file is opened in Notepad. All of this runs on the UI thread
            // after the message is acknowledged.
            if (RetiredProductsInUse != null && RetiredProductsInUse.Count > 0)
            {
                dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                { 
                    FlowMessageBox dlg = new FlowMessageBox("Catalog Errors", "Your Flow catalog references old, retired products. Press OK to see more info") { CancelButtonVisible = false };
                    dlg.ShowDialog();
                    var filePath = System.IO.Path.Combine(FlowContext.FlowTempDirPath, "CatalogErrors.txt");
                    // StreamWriter with only a path replaces an existing CatalogErrors.txt, so the
                    // file lists only the latest run.
                    using (TextWriter tw = new StreamWriter(filePath))
                    {
                        foreach (var s in RetiredProductsInUse)
                        {
                            tw.WriteLine(s);
                        }
                    }
                    if (System.IO.File.Exists(filePath))
                    {
                        System.Diagnostics.Process.Start("notepad.exe", filePath);
                    }
                }));
            }
            // Looks for backed-up Flow catalog XML files under the output directory's FlowCatalogs
            // folder, including its subfolders.
            string catPath = System.IO.Path.Combine(FlowContext.FlowOutputDirPath, "FlowCatalogs");
            if (System.IO.Directory.Exists(catPath))//import any flow catalogs that were in the output dir
            {
                //move cart files from output to catalog directory
                List<String> backedUpCatalogs = System.IO.Directory.GetFiles(catPath, "*.xml", SearchOption.AllDirectories).ToList<string>();
                if (backedUpCatalogs.Count > 0)
                {
                    // ShowDialog returns a nullable bool, so only an explicit true answer leads to
                    // the import. A closed or cancelled dialog leaves the files in place.
                    bool? doImport = false;
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        FlowMessageBox dlg = new FlowMessageBox("Catalog Import", "It looks like you have backed up Flow Catalog Files,\nWould you like to import those now?");
                        dlg.CancelButtonVisible = true;
                        doImport = dlg.ShowDialog();
                    }));
                    if (doImport == true)
                    {
                        var flwCatalogDir = System.IO.Path.Combine(FlowContext.FlowAppDataDirPath, "FlowCatalogs");
                        foreach (var file in backedUpCatalogs)
                        {
                            // Subfolders are flattened into the app data FlowCatalogs folder. A
                            // later file with the same name replaces an earlier one, and an
                            // existing destination file is deleted first because File.Move does
                            // not overwrite. That folder is not created here, so it must already
                            // exist for Move to succeed.
                            var destinationPath = System.IO.Path.Combine(flwCatalogDir, System.IO.Path.GetFileName(file));
                            if (System.IO.File.Exists(destinationPath))//delete to overwrite
                                System.IO.File.Delete(destinationPath);
                            System.IO.File.Move(file, destinationPath);
                        }

                        // Only top-level XML files in the destination are counted. Catalogs are
                        // reloaded on the UI thread only when at least one is there.
                        var fcatalogCount = System.IO.Directory.GetFiles(flwCatalogDir, "*.xml", SearchOption.TopDirectoryOnly).ToList<string>().Count;
                        if (fcatalogCount > 0)//if this fails then don't delete
                        {
                            dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                _flowCatalogController.FlowController.ProjectController.LoadFlowCatalogs();
                            }));
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Merges one downloaded catalog into the NordaTia tables for flowLabCatalog. The order is:
        /// catalog header, order option groups and options, image option groups and options,
        /// removal of options not flagged as kept, filters as product groups, then products with
        /// their image nodes and product option groups. Last come deletion of empty product groups
        /// and retiring of products missing from the download. Rows are found by lab ID in
        /// ResourceURL, scoped to this catalog's ID, so existing rows are updated and only
        /// unmatched ones are inserted.
        /// </summary>
        private void GenerateFlowLabCatalog(Flow.Model.Sydevex.Catalog.Catalog catalog, NordaTiaCatalog flowLabCatalog)
        {
            logger.Info("starting GenerateFlowLabCatalog");
            // Gets one "groupID-,-productResourceURL" key for each product handled below. For
            // example, product "345" in group 12 gives "12-,-345". The retire pass at the end
            // compares against these keys.
            List<string> _allProductsofCatalog = new List<string>();

            flowLabCatalog.ModifyDate = Convert.ToDateTime(catalog.LastModifiedDate);
            flowLabCatalog.Label = catalog.Name;
            flowLabCatalog.ResourceURL = _catURL;
            // _catURL has already lost a trailing '/', but a query string is kept, so
            // "x/<guid>?format=json" hashes the whole segment "<guid>?format=json".
            string gguid = _catURL.Split('/').Last();
            flowLabCatalog.PrimaryKey = gguid.GetHashCode();
            // Submitted now so a new catalog gets its NordaTiaCatalogID before child rows copy
            // it.
            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

            logger.Info("for each catalog option");
            // Order option groups are matched by LabID within this catalog. A new group gets
            // PrimaryKey = group count across all catalogs + 1 + 7000. For example, 5 existing
            // groups give 7006.
            foreach (var oog in catalog.OrderOptions)
            {
                NordaTiaCatalogOptionGroup iqcog = null;
                dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // The lookup runs on the UI thread through Invoke, and iqcog is read here
                    // after Invoke returns, because Invoke blocks until the lambda has finished.
                    iqcog = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptionGroups.Where(a => a.ResourceURL == oog.LabID && a.NordaTiaCatalogID == flowLabCatalog.NordaTiaCatalogID).FirstOrDefault();
                }));


                if (iqcog == null)
                {
                    iqcog = new NordaTiaCatalogOptionGroup();
                    iqcog.IsMandatory = oog.Required;
                    iqcog.IsMultiSelect = oog.MulitSelect;
                    iqcog.Label = oog.Name;
                    iqcog.ResourceURL = oog.LabID;
                    iqcog.PrimaryKey = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptionGroups.Count() + 1 + 7000;
                    iqcog.NordaTiaCatalog = flowLabCatalog;
                    iqcog.NordaTiaCatalogID = flowLabCatalog.NordaTiaCatalogID;
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptionGroups.InsertOnSubmit(iqcog);
                    }));
                    // Submitting right away gives the new group its NordaTiaCatalogOptionGroupID,
                    // which its options copy into their foreign key at the assignment further
                    // down.
                    _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                }
                else
                {
                    iqcog.IsMandatory = oog.Required;
                    iqcog.IsMultiSelect = oog.MulitSelect;
                    iqcog.Label = oog.Name;
                }
                logger.Info("for each option in oog.options");
                foreach (var oo in oog.Options)
                {
                    NordaTiaCatalogOption opt = null;
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        
                        // An option is matched by its LabID, its group's database ID and the
                        // group's catalog, so the same LabID under another group is treated as a
                        // different option.
                        opt = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.Where(a => a.ResourceURL == oo.LabID && a.NordaTiaCatalogOptionGroupID == iqcog.NordaTiaCatalogOptionGroupID && a.NordaTiaCatalogOptionGroup.NordaTiaCatalogID == flowLabCatalog.NordaTiaCatalogID).FirstOrDefault();
                    }));
                    

                    if (opt == null)
                    {
                        opt = new NordaTiaCatalogOption();
                        opt.Label = oo.Name;
                        opt.Price = getPrice(oo.Price);
                        opt.SKU = oo.SKU;
                        opt.ResourceURL = oo.LabID;
                        // The new key is the option count + 1 + 3000. For example, 40 existing
                        // options give 3041. The option also records its group's PrimaryKey
                        // besides the database group ID.
                        opt.PrimaryKey = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.Count() + 1 + 3000;
                        opt.NordaTiaCatalogOptionGroup = iqcog;
                        opt.NordaTiaCatalogOptionGroupID = iqcog.NordaTiaCatalogOptionGroupID;
                        opt.NordaTiaCatalogOptionGroupPk = iqcog.PrimaryKey;
                        // Marks the option as seen in this download. The cleanup after the image
                        // options removes options of this catalog whose flag is false.
                        opt.tempKeepFlag = true;
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.InsertOnSubmit(opt);
                        }));
                        _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                    }
                    else
                    {
                        opt.Label = oo.Name;
                        opt.Price = getPrice(oo.Price);
                        opt.SKU = oo.SKU;
                        opt.tempKeepFlag = true;
                    }
                }
            }

            logger.Info("for each option group image options");
            // Image options follow the order option logic, but their groups are flagged
            // IsImageOption, and this group lookup runs directly on the worker thread rather than
            // through the dispatcher.
            foreach (var oog in catalog.ImageOptions)
            {
                NordaTiaCatalogOptionGroup iqcog = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptionGroups.FirstOrDefault(a => a.ResourceURL == oog.LabID && a.NordaTiaCatalogID == flowLabCatalog.NordaTiaCatalogID);


                if (iqcog == null)
                {
                    iqcog = new NordaTiaCatalogOptionGroup();
                    iqcog.IsMandatory = oog.Required;
                    iqcog.IsMultiSelect = oog.MulitSelect;
                    iqcog.IsImageOption = true;
                    iqcog.Label = oog.Name;
                    iqcog.ResourceURL = oog.LabID;
                    iqcog.PrimaryKey = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptionGroups.Count() + 1 + 7000;
                    iqcog.NordaTiaCatalog = flowLabCatalog;
                    iqcog.NordaTiaCatalogID = flowLabCatalog.NordaTiaCatalogID;
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptionGroups.InsertOnSubmit(iqcog);
                    }));
                    _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                }
                else
                {
                    iqcog.IsMandatory = oog.Required;
                    iqcog.IsMultiSelect = oog.MulitSelect;
                    iqcog.IsImageOption = true;
                    iqcog.Label = oog.Name;
                }
                logger.Info("for each option in oog.OPtions image options");
                foreach (var oo in oog.Options)
                {
                    NordaTiaCatalogOption opt = null;
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        // Unlike order options, an image option also matches by LabID plus SKU in
                        // any group of this catalog. An option moved to another group is therefore
                        // updated in place rather than duplicated, and it keeps its old group
                        // link.
                        opt = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.FirstOrDefault(a => a.ResourceURL == oo.LabID && (a.NordaTiaCatalogOptionGroupID == iqcog.NordaTiaCatalogOptionGroupID || a.SKU == oo.SKU) && a.NordaTiaCatalogOptionGroup.NordaTiaCatalogID == flowLabCatalog.NordaTiaCatalogID);
                    }));


                    if (opt == null)
                    {
                        opt = new NordaTiaCatalogOption();
                        opt.Label = oo.Name;
                        opt.Price = getPrice(oo.Price);
                        opt.SKU = oo.SKU;
                        opt.ResourceURL = oo.LabID;
                        opt.PrimaryKey = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.Count() + 1 + 3000;
                        opt.NordaTiaCatalogOptionGroup = iqcog;
                        opt.NordaTiaCatalogOptionGroupID = iqcog.NordaTiaCatalogOptionGroupID;
                        opt.NordaTiaCatalogOptionGroupPk = iqcog.PrimaryKey;
                        opt.tempKeepFlag = true;
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.InsertOnSubmit(opt);
                        }));
                        _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                    }
                    else
                    {
                        opt.Label = oo.Name;
                        opt.Price = getPrice(oo.Price);
                        opt.SKU = oo.SKU;
                        opt.tempKeepFlag = true;
                        // For an existing image option, the new price is copied to every
                        // FlowCatalogOption linked to it. The order option loop above does not do
                        // this copy.
                        foreach (var fo in _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.FlowCatalogOptions)
                        {
                            if (fo.NordaTiaCatalogOptionID == opt.NordaTiaCatalogOptionID)
                                fo.Price = (decimal)opt.Price;
                        }
                    }
                }
            }

                // This cleanup runs once, after all image-option groups. Any option of this
                // catalog whose tempKeepFlag is false at that moment is removed.
                List<NordaTiaCatalogOption> iqco = new List<NordaTiaCatalogOption>();
                // ToList loads all options before iterating. Only options whose group belongs to
                // this catalog are considered, so other catalogs' options stay untouched.
                foreach (NordaTiaCatalogOption o in _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.ToList())
                {
                    if (o.tempKeepFlag == false && o.NordaTiaCatalogOptionGroup.NordaTiaCatalogID == flowLabCatalog.NordaTiaCatalogID)
                    {
                        iqco.Add(o);
                    }
                }

                // FlowCatalogOptions that reference an option being removed are collected and
                // deleted in the same SubmitChanges as those options.
                List<FlowCatalogOption> fco = new List<FlowCatalogOption>();
                foreach (var fo in _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.FlowCatalogOptions)
                {
                    if (iqco.Any(option => option.NordaTiaCatalogOptionID == fo.NordaTiaCatalogOptionID))
                        fco.Add(fo);
                }
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.FlowCatalogOptions.DeleteAllOnSubmit(fco);

                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.DeleteAllOnSubmit(iqco);

                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

            logger.Info("filters");
            // A filter without sub-filters becomes one product group, keyed and labelled by its
            // own ID and name. A filter with sub-filters becomes one group per sub-filter,
            // labelled "Parent - Child". For example, filter "Prints" with sub-filter "8x10" gives
            // "Prints - 8x10".
            foreach (var f in catalog.Filters)
            {
                if (f.Filters == null || f.Filters.Count == 0)
                {
                    NordaTiaProductGroup thispg = null;
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        thispg = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductGroups.Where(a => a.ResourceURL == f.ID && a.NordaTiaCatalogID == flowLabCatalog.NordaTiaCatalogID).FirstOrDefault();
                    }));
                    if (thispg == null)
                    {
                        thispg = new NordaTiaProductGroup();
                        thispg.Label = f.Name;
                        // Int32.Parse throws for a non-numeric top-level filter ID, which ends the
                        // sync. Sub-filters below use TryParse instead.
                        thispg.PrimaryKey = Int32.Parse(f.ID);
                        thispg.ResourceURL = f.ID;
                        thispg.NordaTiaCatalog = flowLabCatalog;
                        thispg.NordaTiaCatalogID = flowLabCatalog.NordaTiaCatalogID;
                        _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductGroups.InsertOnSubmit(thispg);
                        _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                    }
                    else
                    {
                        thispg.Label = f.Name;
                        thispg.PrimaryKey = Int32.Parse(f.ID);
                        thispg.ResourceURL = f.ID;
                        _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                    }
                }
                else
                {
                    foreach (var subFilter in f.Filters)
                    {
                        NordaTiaProductGroup thispg = null;
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // A sub-filter group is found only when both its ID and its composed
                            // label match. Renaming the filter or the sub-filter therefore inserts
                            // a new group, and the old one is deleted later if no product points
                            // to it.
                            thispg = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductGroups.Where(a => a.ResourceURL == subFilter.ID && a.Label == f.Name + " - " + subFilter.Name && a.NordaTiaCatalogID == flowLabCatalog.NordaTiaCatalogID).FirstOrDefault();
                        }));

                        if (thispg == null)
                        {
                            thispg = new NordaTiaProductGroup();
                            thispg.Label = f.Name + " - " + subFilter.Name;
                            int primaryKey = 0;
                            // If the ID is not numeric, PrimaryKey is not assigned. A new group
                            // keeps its default value, and an existing group keeps its previous
                            // key.
                            if (Int32.TryParse(subFilter.ID, out primaryKey))
                                thispg.PrimaryKey = primaryKey;
                            thispg.ResourceURL = subFilter.ID;
                            thispg.NordaTiaCatalog = flowLabCatalog;
                            thispg.NordaTiaCatalogID = flowLabCatalog.NordaTiaCatalogID;
                            dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductGroups.InsertOnSubmit(thispg);
                            }));
                            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                        }
                        else
                        {
                            thispg.Label = f.Name + " - " + subFilter.Name;
                            int primaryKey = 0;
                            if (Int32.TryParse(subFilter.ID, out primaryKey))
                                thispg.PrimaryKey = primaryKey;
                            thispg.ResourceURL = subFilter.ID;
                            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                        }
                    }
                }
            }
            // Taken from the first organization with OrganizationTypeID 4. Any exception, such as
            // none being found, is swallowed and leaves "Not Found", which only matches a bracket
            // tag with that exact text.
            string default_customer_num = "Not Found";
            try
            {
                default_customer_num = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.OrgList.Where(o => o.OrganizationTypeID == 4).FirstOrDefault().LabCustomerID;
            }
            catch (Exception) { }

            logger.Info("Products");
            // Bracket tags in a description limit a product to customers. A description with no
            // '[' is always merged. One with tags is merged only if some bracketed text equals
            // default_customer_num, and then the description is cut before the first '['. For
            // example, "Mug [123][456]" with customer "456" is kept as "Mug ", while customer
            // "789" skips it.
            foreach (var p in catalog.Products)
            {
                var _tempProductId = p.ID;

                bool skip_canvas = true;
                if (p.Description.Contains("["))
                {
                    skip_canvas = false;
                    string pattern = @"\[(.*?)\]";
                    foreach (Match m in Regex.Matches(p.Description, pattern))
                    {
                        if (m.Groups[1].Value == default_customer_num)
                        {
                            skip_canvas = true;
                            if (p.Description.Contains("["))
                                p.Description = p.Description.Split('[')[0];
                        }
                    }
                    if (!skip_canvas)
                        continue;
                }


                NordaTiaProductGroup thispg = null;
                dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // The product goes into the first group of this catalog whose ResourceURL
                    // appears in the product's Filters list.
                    thispg = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductGroups.Where(ipg => p.Filters.Contains(ipg.ResourceURL) && ipg.NordaTiaCatalogID == flowLabCatalog.NordaTiaCatalogID).FirstOrDefault();
                }));
                
                if (thispg == null)
                {
                    // Products with no matching filter group go to the "Other Products" group with
                    // ResourceURL "22022", which is created the first time it is needed.
                    thispg = flowLabCatalog.NordaTiaProductGroups.FirstOrDefault(ipg => ipg.ResourceURL == "22022");
                }

                if (thispg == null)
                {
                    thispg = new NordaTiaProductGroup();
                    thispg.Label = "Other Products";
                    thispg.PrimaryKey = 22022;
                    thispg.ResourceURL = "22022";
                    thispg.NordaTiaCatalog = flowLabCatalog;
                    thispg.NordaTiaCatalogID = flowLabCatalog.NordaTiaCatalogID;
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductGroups.InsertOnSubmit(thispg);
                    }));
                    _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                }
                NordaTiaProduct thisp = null;
                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProducts.FirstOrDefault(ipg => ipg.ResourceURL == p.ID && ipg.NordaTiaProductGroupID == thispg.NordaTiaProductGroupID && ipg.NordaTiaCatalogID == flowLabCatalog.NordaTiaCatalogID);
                dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // Rows with this product ID in this catalog are narrowed step by step. A
                    // single row is taken as is. Several rows are narrowed to the current group,
                    // and if that still leaves more or none, to the same CatID. For example, rows
                    // in groups 3 and 7 for a product now in group 7 give the group-7 row.
                    var productList = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProducts.Where(ipg => ipg.ResourceURL == _tempProductId && ipg.NordaTiaCatalogID == flowLabCatalog.NordaTiaCatalogID).ToList();
                    if (productList != null && productList.Count > 0)
                    {
                        if (productList.Count == 1)
                            thisp = productList[0];
                        else
                        {
                            var tempiqProductList = productList.Where(ipg => ipg.ResourceURL == _tempProductId && ipg.NordaTiaProductGroupID == thispg.NordaTiaProductGroupID).ToList();
                            if (tempiqProductList.Count == 1)
                                thisp = tempiqProductList[0];
                            else
                                thisp = tempiqProductList.Where(ipg => ipg.ResourceURL == _tempProductId && ipg.CatID == p.CatID).FirstOrDefault();
                        }
                    }
                }));
                if (thisp == null)
                {
                    thisp = new NordaTiaProduct();
                    thisp.Label = p.Name;
                    // The fallback key is the product count + 1 + 90000. The lab's UniqueNumID
                    // replaces it whenever it is positive.
                    thisp.PrimaryKey = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProducts.Count() + 1 + 90000;
                    thisp.ResourceURL = p.ID;
                    // Prices arrive as integer cents through getPrice. A new product without
                    // pricing gets zero, while an existing one keeps its old price in that case.
                    if (p.Pricing.Count > 0)
                        thisp.Price = getPrice(p.Pricing.FirstOrDefault().Amount);
                    else
                        thisp.Price = Decimal.Zero;

                    if (p.UniqueNumID > 0)
                        thisp.PrimaryKey = p.UniqueNumID;

                    thisp.SKU = p.SKU;
                    thisp.Map = p.Map;
                    thisp.CatID = p.CatID;
                    thisp.NordaTiaCatalog = flowLabCatalog;
                    thisp.NordaTiaCatalogID = flowLabCatalog.NordaTiaCatalogID;
                    thisp.NordaTiaProductGroupID = thispg.NordaTiaProductGroupID;
                    thisp.NordaTiaProductGroup = thispg;
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProducts.InsertOnSubmit(thisp);
                    }));
                    _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                }
                else
                {
                    thisp.Label = p.Name;
                    if (p.Pricing.FirstOrDefault() != null) //some products do not have price. Only use orderBy options field in such cases as the file size. The Option Field can be used for A2 and A3 
                        thisp.Price = getPrice(p.Pricing.FirstOrDefault().Amount);

                    thisp.SKU = p.SKU;
                    thisp.Map = p.Map;
                    thisp.CatID = p.CatID;
                    if (p.UniqueNumID > 0)
                        thisp.PrimaryKey = p.UniqueNumID;
                    thisp.NordaTiaProductGroup = thispg;
                    thisp.NordaTiaProductGroupID = thispg.NordaTiaProductGroupID;
                }
                // The key uses the group the product was just placed in. A product that moved
                // groups was relinked above, so its key still matches in the retire pass.
                _allProductsofCatalog.Add(thispg.NordaTiaProductGroupID + "-,-" + thisp.ResourceURL);

                logger.Info("image nodes");
                // Image nodes are matched by node ID within the product. Existing nodes are not
                // updated, so a changed size or position in the download does not reach a node
                // already stored.
                foreach (var n in p.ImageNodes)
                {
                    NordaTiaProductNode thispn = null;
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        thispn = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductNodes.Where(ipg => ipg.PrimaryKey == n.ID && ipg.NordaTiaProductID == thisp.NordaTiaProductID && ipg.NordaTiaProduct.NordaTiaCatalogID == flowLabCatalog.NordaTiaCatalogID).FirstOrDefault();
                    }));
                    if (thispn == null)
                    {
                        thispn = new NordaTiaProductNode();
                        thispn.Height = n.Height;
                        thispn.Width = n.Width;
                        thispn.X = n.X;
                        thispn.Y = n.Y;
                        thispn.PrimaryKey = n.ID;
                        thispn.ResourceURL = n.ID.ToString();
                        thispn.Type = (int)NordaTiaProductNodeType.Image;
                        thispn.NordaTiaProduct = thisp;
                        thispn.NordaTiaProductID = thisp.NordaTiaProductID;
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductNodes.InsertOnSubmit(thispn);
                        }));
                        _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                    }
                }
                logger.Info("product options");
                // Product option groups are matched per product by LabID. A new group gets the
                // group count + 1 + 1000 as its key and is submitted at once, so its options can
                // copy its database ID.
                foreach (var oog in p.ProductOptions)
                {
                    NordaTiaOptionGroup iqcog = null;
                    dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        iqcog = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptionGroups.Where(a => a.ResourceURL == oog.LabID && a.NordaTiaProductID == thisp.NordaTiaProductID && a.NordaTiaProduct.NordaTiaCatalogID == flowLabCatalog.NordaTiaCatalogID).FirstOrDefault();
                    }));
                    if (iqcog == null)
                    {
                        iqcog = new NordaTiaOptionGroup();
                        iqcog.IsMandatory = oog.Required;
                        iqcog.Label = oog.Name;
                        iqcog.PrimaryKey = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptionGroups.Count() + 1 + 1000;
                        iqcog.ResourceURL = oog.LabID;
                        iqcog.NordaTiaProduct = thisp;
                        iqcog.NordaTiaProductID = thisp.NordaTiaProductID;
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptionGroups.InsertOnSubmit(iqcog);
                        }));
                        _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                    }
                    else
                    {
                        iqcog.IsMandatory = oog.Required;
                        iqcog.Label = oog.Name;
                    }
                    logger.Info("more options");
                    foreach (var oo in oog.Options)
                    {
                        NordaTiaOption opt = null;
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            opt = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptions.Where(a => a.NordaTiaOptionGroupID == iqcog.NordaTiaOptionGroupID && a.ResourceURL == oo.LabID && a.NordaTiaOptionGroup.NordaTiaProduct.NordaTiaCatalogID == flowLabCatalog.NordaTiaCatalogID).FirstOrDefault();
                        }));
                        if (opt == null)
                        {
                            opt = new NordaTiaOption();
                            // For a new product option, the fields, the key (count + 1 + 3000) and
                            // the insert are all set on the UI thread. The key is computed from
                            // the count at that moment.
                            dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                opt.Label = oo.Name;
                                opt.ResourceURL = oo.LabID;
                                opt.NordaTiaOptionGroupID = iqcog.NordaTiaOptionGroupID;
                                opt.NordaTiaOptionGroup = iqcog;
                                opt.NordaTiaOptionGroupPk = iqcog.PrimaryKey;
                                opt.PrimaryKey = _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptions.Count() + 1 + 3000;
                                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaOptions.InsertOnSubmit(opt);
                                _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                            }));
                            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                        }
                        else
                        {
                            opt.Label = oo.Name;
                        }
                    }
                }
            }

            // This loop covers product groups of every catalog, not only this one. Any group with
            // no products is deleted, including groups left behind by renamed filters.
            foreach (NordaTiaProductGroup pg in _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductGroups)
            {
                if (pg.NordaTiaProducts.Count == 0)
                {
                    _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.NordaTiaProductGroups.DeleteOnSubmit(pg);
                }
            }
            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

            logger.Info("removed products");
            // RetiredOn is cleared for every product of this catalog and submitted. The loop below
            // then sets it again for products absent from this download.
            foreach (var x in flowLabCatalog.NordaTiaProducts)
                x.RetiredOn = null;

            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
            foreach (var x in flowLabCatalog.NordaTiaProducts)
            {
                // For example, a stored product "345" in group 12 with no "12-,-345" key in this
                // download is retired with yesterday's date, unless its Map marks it as one of the
                // kept kinds.
                string match = x.NordaTiaProductGroupID + "-,-" + x.ResourceURL;
                if (!_allProductsofCatalog.Contains(match))
                {
                    if (x.Map != null)
                    {
                        if (x.Map.Trim() == "ddpose1" || x.Map.Trim() == "ddposeall")//magnets
                        {
                            x.RetiredOn = null;
                            continue;
                        }
                    }
                    if (x.RetiredOn == null)
                    {
                        x.RetiredOn = DateTime.Now.AddDays(-1);
                    }
                }
            }
            _flowCatalogController.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
        }

        /// <summary>
        /// Converts integer cents to a decimal amount. The cast happens before the division, so
        /// 1299 gives 12.99 rather than a truncated 12.
        /// </summary>
        private decimal getPrice(int p)
        {
            return (decimal)p / 100;
        }

        /// <summary>
        /// Requests an OAuth token with the password grant at the SYDEVEX address of the custom
        /// settings (SydevexApiRoot). It tries up to 20 times, 500 ms apart, and returns the raw
        /// response body, or "" if every attempt failed.
        /// </summary>
        public string Authenticate(string username, string password, string catUrl)
        {
            // This is a process-wide ServicePointManager setting, so it also applies to the
            // catalog GET and to any later request made by the application.
            ServicePointManager.Expect100Continue = true;
            // The token address comes from SydevexApiRoot in the project's custom settings, not
            // from the catUrl argument.
            string authURL = _flowCatalogController.FlowController.ProjectController.CustomSettings.SydevexApiRoot + "/oauth/token?client_id=YOUR_SYDEVEX_CLIENT_ID";

            int attempt = 0;
            String labToken = "";
            while (attempt < 20)
            {
                try
                {
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(authURL);
                    httpWebRequest.ContentType = "application/json";
                    httpWebRequest.Method = "POST";
                    httpWebRequest.UserAgent = "Flow/" + FlowContext.GetFlowVersion();
                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        // The body is a JSON object with username, password and grant_type
                        // "password", written to the request stream before the response is read.
                        string json = new JavaScriptSerializer().Serialize(new { username = username, password = password, grant_type = "password" });
                        streamWriter.Write(json);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }

                    labToken = "";
                    using (var streamReader = new StreamReader(((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream()))
                    {
                        labToken = streamReader.ReadToEnd();
                    }
                    // Setting attempt past the limit ends the loop after the first successful
                    // read.
                    attempt = 21;
                }
                catch (Exception)
                {
                    // Any exception counts as a failed attempt, including a WebException that
                    // HttpWebRequest raises for non-success statuses. With 20 attempts, the sleeps
                    // alone add up to about 10 seconds before "" is returned.
                    Thread.Sleep(500);
                    attempt++;
                }
            }
            return labToken;
        }

        /// <summary>
        /// Sends an authenticated GET for the catalog and returns the whole response body as a
        /// string. HttpWebRequest also raises a WebException for non-success statuses, so a
        /// rejected or empty token yields null, just like a network failure. Exceptions of other
        /// types are not caught and reach the caller.
        /// </summary>
        public string GetCatalog(string catURL, string currentToken)
        {
           
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(catURL);
            httpWebRequest.ContentType = "text/json";
            httpWebRequest.Method = "GET";
            httpWebRequest.UserAgent = "Flow/" + FlowContext.GetFlowVersion();
            // The header is added as one "Name: value" string. Authenticate's token ends up here
            // after CatalogSync has deserialized it into AccessToken.
            httpWebRequest.Headers.Add("Authorization: Bearer " + currentToken);
            // The Accept header asks for a vendor-specific JSON media type rather than plain
            // application/json.
            httpWebRequest.Accept = "application/vnd.sydevex.io.v1+json";
                
            string result = "";
            try
            {
                using (WebResponse response = httpWebRequest.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException)
            {
                //No catalog
                return null;
            }
            return result;
        }
    }
}
