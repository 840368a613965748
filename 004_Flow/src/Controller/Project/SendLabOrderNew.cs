/*
 * Turns a set of order packages into a lab order. It sorts the packages and subjects, renders each
 * ordered image and any layout product into the temp directory, builds the order JSON, and either
 * submits it to the lab server or gets an order number from a web service. It then writes the
 * supporting data files and PDF reports into an ORDER_<id> temp folder. SendOrder drives the whole
 * flow and calls the private helpers in turn: getEntries, getImageData and the two metadata
 * builders fill sections of the root JSON, and the getCustomerInformation overloads fill the
 * billing and shipping keys. Work that touches WPF layouts, reports or data-context lookups is
 * mostly marshalled onto the project's main dispatcher. When SaveOrderPath names an existing
 * folder, the gathered files and images are copied into an order_<id> subfolder, and done.txt is
 * copied after them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Permissions;
using System.Web;
using System.Windows.Threading;
using System.Xml;
using Flow.Schema.LinqModel.DataContext;
using NLog;
using NetServ.Net.Json;
using StructureMap;
using System.Web.Script.Serialization;
using Amazon.S3;
using Flow.Schema.Reports;
using CS = Flow.Controller.Reports.CustomReports;
using DR = Flow.Schema.Reports.ReportDataDefinitions;
using System.Printing;
using Rebex.Net;
using Flow.Controller.Catalog;
using Flow.View.Project;

using Flow.Designer.Model.Project;
using Subject = Flow.Schema.LinqModel.DataContext.Subject;
using Flow.Designer.Lib.Service;
using Flow.Designer.Model.Settings;
using Flow.Designer.Model;
using Flow.Service;
using System.Windows;
using Flow.Lib.Preferences;
using Flow.Lib;

namespace Flow.Controller.Project
{
    /// <summary>
    /// Callers set the public option properties before calling SendOrder, which reads them
    /// throughout the run. SubjectOrderBackground and NotificationInfo are replaced, and
    /// doneFileUploaded is reset, on every call, so one instance can be reused for several sends of
    /// the same project.
    /// </summary>
    internal class SendLabOrderNew
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public string Mail;
        /// <summary>
        /// Reset to false near the start of every SendOrder run.
        /// </summary>
        public bool doneFileUploaded = false;

        #region  Properties...
        /// <summary>
        /// The project whose catalog, data contexts, default green-screen background and main
        /// dispatcher nearly every step of the send uses.
        /// </summary>
        FlowProject _flowProject { get; set; }
        /// <summary>
        /// Supplies the master data context, preferences, activation key and the CurrentFlowProject
        /// that the report and data-file steps read.
        /// </summary>
        FlowController _flowController { get; set; }
        /// <summary>
        /// Name of a subject data field used as the first sort key for packages and subjects and as
        /// a column of the detailed report. Null, empty or "[None]" means no extra key, and
        /// SortField2 is only applied when this key is set.
        /// </summary>
        public string SortField1 { get; set; }
        public string SortField2 { get; set; }
        /// <summary>
        /// Passed to every RenderTempImage call. It also decides whether the JSON, metadata and
        /// trimming code use the background-specific GetDp2FileName or the plain Dp2FileName, so
        /// rendering and naming follow the same flag.
        /// </summary>
        public bool RenderGreenScreen { get; set; }
        /// <summary>
        /// Passed to RenderTempImage and, as applycrops, to getImageData, where true makes every
        /// imageData crop value and orientation zero.
        /// </summary>
        public bool ApplyCrop { get; set; }
        /// <summary>
        /// When false, the billing PDF, order form, catalog package and detailed report steps still
        /// advance progress but create no file and add nothing to filesToUpload.
        /// </summary>
        public bool doPDFReports { get; set; }
        /// <summary>
        /// Picks the Dp2FileName variant. When true, and the image is not rendered as green screen,
        /// it also turns on trimming: names over 31 characters are cut to a 27-character stem plus
        /// extension.
        /// </summary>
        public bool UseOriginalFileNames { get; set; }
        /// <summary>
        /// When true, subjects and unsuppressed images of the project's filtered subject list are
        /// added to the order even if no package refers to them.
        /// </summary>
        public bool IncludeAllSubjectsAndImages { get; set; }
        /// <summary>
        /// Destination root for a local copy of the order. It is used only when non-empty and the
        /// folder exists, and matching the lab order queue preference turns on the QA, mail and
        /// history steps.
        /// </summary>
        public string SaveOrderPath { get; set; }
        /// <summary>
        /// Maps a subject's TicketCode to the file names of the green-screen backgrounds used by
        /// its packages. It is rebuilt by SendOrder while rendering and read by getMetaDataSYDEVEX
        /// for the GSBackground field.
        /// </summary>
        public Dictionary<string, string> SubjectOrderBackground { get; set; }
        /// <summary>
        /// Read only in the SYDEVEX branch, where each entry's group and option labels go both to
        /// the JSON orderOptionSelections array and to the OrderOptionSelections XML.
        /// </summary>
        public List<OrderOptionSelected> OrderOptionList { get; set; }
        /// <summary>
        /// Progress object for the upload phase, created by SendOrder before the JSON is built.
        /// SubmitJsonOrder and SubmitJsonOrderSydevex update its message, so they depend on it
        /// being set first.
        /// </summary>
        public Flow.Lib.NotificationProgressInfo NotificationInfo { get; set; }
        /// <summary>
        /// Only the value true shows the review prompt; null and false skip it. It is consulted
        /// only when SaveOrderPath equals the lab order queue directory.
        /// </summary>
        public bool? QACheck { get; internal set; }
        #endregion

        public SendLabOrderNew(FlowProject fp, FlowController fc) { _flowProject = fp; _flowController = fc; }

        
        /// <summary>
        /// Returns the order ID string on success, an empty string when the user declines the QA
        /// review prompt, and null when free space is short, building the entries fails, or the lab
        /// server call fails. CurrentOrderPackages must hold at least one package, because the
        /// first one supplies shipping data, notes, IQOrderID and WebOrderID. The parameter is
        /// reassigned to a sorted copy, so the caller's list keeps its order. A non-null
        /// orgForBulkShipping replaces package shipping data in the JSON and reports.
        /// </summary>
        public string SendOrder(List<OrderPackage> CurrentOrderPackages, Organization orgForBulkShipping) 
        {
            logger.Info("Begin Send Order");
            // Cleared on each run so that backgrounds from an earlier send on the same instance do
            // not reach this order's metadata.
            SubjectOrderBackground = new Dictionary<string, string>();

            //
            // LOCAL DRIVE FREE SPACE CHECK
            //
            ulong NeededFreeSpaceBytes = (ulong) 8L * (ulong) 1024 * (ulong) 1024 * (ulong) 1024; //8GB
            // Required free space steps with package count. Under 10 packages needs 1 GB, 10 to 19
            // needs 2 GB, 20 to 29 needs 3 GB, 30 to 49 needs 1 GB, and 50 or more keeps the 8 GB
            // default. For example, 25 packages need 3 × 1024³ = 3,221,225,472 bytes.
            if (CurrentOrderPackages.Count < 10)
            {
                NeededFreeSpaceBytes = (ulong)1 * (ulong)1024 * (ulong)1024 * (ulong)1024; //1GB
            }
            else if (CurrentOrderPackages.Count < 20)
            {
                NeededFreeSpaceBytes = (ulong)2 * (ulong)1024 * (ulong)1024 * (ulong)1024; //2GB
            }
            else if (CurrentOrderPackages.Count < 30)
            {
                NeededFreeSpaceBytes = (ulong)3 * (ulong)1024 * (ulong)1024 * (ulong)1024; //3GB
            }
            else if (CurrentOrderPackages.Count < 50)
            {
                NeededFreeSpaceBytes = (ulong)1 * (ulong)1024 * (ulong)1024 * (ulong)1024; //1GB
            }
            // Checked against the drive holding FlowTempDirPath, because rendered images, layout
            // bitmaps and every order file are written there first. The message box is raised
            // through the main dispatcher so it is shown on the UI thread.
            if (Flow.Lib.Helpers.IOUtil.DriveFreeBytesAvailable(FlowContext.FlowTempDirPath) < NeededFreeSpaceBytes)
            {
                string message = "There is insufficient free space on the local system drive. Submit order cannot continue.";
                _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { new Flow.View.Dialogs.FlowMessageBox("Submit Order Error", message) { CancelButtonVisible = false }.ShowDialog(); }));
                logger.Warn(message);
                return null;
            }


            // True unless the master context is in PUD configuration. True selects the JSON lab
            // submission path and the JSON file written to disk; false selects the order-number
            // service and the PRM/PUD catalog files.
            bool _firstRunSendOrderReportsToTempDir = !_flowController.ProjectController.FlowMasterDataContext.IsPUDConfiguration;
            // Chooses the SYDEVEX shapes of option selections, entries and metadata, and the
            // form-encoded submission to an orders endpoint derived from the catalog URL.
            bool isSydevex = _flowController.ProjectController.FlowMasterDataContext.IsSYDEVEXConfiguration;
            doneFileUploaded = false;

            // OrderBy on a constant key gives an ordered sequence without changing order, because
            // OrderBy is stable. The optional ThenBy keys that follow become the real sort:
            // SortField1, SortField2, then Last Name and First Name, compared by ComparisonValue.
            var co = CurrentOrderPackages.OrderBy(s => true);
            if (!String.IsNullOrEmpty(SortField1) && SortField1 != "[None]")
            {
                co = co.ThenBy(a => a.SubjectOrder.Subject.SubjectData[SortField1].ComparisonValue);
                if (!String.IsNullOrEmpty(SortField2) && SortField2 != "[None]")
                {
                    co = co.ThenBy(a => a.SubjectOrder.Subject.SubjectData[SortField2].ComparisonValue);
                }
            };
            co = co.ThenBy(s => s.SubjectOrder.Subject.SubjectData["Last Name"].ComparisonValue).ThenBy(s => s.SubjectOrder.Subject.SubjectData["First Name"].ComparisonValue);
            // The sorted copy replaces the parameter, so the package loop, entries and reports all
            // see packages in sort order.
            CurrentOrderPackages = co.ToList();

            logger.Info("Getting List of Order Subjects");
            int numberOfProdUnits = 0;
            List<Subject> OrderSubjects = new List<Subject>();
            // Distinct subjects of the packages, in sorted package order. Subjects named by
            // several packages appear once.
            OrderSubjects = CurrentOrderPackages.Select(os => os.SubjectOrder.Subject).Distinct().ToList();
            if (IncludeAllSubjectsAndImages)
            {
                // The filtered subject list is read on the UI thread. Subjects already in the
                // order are skipped by Contains, so each subject is listed once before the re-sort
                // below.
                _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    foreach (Subject sx in _flowProject.GetFilteredSubjectList())
                    {
                        if (!OrderSubjects.Contains(sx))
                        {
                            OrderSubjects.Add(sx);
                        }
                    }
                }));
            }


            logger.Info("Order Contains " + CurrentOrderPackages.Count + " Packages");
            logger.Info("Order Contains " + numberOfProdUnits + " Product Units");

            //Sorting Functionality for lab order process

            var orderedSubjects = OrderSubjects.OrderBy(s => true);
            if (!String.IsNullOrEmpty(SortField1) && SortField1 != "[None]")
            {
                orderedSubjects = orderedSubjects.ThenBy(s => s.SubjectData[SortField1].ComparisonValue);
                if (!String.IsNullOrEmpty(SortField2) && SortField2 != "[None]")
                {
                    orderedSubjects = orderedSubjects.ThenBy(s => s.SubjectData[SortField2].ComparisonValue);
                }
            }
            orderedSubjects = orderedSubjects.ThenBy(s => s.SubjectData["Last Name"].ComparisonValue).ThenBy(s => s.SubjectData["First Name"].ComparisonValue);
            OrderSubjects = orderedSubjects.ToList();

            logger.Info("Get list of images for this order");
            // One progress step per package. Images added later for IncludeAllSubjectsAndImages do
            // not advance this bar.
            int totalSteps = CurrentOrderPackages.Count;
            List<SubjectImagePlus> OrderSubjectImages = new List<SubjectImagePlus>();
            Flow.Lib.NotificationProgressInfo npi = new Flow.Lib.NotificationProgressInfo("Rendering Images", "Rendering Images", 0, totalSteps, 1);
            IShowsNotificationProgress sp = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            npi.NotificationProgress = sp;
            sp.ShowNotification(npi);

            int nexti= 0;
            // Each package adds its images to OrderSubjectImages. X packages go through their
            // Units string and other packages through each product's image nodes; each image is
            // rendered into the temp directory as it is found.
            foreach (OrderPackage op in CurrentOrderPackages)
            {
                nexti++;
                npi.Update("Rendering Images for " + op.SubjectOrder.Subject.FormalFullName + " - " + op.ProductPackageDesc + "(" + (nexti) + "/" + totalSteps + ")");
                npi.Step();

                // Only the first product's background is recorded per package. A ticket code seen
                // again gets " ," plus the new file name, so two packages give for example
                // "blue.jpg ,red.jpg", and that string becomes the subject's GSBackground metadata
                // value.
                if (op.OrderProducts.FirstOrDefault() != null && !String.IsNullOrEmpty(op.OrderProducts.First().GreenScreenBackground))
                {
                    if (SubjectOrderBackground.ContainsKey(op.SubjectOrder.Subject.TicketCode))
                    {
                        SubjectOrderBackground[op.SubjectOrder.Subject.TicketCode] += " ," + Path.GetFileName(op.OrderProducts.First().GreenScreenBackground);
                    }
                    else
                    {
                        SubjectOrderBackground.Add(op.SubjectOrder.Subject.TicketCode, Path.GetFileName(op.OrderProducts.First().GreenScreenBackground));
                    }
                }

                // X packages carry their contents in the Units string instead of OrderProductList,
                // so the images are taken from each unit's map and image name.
                if (op.ProductPackage.IsAnyXPackage)
                {
                    if (op.Units != null && op.Units.Length > 1)
                    {
                        // Units are separated by ';' and each unit holds map, quantity and image
                        // file name separated by ",-,". For example "mapA,-,2,-,pic1.jpg" gives
                        // map "mapA", q "2" and img1 "pic1.jpg". Units shorter than two characters
                        // are not processed at all.
                        foreach (string unit in op.Units.Split(';'))
                        {
                            string map = unit.Split(new string[] { ",-," }, StringSplitOptions.None)[0].Trim();
                            string q = (unit.Split(new string[] { ",-," }, StringSplitOptions.None)[1]);
                            string img1 = unit.Split(new string[] { ",-," }, StringSplitOptions.None)[2];
                            SubjectImage SubjectImage = op.SubjectImage;

                            // The unit's image replaces the package image only when img1 is
                            // non-empty, differs from the package image's file name, and names one
                            // of the same subject's images. Otherwise the package's own
                            // SubjectImage is used.
                            if (img1.Length > 0 && SubjectImage.ImageFileName != img1 && op.SubjectImage.Subject.SubjectImages.Any(sim => sim.ImageFileName == img1))
                            {
                                SubjectImage = op.SubjectImage.Subject.SubjectImages.FirstOrDefault(sim => sim.ImageFileName == img1);
                            }

                            // A unit whose map matches no catalog package is passed over without
                            // any image or message.
                            ProductPackage prodPackHolder = _flowProject.FlowCatalog.ProductPackages.FirstOrDefault(ptemp => ptemp.Map == map);
                            if (prodPackHolder != null)
                            {
                                // Only the first composition of the matched package is used.
                                // BaseProduct is built here because its OrderProductID names the
                                // rendered layout file.
                                ProductPackageComposition ppctemp = prodPackHolder.ProductPackageCompositions.FirstOrDefault();
                                OrderProduct BaseProduct = new OrderProduct(ppctemp.NordaTiaProduct, op.SubjectOrder, ppctemp.DisplayLabel, ppctemp.NordaTiaProduct.ResourceURL);
                                if (SubjectImage != null)
                                {
                                    string background = op.GreenScreenBackground;
                                    string newImageName = SubjectImage.Dp2FileName(UseOriginalFileNames);
                                    string newImagePath = SubjectImage.ImagePathFullRes;

                                    // The preference replaces the default of 85 only when it is
                                    // above 50. A setting of 40 gives 85 and a setting of 92 gives
                                    // 92; the same rule appears in the other two render paths.
                                    long compr = 85; // jpeg Default to 85
                                    if (_flowProject.FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression > 50)
                                    {
                                        compr = _flowProject.FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression;
                                    }
                                    // RenderTempImage writes into the temp directory and returns
                                    // the written path. The name sent on is taken from that path,
                                    // not from Dp2FileName.
                                    newImagePath = SubjectImage.RenderTempImage(FlowContext.FlowTempDirPath, ApplyCrop, RenderGreenScreen, op.GreenScreenBackground,false, compr,300,true,"");//not in a folder
                                    newImageName = Path.GetFileName(newImagePath);

                                    // Green-screen names over 31 characters become their first 24
                                    // characters, an underscore, and the text after the last
                                    // underscore. For example
                                    // "ABCDEFGHIJKLMNOPQRSTUVWXYZ12_bg.jpg" (35 characters)
                                    // becomes "ABCDEFGHIJKLMNOPQRSTUVWX_bg.jpg" (31 characters).
                                    if (RenderGreenScreen && SubjectImage.IsGreenscreen)
                                    {
                                        if (newImageName.Length > 31)
                                            newImageName = newImageName.Substring(0, 24) + "_" + newImageName.Split(new string[] { "_" }, StringSplitOptions.None).Last();
                                    }
                                    else
                                    {
                                        // With original names, a name over 31 characters keeps a
                                        // 27-character stem plus its extension. A 35-character
                                        // stem with ".jpg" becomes 27 + 4 = 31 characters.
                                        if (UseOriginalFileNames)
                                        {
                                            if (newImageName.Length > 31)
                                                newImageName = Path.GetFileNameWithoutExtension(newImageName).Substring(0, 27) + Path.GetExtension(newImageName);
                                        }
                                    }

                                    bool isRenderelays = false;
                                    string imgMap = null;
                                    // Layout products are rendered to a single JPEG named
                                    // TicketCode_OrderProductID.jpg in the temp directory, and
                                    // that name and path replace the ones from RenderTempImage.
                                    if (ppctemp != null && ppctemp.Renderlayout)
                                    {

                                        logger.Info("About to render a layout");

                                        isRenderelays = true;
                                        imgMap = ppctemp.NordaTiaProduct.Map;
                                        newImageName = op.SubjectOrder.Subject.TicketCode + "_" + BaseProduct.OrderProductID.ToString() + ".jpg";
                                        newImagePath = Path.Combine(FlowContext.FlowTempDirPath, newImageName);

                                        var orderedSubjectImage = SubjectImage;
                                        // The layout is built and rendered as a WPF canvas, so
                                        // this runs on the UI thread. The returned stream becomes
                                        // a Bitmap saved to newImagePath, and both are disposed by
                                        // the using blocks.
                                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                            {
                                                var layoutName = _flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Layout.LayoutsDirectory;
                                                var _currentLayoutFile = new DisplayableFile(new FileInfo(Path.Combine(layoutName, ppctemp.Layout)));

                                                string gsBg = null;
                                                if (op.GreenScreenBackground != null)
                                                {
                                                    gsBg = op.GreenScreenBackground;
                                                }
                                                using (var canvas = RenderLayoutPreviewToMs(op.SubjectOrder.Subject, orderedSubjectImage, _currentLayoutFile, gsBg))
                                                using (var bitmap = new Bitmap(canvas))
                                                {
                                                    bitmap.Save(newImagePath);
                                                }

                                            }));
                                    }
                                    logger.Info("About to apply a crop");


                                    // isRenderelays and imgMap travel with the image into the
                                    // image data, metadata and data-file steps, which treat layout
                                    // renders differently from ordinary images.
                                    SubjectImagePlus siPlus = new SubjectImagePlus(SubjectImage, background, newImageName, newImagePath, isRenderelays, imgMap);

                                    // An image is added once per combination of SubjectImage,
                                    // Background and NewImagePath. The same pose ordered twice
                                    // with the same background yields one file.
                                    if (!OrderSubjectImages.Any(b => (b.SubjectImage == siPlus.SubjectImage) && (b.Background == siPlus.Background) && (b.NewImagePath == siPlus.NewImagePath)))
                                    {
                                        OrderSubjectImages.Add(siPlus);
                                    }

                                }
                            }
                        }
                    }
                }
                else
                {
    
                    foreach (OrderProduct prod in op.OrderProductList)
                    {
                        // i counts the nodes of this product that pass the suppression filter. It
                        // is used below to render a layout product only once.
                        int i = 0;
                        foreach (OrderProductNode node in prod.OrderProductNodes)
                        {
                            // A node is skipped only when the project's
                            // OrderFilterFilteredSubjects is on and the node's image is
                            // suppressed. Nodes with no image pass the filter but are dropped by
                            // the next check.
                            if (!_flowProject.FlowProjectDataContext.OrderFilterFilteredSubjects || node.SubjectImage == null || !node.SubjectImage.IsSuppressed)
                            {
                                i++;
                                // Only image nodes (node type 1) that have a SubjectImage produce
                                // a rendered file.
                                if (node.SubjectImage != null && node.NordaTiaProductNodeType == 1)
                                {
                                    string background = null;
                                    string newImageName = node.SubjectImage.Dp2FileName(UseOriginalFileNames);
                                    string newImagePath = node.SubjectImage.ImagePathFullRes;
                                    //new background rules
                                    if (prod.ProductPackageComposition == null && !String.IsNullOrEmpty(prod.ResourceURL)) prod.UpdateProductPackageComposition(prod.ResourceURL);
                                    // A product with no composition but with a ResourceURL first
                                    // loads one from that URL. Then, for non-layout products or
                                    // ones lacking a ResourceURL, the catalog product matching the
                                    // ResourceURL is looked up on the UI thread and passed to
                                    // UpdateResourceURL.
                                    if ((prod.ProductPackageComposition != null && !prod.ProductPackageComposition.Renderlayout) || String.IsNullOrEmpty(prod.ResourceURL))
                                    {
                                        NordaTiaProduct iqprd = null;
                                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                            iqprd = _flowController.ProjectController.FlowMasterDataContext.NordaTiaProducts.FirstOrDefault(iqp => iqp.ResourceURL == prod.ResourceURL);
                                        }));
                                        prod.UpdateResourceURL(iqprd);

                                        if (String.IsNullOrEmpty(prod.ResourceURL))
                                        {
                                            // Up to five attempts, 500 ms apart, to recover the
                                            // ResourceURL by the product's primary key. Success
                                            // sets t to 6 to leave the loop. A missing product
                                            // makes iqProduct null, and reading its ResourceURL
                                            // throws, which counts as a failed attempt.
                                            for (int t = 0; t < 5; t++)
                                            {
                                                try
                                                {
                                                    logger.Info("missing prod resource url, trying to correct it");
                                                    var iqProduct = _flowController.ProjectController.FlowMasterDataContext.NordaTiaProducts.FirstOrDefault<NordaTiaProduct>(iqp => iqp.PrimaryKey == prod.NordaTiaProductPk);
                                                    logger.Info("missing prod resource url: " + iqProduct.ResourceURL);
                                                    prod.ResourceURL = iqProduct.ResourceURL;
                                                    logger.Info("missing prod resource url, done correcting");
                                                    t = 6;
                                                }
                                                catch (Exception ex)
                                                {
                                                    logger.Info("missing prod resource url, failed buy will retry: " + (t + 1));
                                                    System.Threading.Thread.Sleep(500);
                                                }
                                            }
                                        }
                                    }

                                    logger.Info("Sub: " + op.SubjectOrder.Subject.TicketCode + " - pkg/prd: " + op.ProductPackageDesc + "/" +prod.Label);
                                    // Background precedence is product, then package, then project
                                    // default. For example, a product with no background in a
                                    // package set to "sky.jpg" renders with "sky.jpg", and with
                                    // neither set it uses DefaultGreenScreenBackground.
                                    background = prod.GreenScreenBackground;
                                    logger.Info("using prod bg: " + background);
                                    if (String.IsNullOrEmpty(background) && !String.IsNullOrEmpty(op.GreenScreenBackground))
                                    {
                                        background = op.GreenScreenBackground;
                                        logger.Info("using pkg bg: " + background);
                                    }
                                    if (String.IsNullOrEmpty(background))
                                    {
                                        background = _flowProject.DefaultGreenScreenBackground;
                                        logger.Info("using default bg: " + background);
                                    }

                              


                                    long compr = 85; // jpeg Default to 85
                                    if (_flowProject.FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression > 50)
                                    {
                                        compr = _flowProject.FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression;
                                    }
                                    // Unlike the X package and extra-image paths, Dp2FileName is
                                    // passed as the last argument here.
                                    newImagePath = node.SubjectImage.RenderTempImage(FlowContext.FlowTempDirPath, ApplyCrop, RenderGreenScreen,background, false, compr,300,true,newImageName);//not in a folder

                                    newImageName = Path.GetFileName(newImagePath);

                                    // An empty result is only logged with the render inputs.
                                    // Processing continues and the empty path is recorded in the
                                    // image entry.
                                    if (String.IsNullOrEmpty(newImagePath))
                                    {
                                        logger.Info("TempPath: " + FlowContext.FlowTempDirPath);
                                        logger.Info("ApplyCrop: " + ApplyCrop);
                                        logger.Info("RenderGS: " + RenderGreenScreen);
                                        logger.Info("GSBackground: " + prod.GreenScreenBackground);
                                        logger.Info("NewImageName: " + node.SubjectImage.Dp2FileName(UseOriginalFileNames));
                                        logger.Info("SourceImagePath: " + node.SubjectImage.ImagePathFullRes);
                                    }

                                    if (RenderGreenScreen && node.SubjectImage.IsGreenscreen)
                                    {
                                        {
                                            if (newImageName.Length > 31)
                                                newImageName = newImageName.Substring(0, 24) + "_" + newImageName.Split(new string[] { "_" }, StringSplitOptions.None).Last();
                                        }
                                    }
                                    else
                                    {

                                        if (UseOriginalFileNames)
                                        {
                                            {
                                                if (newImageName.Length > 31)
                                                newImageName = Path.GetFileNameWithoutExtension(newImageName).Substring(0, 27) + Path.GetExtension(newImageName);
                                            }
                                        }
                                    }
                                    bool isRenderelays = false;
                                    string imgMap = null;
                                    if (prod.ProductPackageComposition != null && prod.ProductPackageComposition.Renderlayout)
                                    {

                                        logger.Info("About to render a layout");
                                        // Because i counts accepted nodes, only the first accepted
                                        // node of a layout product renders. Later nodes break out
                                        // of the node loop before being added, so the product
                                        // yields one rendered file.
                                        if (i > 1) break;

                                        isRenderelays = true;
                                        imgMap = prod.ProductPackageComposition.NordaTiaProduct.Map;
                                        // UniqueProductImageName is also the filename that
                                        // getEntries and both metadata builders write for layout
                                        // products, so the rendered file and the JSON refer to the
                                        // same name.
                                        newImageName = node.OrderProduct.UniqueProductImageName;
                                        newImagePath = Path.Combine(FlowContext.FlowTempDirPath, newImageName);

                                        // The layout receives the product's first node that has an
                                        // image. That node always exists here, because the current
                                        // node has one.
                                        var orderedSubjectImage = prod.OrderProductNodes.FirstOrDefault(n => n.SubjectImage != null).SubjectImage;
                                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                            var layoutName = _flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Layout.LayoutsDirectory;
                                            var _currentLayoutFile = new DisplayableFile(new FileInfo(Path.Combine(layoutName, prod.ProductPackageComposition.Layout)));

                                            string gsBg = null;
                                            if (prod.GreenScreenBackground != null)
                                            {
                                                gsBg = prod.GreenScreenBackground;
                                            }
                                            using (var canvas = RenderLayoutPreviewToMs(op.SubjectOrder.Subject, orderedSubjectImage,_currentLayoutFile, gsBg))
                                            using (var bitmap = new Bitmap(canvas))
                                            {
                                                bitmap.Save(newImagePath);
                                            }

                                        }));
                                    }
                                    logger.Info("About to apply a crop");


                                    SubjectImagePlus siPlus = new SubjectImagePlus(node.SubjectImage, background, newImageName, newImagePath, isRenderelays, imgMap);

                                    if (!OrderSubjectImages.Any(b=> (b.SubjectImage == siPlus.SubjectImage) && (b.Background == siPlus.Background) && (b.NewImagePath == siPlus.NewImagePath)))
                                    {
                                        OrderSubjectImages.Add(siPlus);
                                    }

                                }

                            }

                        }
                    }
                }
            }
            npi.Complete("Done Rendering Images");

            //now add the rest of the images for this subject - Group Image and Standard Images all pets
            if (IncludeAllSubjectsAndImages)
            {
                // The list loaded here is replaced on the UI thread by the unsuppressed images of
                // the filtered subjects, which is the list the loop below walks.
                List<SubjectImage> sis = _flowProject.FlowProjectDataContext.SubjectImages.ToList();
                _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    sis = _flowProject.GetFilteredSubjectList().SelectMany(s => s.SubjectImages.Where(img => !img.IsSuppressed)).ToList();
                }));
                foreach (SubjectImage si in sis)
                {
                    if (!_flowProject.FlowProjectDataContext.OrderFilterFilteredSubjects || !si.IsSuppressed)
                    {
                        string background = null;
                        string newImageName = si.Dp2FileName(UseOriginalFileNames);
                        // With green screen on, green-screen and PNG images take the
                        // background-specific name; background is still null at this point.
                        if (RenderGreenScreen)
                        {
                            if (si.IsGreenscreen || si.IsPng)
                            {
                                newImageName = si.GetDp2FileName(background, UseOriginalFileNames, RenderGreenScreen);
                            }
                        }

                        string newImagePath = si.ImagePath;


                        long compr = 85; // jpeg Default to 85
                        if (_flowProject.FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression > 50)
                        {
                            compr = _flowProject.FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression;
                        }
                        // Extra images always render with the project default background, but
                        // their entry records a null Background. The name sent on is the one
                        // computed above, not the file name of the returned path.
                        newImagePath = si.RenderTempImage(FlowContext.FlowTempDirPath, ApplyCrop, RenderGreenScreen, _flowProject.DefaultGreenScreenBackground, false, compr, 300, true, "");//not in a folder
                        // Extra images use the 24-plus-suffix trimming regardless of
                        // RenderGreenScreen or UseOriginalFileNames.
                        if (newImageName.Length > 31)
                            newImageName = newImageName.Substring(0, 24) + "_" + newImageName.Split(new string[] { "_" }, StringSplitOptions.None).Last();

                        SubjectImagePlus siPlus = new SubjectImagePlus(si, background, newImageName, newImagePath, false, null);
                        if (!OrderSubjectImages.Any(b => (b.SubjectImage == siPlus.SubjectImage) && (b.Background == siPlus.Background) && (b.NewImagePath == siPlus.NewImagePath)))
                        {
                             OrderSubjectImages.Add(siPlus);
                        } 
                    }
                }

            }

            logger.Info("About to upload order to lab");

            // The upload bar counts 4 base steps, one each for green-screen images and selected
            // reports, 5 for the data files and reports, and one per image. For example, 120
            // images give 4 + 1 + 1 + 5 + 120 = 131 steps.
            int numberOfOrderUploadSteps = 4;

            // Rendering Grn Screen Images
            numberOfOrderUploadSteps++;

            // Render Selected Reports
            numberOfOrderUploadSteps++;

            // Created Order Forms pdf, Crop Data, Billing Report, Img Match Data, 
            numberOfOrderUploadSteps = numberOfOrderUploadSteps + 5;

            // Number of images
            numberOfOrderUploadSteps = numberOfOrderUploadSteps + OrderSubjectImages.Count;

            List<string> filesToUpload = new List<string>();

            NotificationInfo = new NotificationProgressInfo("Uploading Order To Lab", "Preparing Upload...", 0, numberOfOrderUploadSteps, 1);
            IShowsNotificationProgress m = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            NotificationInfo.NotificationProgress = m;
            m.ShowNotification(NotificationInfo);

            // BuildRootJsonOrder
            Organization tempShipOrg;

            // The shipping organization for reports is either the bulk organization or one built
            // from the first package. The package's ZIP is used unless blank, in which case the
            // subject order's ZIP is used, and the name is shipping first name plus last name.
            if (orgForBulkShipping != null)
            {
                tempShipOrg = orgForBulkShipping;
            }
            else
            {
                tempShipOrg = new Organization();
                tempShipOrg.OrganizationShippingAddressLine1 = CurrentOrderPackages[0].ShippingAddress;
                tempShipOrg.OrganizationShippingCity = CurrentOrderPackages[0].ShippingCity;
                tempShipOrg.OrganizationShippingStateCode = CurrentOrderPackages[0].ShippingState;
                if (CurrentOrderPackages[0].ShippingZip != null)
                {
                    tempShipOrg.OrganizationShippingZipCode = CurrentOrderPackages[0].ShippingZip.Trim();
                }
                if (String.IsNullOrEmpty(tempShipOrg.OrganizationShippingZipCode) && CurrentOrderPackages[0].SubjectOrder.ShippingZipCode != null)
                {
                    tempShipOrg.OrganizationShippingZipCode = CurrentOrderPackages[0].SubjectOrder.ShippingZipCode.Trim();
                }
                tempShipOrg.OrganizationName = CurrentOrderPackages[0].ShippingFirstName + " " + CurrentOrderPackages[0].ShippingLastName;
            }

            // orderID stays "0" until the lab server or the order-number service supplies one.
            var orderID = "0";
            JsonObject rootOrder = new JsonObject();
            rootOrder.Add("sortField1", SortField1);
            rootOrder.Add("sortField2", SortField2);

            #region OrderOptionSelections

            // This XML is filled only in the SYDEVEX branch from OrderOptionList. It is later
            // passed to the billing XML report even when empty.
            XmlDocument xmlx = new XmlDocument();
            XmlDeclaration xmldeclarationx = xmlx.CreateXmlDeclaration("1.0", null, null);
            xmlx.AppendChild(xmldeclarationx);
            XmlElement OrderOptionSelections = xmlx.CreateElement("OrderOptionSelections");
            xmlx.AppendChild(OrderOptionSelections);
            #endregion

            if (_firstRunSendOrderReportsToTempDir)
            {

                #region Get Batch Info Stuff for Web Services
                logger.Info("Generate Order JSON");
                NotificationInfo.Update("Generate Order JSON");
                NotificationInfo.Step();

                rootOrder.Add("name", _flowProject.FlowProjectName);
                rootOrder.Add("labCustomerId", _flowProject.Studio.LabCustomerID);

                // SYDEVEX orders send option labels from OrderOptionList. Other orders send the
                // resource URLs of the project's order and packaging options and of the first
                // package's subject order options.
                if (isSydevex)
                {
                    JsonArray ja = new JsonArray();

                    if (OrderOptionList != null)
                    {
                        foreach (OrderOptionSelected I in OrderOptionList)
                        {
                            JsonObject optionSelectionJson = new JsonObject();

                            XmlElement OrderOptionSelection_element = xmlx.CreateElement("OrderOptionSelection");
                            OrderOptionSelections.AppendChild(OrderOptionSelection_element);

                            if (isSydevex)
                            {
                                optionSelectionJson.Add("optionGroupID", I.OptionGroupLabel);
                                optionSelectionJson.Add("optionID", I.OptionLabel);

                                XmlElement OptionGroupRef_element = xmlx.CreateElement("optionGroupID");
                                OptionGroupRef_element.InnerText = I.OptionGroupLabel;
                                OrderOptionSelection_element.AppendChild(OptionGroupRef_element);

                                XmlElement OptionRef_element = xmlx.CreateElement("optionID");
                                OptionRef_element.InnerText = I.OptionLabel;
                                OrderOptionSelection_element.AppendChild(OptionRef_element);
                            }


                            ja.Add(optionSelectionJson);
                        }
                    }
                    rootOrder.Add("orderOptionSelections", ja);
                }
                else
                {
                    rootOrder.Add("orderOptionSelections", getOrderOptionSelections(CurrentOrderPackages[0]));
                }

                // Only the first shipping option is sent, and JSON null is sent when the project
                // has none.
                string ors = getShipmentOptionSelections();

                if (String.IsNullOrEmpty(ors))
                {
                    rootOrder.Add("shipmentOption", JsonNull.Null);
                }
                else
                {
                    // A fixed catalog path prefix is removed from the shipping option URL before
                    // it is sent.
                    if (ors.Contains("catalog/34/"))
                    {
                        ors = ors.Replace("catalog/34/", "");
                    }
                    rootOrder.Add("shipmentOption", ors);
                }

                // The bulk organization overload sends its shipping address and contacts.
                // Otherwise the first package and the studio supply billing and shipping.
                if (orgForBulkShipping != null)
                {
                    getCustomerInformation(orgForBulkShipping, ref rootOrder);
                }
                else
                {
                    getCustomerInformation(CurrentOrderPackages[0], _flowProject.Studio, ref rootOrder);
                }

                JsonArray entries = null;
                // getEntries throws when an image node has no image. The message names the
                // subject, is shown to the user, and makes SendOrder return null before anything
                // is submitted.
                try
                {
                    entries = getEntries(CurrentOrderPackages,isSydevex);
                }
                catch (Exception ex1)
                {
                    _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { new Flow.View.Dialogs.FlowMessageBox("Error with Subject", ex1.Message) { CancelButtonVisible = false }.ShowDialog(); }));
                    NotificationInfo.Message = "Error Submitting an Order";
                    NotificationInfo.ShowDoneButton();
                    logger.ErrorException("Error with subject", ex1);
                    return null;
                }

                // IQOrderID and WebOrderID are sent only when present and positive, and Notes only
                // when non-empty, all taken from the first package.
                if (CurrentOrderPackages[0].IQOrderID != null)
                {
                    if (CurrentOrderPackages[0].IQOrderID > 0)
                    {
                        rootOrder.Add("IQOrderID", CurrentOrderPackages[0].IQOrderID.ToString());
                    }
                }
                if (CurrentOrderPackages[0].WebOrderID != null)
                {
                    if (CurrentOrderPackages[0].WebOrderID > 0)
                    {
                        rootOrder.Add("WebOrderID", CurrentOrderPackages[0].WebOrderID.ToString());
                    }
                }

                if (CurrentOrderPackages[0].Notes != null)
                {
                    if (CurrentOrderPackages[0].Notes.Length > 0)
                    {
                        rootOrder.Add("Notes", CurrentOrderPackages[0].Notes.ToString());
                    }
                }

                rootOrder.Add("entries", entries);
                // getImageData receives ApplyCrop, so crops applied at render time are not sent
                // again as crop values.
                rootOrder.Add("imageData", getImageData(OrderSubjectImages, ApplyCrop));

                if (isSydevex)
                {
                    rootOrder.Add("metadata", getMetaDataSYDEVEX(OrderSubjects, CurrentOrderPackages, OrderSubjectImages, isSydevex));
                }
                else
                {
                    rootOrder.Add("metadata", getMetaData(OrderSubjects, CurrentOrderPackages, OrderSubjectImages, isSydevex));
                }

                // The JSON is serialized and written to a temp file with a random six-character
                // suffix before submission, so its text is on disk even if the lab call fails.
                // JsonWriter escapes "/" as "\/", and the Replace turns it back.
                JsonWriter jw = new JsonWriter();
                rootOrder.Write(jw);
                string jsonString = jw.ToString().Replace("\\/", "/");
                var fx = File.CreateText(FlowContext.Combine(FlowContext.FlowTempDirPath, "JSON_ORDER_temp" + Flow.Lib.Helpers.TicketGenerator.GenerateTicketString(6) + ".txt"));
                fx.Write(jsonString);
                fx.Close();


                logger.Info("Submit Order JSON to Lab Server");
                NotificationInfo.Update("Submit Order JSON to Lab Server");
                NotificationInfo.Step();

                string orderUri = _flowProject.FlowMasterDataContext.PreferenceManager.Upload.OrderSubmission.NordaTiaOrderSubmissionUrl;
                string username = _flowProject.FlowMasterDataContext.PreferenceManager.Upload.CatalogRequest.GetCatalogUsername;
                string password = _flowProject.FlowMasterDataContext.PreferenceManager.Upload.CatalogRequest.GetCatalogPassword;

                JsonObject order = new JsonObject();

                try
                {
                    if (isSydevex)
                    {
                        // The catalog base URL is split at "/catalogs/". For
                        // "base/catalogs/42?x=1" the orders URI becomes "base/orders" and the
                        // second half "42?x=1" is passed on as the catalog id.
                        var firstHalf = _flowProject.FlowMasterDataContext.PreferenceManager.Upload.CatalogRequest.NordaTiaBaseUrl.Split(new string[] { "/catalogs/" }, StringSplitOptions.None)[0];
                        var secondHalf = _flowProject.FlowMasterDataContext.PreferenceManager.Upload.CatalogRequest.NordaTiaBaseUrl.Split(new string[] { "/catalogs/" }, StringSplitOptions.None)[1];
                        orderUri = firstHalf + "/orders";
                        // The SYDEVEX call receives an empty JsonObject as its content, together
                        // with catalog id, project name and the studio's lab customer ID as the
                        // customer name.
                        var oresults = SubmitJsonOrderSydevex(new JsonObject() , orderUri, username, password, secondHalf, _flowProject.FlowProjectName, _flowProject.Studio.LabCustomerID);

                        JavaScriptSerializer serializer = new JavaScriptSerializer();

                        // The response text is read as OrderResults, and its sequential id becomes
                        // the order number.
                        var d = serializer.Deserialize<OrderResults>(oresults);

                        orderID = d.order_short.sequential_id.ToString();

                    }
                    else
                    {
                        order = SubmitJsonOrder(rootOrder, orderUri, username, password);
                        // The ID is the last segment of the Location header that SubmitJsonOrder
                        // placed under "orderID".
                        orderID = order["orderID"].ToString();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including an exception raised by SubmitJsonOrder for an HTTP
                    // error, is shown with the server URI. The progress is cancelled and null is
                    // returned, so no folder or report is created.
                    _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { new Flow.View.Dialogs.FlowMessageBox("Error Sending Order", "Flow is unable to connect to the Lab's Server.\nServer: " + orderUri + "\n\n" + ex.Message) { CancelButtonVisible = false }.ShowDialog(); }));
                    NotificationInfo.Cancel();
                    logger.ErrorException("Unable to connect to the Lab's Server to send order", ex);
                    return null;
                }

                #endregion
            }
            else
            {
                try
                {
                    // PUD configuration gets its order number from a GET to the order-number
                    // service.
                    string webOrderIDstring = new Lib.Web.PostSubmitter { Url = Flow.Properties.Settings.Default.OrderNumberServiceUrl, Type = Lib.Web.PostSubmitter.PostTypeEnum.Get }.Post();
                    if (webOrderIDstring != null)
                    {
                        orderID = webOrderIDstring;
                    }
                    double newVar;
                    // A "0", non-numeric or failed result becomes "2" plus six random digits; for
                    // example "2" + "483920" gives "2483920".
                    if (orderID == "0" || !Double.TryParse(orderID, out newVar))
                    {
                        orderID = "2" + Flow.Lib.Helpers.TicketGenerator.GenerateNumericTicketString(6).Trim();
                    }
                }
                catch
                {
                    orderID = "2" + Flow.Lib.Helpers.TicketGenerator.GenerateNumericTicketString(6).Trim();
                }
            }

            // Every data file and report of this order is written to ORDER_<orderID> under the
            // temp directory. Rendered images stay in the temp directory itself.
            string orderTemp = FlowContext.Combine(FlowContext.FlowTempDirPath, "ORDER_" + orderID);

            if (!Directory.Exists(orderTemp))
            {
                Directory.CreateDirectory(orderTemp);
            }

            if (_firstRunSendOrderReportsToTempDir)
            {
                #region Write Order JSON File to disk - only for image import
                logger.Info("Write Order JSON Disk");
                NotificationInfo.Update("Write Order JSON Disk");

                JsonWriter jw = new JsonWriter();
                rootOrder.Write(jw);
                string jsonString = jw.ToString().Replace("\\/", "/");
                // The same JSON text is written again, now named after the real order ID, and it
                // is the copy added to filesToUpload.
                string jsonFile = FlowContext.Combine(orderTemp, "JSON_ORDER_" + orderID + ".txt");
                StreamWriter sw = File.CreateText(jsonFile);
                sw.Write(jsonString);
                sw.Close();

                filesToUpload.Add(jsonFile);

                // The analytics upload is best effort: a failure is logged and the send continues.
                try
                {
                    // Send order analytics
                    SubmitJsonOrderAnalytics(orderID, jsonFile);
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Unable to send order analytics", ex);
                }
                #endregion
            }

            #region Compile ImageMatchData File
            logger.Info("About to Create IM data file");
            NotificationInfo.Update("Creating ImageMatch data file");
            NotificationInfo.Step();
            // The ImageMatch data file is built on the UI thread. If it throws, the warning is
            // logged and the file is not added to filesToUpload.
            _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {

                try
                {
                    logger.Info("About compile IM data");
                    var imDataFile = Path.Combine(orderTemp, "ImageMatchData_" + orderID + ".txt");
                    logger.Info("About to interface to CustomReports");
                    CS.CreateImageMatchDataFile(_flowController.ProjectController.CurrentFlowProject, orderID, OrderSubjects, CurrentOrderPackages, OrderSubjectImages, imDataFile, RenderGreenScreen);
                    logger.Info("About to add IM data file to the list of files to upload");
                    filesToUpload.Add(imDataFile);
                }
                catch (Exception e)
                {
                    logger.WarnException("Ignoring a caught exception: ", e);
                }

            }));
            #endregion

            #region Compile PRM Product File/Compile PUD File (if applicable)

            // Only the PUD path writes the catalog PRM file. The PUD catalog is copied in only
            // when it exists in the product catalogs directory.
            if (!_firstRunSendOrderReportsToTempDir)
            {
                var prmFile = Path.Combine(orderTemp, "FlowCatalog.prm");
                _flowController.ProjectController.CurrentFlowProject.FlowCatalog.WritePRMData(prmFile, true);
                filesToUpload.Add(prmFile);
                var pudFile = Path.Combine(orderTemp, "PUDCatalog.pud");
                var pudFileTemp = Path.Combine(FlowContext.FlowProductCatalogsDirPath, "PUDCatalog.pud");
                if (File.Exists(pudFileTemp))
                {
                    File.Copy(pudFileTemp, pudFile);
                    filesToUpload.Add(pudFile);
                }
            }
            #endregion

            #region OrderForm XML Form & Billing Report Info
            XmlDocument xml = new XmlDocument();
            XmlDeclaration xmldeclaration = xml.CreateXmlDeclaration("1.0", null, null);
            xml.AppendChild(xmldeclaration);
            XmlElement orderForm = xml.CreateElement("OrderForm");
            xml.AppendChild(orderForm);

            // Each order form field with a non-blank name becomes an element named by
            // RemoveSpecialCharacters and holding the selected value. The element goes into the
            // billing XML report.
            foreach (OrderFormFieldLocal ofl in _flowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.OrderFormFieldLocals)
            {
                if (!String.IsNullOrWhiteSpace(ofl.FieldName))
                {
                    XmlElement child = xml.CreateElement(Util.RemoveSpecialCharacters(ofl.FieldName));
                    child.InnerText = ofl.SelectedValue;
                    orderForm.AppendChild(child);
                }

            }

            #endregion

            #region Compile CropData File

            logger.Info("Creating CropData file");
            NotificationInfo.Update("Creating CropData file");
            NotificationInfo.Step();
            _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {

                    var cropDataFile = Path.Combine(orderTemp, "CropData.txt");
                    using (var sw = new StreamWriter(cropDataFile))
                    {
                        // The crop file is tab-separated, with one row per order image. The new
                        // image name fills both the first two columns, followed by the image's
                        // stored fractional crop values.
                        sw.WriteLine("ImageName" + "\t" + "ImagePath" + "\t" + "CropL" + "\t" + "CropT" + "\t" + "CropW" + "\t" + "CropH" + "\t" + "CropErrors" + "\t" + "Rotation");
                        foreach (SubjectImagePlus img in OrderSubjectImages)
                        {
                            sw.WriteLine(img.NewImageName + "\t" + img.NewImageName + "\t" + img.SubjectImage.CropL.ToString() + "\t" + img.SubjectImage.CropT.ToString() + "\t" + img.SubjectImage.CropW.ToString() + "\t" + img.SubjectImage.CropH.ToString());
                        }
                    }
                    filesToUpload.Add(cropDataFile);
                }));
            #endregion

            // Each report step runs in a loop of up to five attempts. Success sets y to 100 to
            // leave the loop, and an exception, including one raised inside the dispatcher call,
            // is swallowed and the step repeats.
            for (int y = 0; y < 5;)
            {
                y++;
                try
                {
                    #region Billing Report


                    logger.Info("Creating Billing XML Report");
                    NotificationInfo.Update("Creating Billing XML Report");
                    NotificationInfo.Step();

                    bool doneWithReport = false;

                    // Dispatcher.Invoke runs the delegate on the UI thread and returns after it
                    // finishes, and the poll below waits at most about 32 one-second sleeps if the
                    // flag is still false.
                    _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            string xmlBillingReport = Path.Combine(orderTemp, "BillingReport_" + orderID + ".xml");
                            // The billing XML combines packages, images, the shipping
                            // organization, the order form XML and the option selections XML.
                            var doc = CS.GetXMLBillingReport(_flowController.ProjectController.CurrentFlowProject, orderID, CurrentOrderPackages, OrderSubjectImages, tempShipOrg, orderForm, OrderOptionSelections);
                            doc.Save(xmlBillingReport);
                            filesToUpload.Add(xmlBillingReport);

                            doneWithReport = true;
                        }));

                    int i = 0;
                    while (!doneWithReport)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (i++ > 30)
                        {
                            break;
                        }
                    }
                    y = 100;
                }
                catch (Exception ex)
                {

                }
            }

            for (int y = 0; y < 5;)
            {
                y++;
                try
                {
                    logger.Info("Creating Billing PDF Report");
                    NotificationInfo.Update("Creating Billing PDF Report");
                    NotificationInfo.Step();

                    // The progress step advances on every attempt, even when doPDFReports is false
                    // and no PDF is made.
                    if (doPDFReports)
                    {
                        bool doneWithReport = false;

                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                string pdfBillingReport = Path.Combine(orderTemp, "BillingReport_" + orderID + ".pdf");
                                Dictionary<string, Dictionary<string, List<object>>> r = null;
                                C1.C1Preview.C1PrintDocument doc = CS.GetBillingReport(_flowController.ProjectController.CurrentFlowProject, orderID, CurrentOrderPackages, OrderSubjectImages, tempShipOrg, out r);
                                ReportDataDefinitions.ExportReport("BillingReport_" + orderID + ".pdf", doc, new KeyValuePair<string, string>("PDF", "Adobe PDF (*.pdf)|*.pdf"), pdfBillingReport, false);
                                filesToUpload.Add(pdfBillingReport);

                                doneWithReport = true;
                            }));

                        int i = 0;
                        while (!doneWithReport)
                        {
                            System.Threading.Thread.Sleep(1000);
                            if (i++ > 30)
                            {
                                break;
                            }
                        }
                    }

                    y = 100;
                }
                catch (Exception ex)
                {

                }
            }
            #endregion

            // The order form file name is fixed here even when doPDFReports is false, because the
            // mail file and the order ID parsed for history and posting rely on it.
            string orderFormFileName = Path.Combine(orderTemp, "OrderForm_" + orderID + ".pdf");
            for (int y = 0; y < 5;)
            {
                y++;
                try
                {

                    logger.Info("Creating Order Form pdf");
                    NotificationInfo.Update("Creating Order Form pdf");
                    NotificationInfo.Step();


                    if (doPDFReports)
                    {
                        bool doneWithReport = false;

                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                // Changes the project's SelectedReportName, and the report reads
                                // the project's FilteredOrderPackages instead of
                                // CurrentOrderPackages.
                                _flowController.ProjectController.CurrentFlowProject.SelectedReportName = "Order Form";
                                var fv = new FlowReportView(_flowController.ProjectController.CurrentFlowProject.SelectedReportName, _flowController.ProjectController.CurrentFlowProject);
                                fv.ShippingOrganization = tempShipOrg;
                                DR.GetReportData(fv, _flowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.FilteredOrderPackages.ToList(), _flowController.ProjectController.CurrentFlowProject);
                                Flow.Controller.Reports.FlowReport fr = new Flow.Controller.Reports.FlowReport(fv);
                                fr.OrderNumber = orderID;
                                fr.SortString = SortField1 + ", " + SortField2 + ", LastName, FirstName";
                                fr.Generate();
                                DR.ExportReport(_flowController.ProjectController.CurrentFlowProject.SelectedReportName + " - " + _flowController.ProjectController.CurrentFlowProject.FlowProjectName, fr.C1Document, new KeyValuePair<string, string>("PDF", "Adobe PDF (*.pdf)|*.pdf"), orderFormFileName, false);
                                filesToUpload.Add(orderFormFileName);

                                doneWithReport = true;
                            }));

                        int i = 0;
                        while (!doneWithReport)
                        {
                            System.Threading.Thread.Sleep(1000);
                            if (i++ > 30)
                            {
                                break;
                            }
                        }
                    }
                    y = 100;
                }
                catch (Exception ex)
                {

                }
            }

            for (int y = 0; y < 5;)
            {
                y++;
                try
                {
                    logger.Info("Creating Catalog Package pdf");
                    NotificationInfo.Update("Creating Catalog Package pdf");
                    NotificationInfo.Step();

                    if (doPDFReports)
                    {
                        bool doneWithReport = false;

                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                // These report flags are set on the project itself, so they remain
                                // changed after the send.
                                _flowController.ProjectController.CurrentFlowProject.ReportShowBarCodes = false;
                                _flowController.ProjectController.CurrentFlowProject.ReportShowProducts = true;
                                _flowController.ProjectController.CurrentFlowProject.ReportShowImageOptions = true;
                                string CatalogPackages = Path.Combine(orderTemp, "CatalogPackages.pdf");
                                var cDoc = CS.GetCatalogReport(_flowController.ProjectController.CurrentFlowProject.FlowCatalog, _flowController.ProjectController.CurrentFlowProject.ReportShowBarCodes, _flowController.ProjectController.CurrentFlowProject.ReportShowProducts, _flowController.ProjectController.CurrentFlowProject.ReportShowImageOptions, _flowController.ProjectController.CurrentFlowProject.FlowMasterDataContext.GreenScreenBackgrounds);
                                DR.ExportReport("BillingReport_" + orderID + ".pdf", cDoc, new KeyValuePair<string, string>("PDF", "Adobe PDF (*.pdf)|*.pdf"), CatalogPackages, false);
                                filesToUpload.Add(CatalogPackages);

                                doneWithReport = true;
                            }));

                        int i = 0;
                        while (!doneWithReport)
                        {
                            System.Threading.Thread.Sleep(1000);
                            if (i++ > 30)
                            {
                                break;
                            }
                        }
                    }

                    y = 100;
                }
                catch (Exception ex)
                {

                }
            }

            for (int y = 0; y < 5;)
            {
                y++;
                try
                {
                    logger.Info("Creating Subject Orders Detailed pdf");
                    NotificationInfo.Update("Creating Subject Orders Detailed pdf");
                    NotificationInfo.Step();

                    if (doPDFReports)
                    {
                        bool doneWithReport = false;

                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // Errors of this report are caught inside the dispatcher call and only
                            // logged, and the flag is still set, so the poll ends and the step is
                            // not retried.
                            try
                            {
                                _flowController.ProjectController.CurrentFlowProject.ReportShowPrice = false;
                                _flowController.ProjectController.CurrentFlowProject.SelectedReportName = "Subject Orders Detailed";
                                var fv = new FlowReportView(_flowController.ProjectController.CurrentFlowProject.SelectedReportName, _flowController.ProjectController.CurrentFlowProject);
                                ObservableCollection<ProjectSubjectField> SubjectFieldList = new ObservableCollection<ProjectSubjectField>();

                                if (!String.IsNullOrEmpty(SortField1) && SortField1 != "[None]")
                                {
                                    // First throws when no project field has the sort field's
                                    // display name, which the inner catch logs.
                                    SubjectFieldList.Add(_flowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.First(sfl => sfl.SubjectFieldDisplayName == SortField1));
                                }
                                if (!String.IsNullOrEmpty(SortField2) && SortField2 != "[None]")
                                {
                                    SubjectFieldList.Add(_flowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.First(sfl => sfl.SubjectFieldDisplayName == SortField2));
                                }

                                fv.SubjectFieldList = SubjectFieldList.ToList();

                                fv.ShippingOrganization = tempShipOrg;
                                // Unlike the order form, this report uses the sorted
                                // CurrentOrderPackages and the order's subjects.
                                DR.GetReportData(fv, CurrentOrderPackages, _flowController.ProjectController.CurrentFlowProject);
                                Flow.Controller.Reports.FlowReport fr = new Flow.Controller.Reports.FlowReport(fv);
                                fr.ApplicablePackages = CurrentOrderPackages;
                                fr.ApplicableSubjects = OrderSubjects;
                                fr.Generate();
                                string SubjectOrdersDetailed = Path.Combine(orderTemp, "SubjectOrdersDetailed.pdf");
                                DR.ExportReport(_flowController.ProjectController.CurrentFlowProject.SelectedReportName + " - " + _flowController.ProjectController.CurrentFlowProject.FlowProjectName, fr.C1Document, new KeyValuePair<string, string>("PDF", "Adobe PDF (*.pdf)|*.pdf"), SubjectOrdersDetailed, false);
                                filesToUpload.Add(SubjectOrdersDetailed);

                            }
                            catch (Exception e)
                            {
                                logger.Error("FAILED SUBJECT ORDER DETAIL REPORT: " + e.Message);
                            }
                            doneWithReport = true;
                        }));

                        int i = 0;
                        while (!doneWithReport)
                        {
                            System.Threading.Thread.Sleep(1000);
                            if (i++ > 30)
                            {
                                break;
                            }
                        }
                    }

                    y = 100;
                }
                catch (Exception ex)
                {

                }
            }


            // An empty done.txt is created once in the temp directory and reused by later sends.
            string doneFile = FlowContext.Combine(FlowContext.FlowTempDirPath, "done.txt");
            if (!File.Exists(doneFile))
            {
                File.Create(doneFile).Close();
            }

            if (!String.IsNullOrEmpty(SaveOrderPath) && Directory.Exists(SaveOrderPath))
            {
                bool NoAuditingTrail = false;
                // Sending to the lab order queue directory turns on the QA prompt, mail file,
                // order post and upload history below.
                if (SaveOrderPath == _flowProject.FlowMasterDataContext.PreferenceManager.Application.LabOrderQueueDirectory)
                    NoAuditingTrail = true;
                    


                string LabOrderQueueDirectory = Path.Combine(SaveOrderPath, "order_" + orderID);
                if (!Directory.Exists(LabOrderQueueDirectory))
                {
                    Directory.CreateDirectory(LabOrderQueueDirectory);
                }

                // Order files are copied first. A clash gets "_n" before the extension, so
                // "CropData.txt" becomes "CropData_1.txt" and then "CropData_2.txt".
                foreach (string fname in filesToUpload)
                {

                    FileInfo fi = new FileInfo(fname);
                    string theFile = fi.Name;

                    logger.Info("Saving File: fileName='{0}'", theFile);
                    NotificationInfo.Update("Saving File " + (theFile));
                    NotificationInfo.Step();


                    string dest = Path.Combine(LabOrderQueueDirectory, theFile);
                    int n = 1;
                    while (File.Exists(dest))
                    {
                        string ext = theFile.Split(new string[] { "." }, StringSplitOptions.None).Last();
                        var theFile1 = theFile.Replace(("." + ext), ("_" + n++ + "." + ext));
                        dest = Path.Combine(LabOrderQueueDirectory, theFile1);
                    }
                    File.Copy(fname, dest);
                }

                foreach (SubjectImagePlus sip in OrderSubjectImages)
                {
                    var fname = sip.NewImageName;
                    var sourcePath = sip.NewImagePath;


                    // An image is copied when the queue folder has no file of that name or the
                    // existing file is smaller than the rendered source.
                    if (!File.Exists(Path.Combine(LabOrderQueueDirectory, fname)) || (new FileInfo(Path.Combine(LabOrderQueueDirectory, fname)).Length < new FileInfo(sourcePath).Length))
                    {
                        FileInfo fi = new FileInfo(fname);
                        string theFile = fi.Name;

                        logger.Info("Saving File: fileName='{0}'", sip.SubjectImage.ImageFileName + " aka " + sip.NewImageName);
                        NotificationInfo.Update("Saving File " + sip.SubjectImage.ImageFileName + " aka " + sip.NewImageName);
                        NotificationInfo.Step();


                        string dest = Path.Combine(LabOrderQueueDirectory, theFile);
                        int n = 1;
                        while (File.Exists(dest))
                        {
                            string ext = theFile.Split(new string[] { "." }, StringSplitOptions.None).Last();
                            var theFile1 = theFile.Replace(("." + ext), ("_" + n++ + "." + ext));
                            dest = Path.Combine(LabOrderQueueDirectory, theFile1);
                        }
                        logger.Info("About to copy FROM source File: " + sourcePath);
                        logger.Info("About to copy TO dest File: " + dest);

                        File.Copy(sourcePath, dest);
                    }

                }
                NotificationInfo.Update("Saving File done.txt");
                NotificationInfo.Step();
                // done.txt is copied after every order file and image.
                File.Copy(doneFile, Path.Combine(LabOrderQueueDirectory, "done.txt"));

                // Network projects turn off UpdateNetworkProject and update the network parent on
                // the UI thread.
                if (_flowController.ProjectController.IsNetworkProject)
                {
                    _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        _flowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.UpdateNetworkProject = false;
                        _flowController.ProjectController.UpdateNetworkParent();
                    }));
                }

                #region LabOrderQueue stuff only

                if (NoAuditingTrail)
                {

                    if (QACheck == true)
                    {
                        if (Directory.Exists(LabOrderQueueDirectory))
                        {
                            // The queue folder is opened with the shell before the prompt, so the
                            // user can look at the files while deciding.
                            System.Diagnostics.Process.Start(LabOrderQueueDirectory);
                        }
                        bool abort = false;
                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                if (new Flow.View.Dialogs.FlowMessageBox("Review Order", "Would you like to send the order now?") { buttonOkay = { Content = "YES, Send It" }, buttonCancel = { Content = "NO" } }.ShowDialog() != true)
                                {
                                    abort = true;
                                    new Flow.View.Dialogs.FlowMessageBox("Review Order", "ABORTED, your order will not be sent to the Lab") { CancelButtonVisible = false }.ShowDialog();
                                }
                            }));
                        if (abort)
                        {
                            NotificationInfo.Complete("Aborting Order");
                            // The empty string lets callers tell a user abort apart from a failure
                            // (null) and a success (order ID). The files already copied remain in
                            // the folder.
                            return "";
                        }
                    }

                    string mailF = Path.Combine(LabOrderQueueDirectory, "mail.txt");
                    try
                    {
                        string auditEmail = null;

                        // The studio's contact email is used as CC only when longer than one
                        // character; otherwise "CC: " is written with no address.
                        if (_flowProject.FlowMasterDataContext.Organizations.First(o => o.OrganizationID == _flowProject.StudioID).OrganizationContactEmail != null)
                        {
                            if (_flowProject.FlowMasterDataContext.Organizations.First(o => o.OrganizationID == _flowProject.StudioID).OrganizationContactEmail.Length > 1)
                            {
                                auditEmail = _flowProject.FlowMasterDataContext.Organizations.First(o => o.OrganizationID == _flowProject.StudioID).OrganizationContactEmail;
                            }
                        }

                        string studioName = _flowProject.FlowMasterDataContext.Organizations.First(o => o.OrganizationID == _flowProject.StudioID).OrganizationName;


                        // mail.txt is written only when the lab email preference has more than two
                        // characters.
                        if (_flowProject.FlowMasterDataContext.PreferenceManager.Application.LabEmail != null && _flowProject.FlowMasterDataContext.PreferenceManager.Application.LabEmail.Length > 2)
                        {
                            using (StreamWriter sw = File.CreateText(mailF))
                            {
                                sw.WriteLine("To: " + _flowProject.FlowMasterDataContext.PreferenceManager.Application.LabEmail);
                                sw.WriteLine("From: flow@orders.example");
                                sw.WriteLine("CC: " + auditEmail);
                                sw.WriteLine("Subject: Flow Product Order Uploaded - " + studioName + " -- DO NOT REPLY");
                                sw.WriteLine("Attatchment: " + orderFormFileName);

                                sw.WriteLine("New Flow Product Order Uploaded" + "\n\nStudio: " + studioName + "\nProject: " + _flowProject.FlowProjectName + "\n\nSubject Count: " + OrderSubjects.Count + "\nImage Count: " + OrderSubjectImages.Count + "\nPackage Count: " + CurrentOrderPackages.Count + "\n\n");
                            }
                        }



                        Flow.Lib.FlowOrder.FlowOrderStore objOrder = new Flow.Lib.FlowOrder.FlowOrderStore();
                        // The order ID is parsed back from the order form name:
                        // "OrderForm_2483920.pdf" split at "_" gives "2483920.pdf", and the part
                        // before the dot gives 2483920. A non-numeric ID makes int.Parse throw
                        // into the catch below.
                        objOrder.OrderID = int.Parse(((new FileInfo(orderFormFileName).Name).Split(new string[] { "_" }, StringSplitOptions.None))[1].Split('.')[0]);
                        objOrder.OrderDate = DateTime.Now;
                        // The activation key and computer name come from the activation store
                        // loaded from the controller's activation key file.
                        Flow.Lib.Activation.ActivationStore activation = new Flow.Lib.Activation.ActivationValidator(_flowController.ActivationKeyFile).Repository.Load();
                        objOrder.ActivationKey = activation.ActivationKey;
                        objOrder.ProjectName = _flowProject.FlowProjectName;
                        objOrder.ComputerName = activation.ComputerName;
                        objOrder.StudioName = studioName;
                        objOrder.FlowVersion = FlowContext.GetFlowVersion();
                        objOrder.IsImageMatchExport = false;
                        objOrder.SubjectCount = OrderSubjects.Count;
                        objOrder.ImageCount = OrderSubjectImages.Count;
                        objOrder.PackageCount = CurrentOrderPackages.Count;
                        new Flow.Lib.FlowOrder.FlowOrderPost().Post(objOrder);

                        #region Order Upload History

                        OrderUploadHistory oph = new OrderUploadHistory();
                        oph.LabOrderId = ((new FileInfo(orderFormFileName).Name).Split(new string[] { "_" }, StringSplitOptions.None))[1].Split('.')[0];
                        oph.CreateDate = DateTime.Now;
                        oph.ProjectName = _flowProject.FlowProjectName;
                        oph.ProjectGuid = _flowProject.FlowProjectGuid.ToString();
                        oph.ComputerName = activation.ComputerName;
                        oph.FlowVersion = FlowContext.GetFlowVersion();
                        oph.IsImageMatchExport = false;
                        oph.SubjectCount = OrderSubjects.Count;
                        oph.ImageCount = OrderSubjectImages.Count;
                        oph.PackageCount = CurrentOrderPackages.Count;

                        // The history row is inserted and submitted at once, and the master
                        // context's history list is refreshed afterwards.
                        _flowController.ProjectController.FlowMasterDataContext.OrderUploadHistories.InsertOnSubmit(oph);
                        _flowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                        _flowController.ProjectController.FlowMasterDataContext.RefreshOrderUploadHistoryList();
                        #endregion

                    }
                    catch (Exception e)
                    {
                        // Failures in mail, posting or history are only logged, and completion is
                        // still reported as added to the upload queue.
                        logger.ErrorException("Ignoring a caught exception when sending lab order: ", e);
                    }

                    NotificationInfo.Complete("Finished processing. Added to Upload Queue");
                }
                else
                {
                    NotificationInfo.Complete("Done Saving Order Locally");
                }
                #endregion

            }
            return orderID;

        }

        /// <summary>
        /// Uploads the order JSON file over FTP with Rebex into a folder derived from the order ID.
        /// Missing folders are created one level at a time before PutFile, and a null ID or path
        /// only logs a warning.
        /// </summary>
        private void SubmitJsonOrderAnalytics(string orderID, string jsonFilePath)
        {
            if (orderID == null || jsonFilePath == null)
            {
                logger.Warn("Tried to send empty JSON order analytics");
                return;
            }

            string uploadFolder = string.Format("FlowOrders/{0}", orderID);

            string firstHalf = "";
            string secondHalf = "";
            // IDs longer than four characters are grouped by their first two and next two
            // characters, so "2483920" goes to FlowOrders/24/83/2483920.json. Shorter IDs use
            // FlowOrders/<id>.
            if (orderID.Length > 4)
            {
                firstHalf = orderID.Substring(0, 2);
                secondHalf = orderID.Substring(2, 2);
                uploadFolder = string.Format("FlowOrders/{0}/{1}", firstHalf, secondHalf);
            }


            string orderFileName = orderID + ".json";

            string ftpUri= "ftp://orders.example";
            string username = "FTP_USERNAME";
            string password = "FTP_PASSWORD";
            
            Rebex.Net.Ftp conn = new Rebex.Net.Ftp();
            conn.Connect(ftpUri,21);
            conn.Login(username,password);
            conn.Timeout = 5000;

            if (!conn.DirectoryExists("FlowOrders"))
            {
                conn.CreateDirectory("FlowOrders");
            }
            if (!conn.DirectoryExists("FlowOrders/" + firstHalf))
            {
                conn.CreateDirectory("FlowOrders/" + firstHalf);
            }
            if (!conn.DirectoryExists(uploadFolder))
            {
                conn.CreateDirectory(uploadFolder);
            }
            conn.PutFile(jsonFilePath, uploadFolder + "/" + orderFileName);

            conn.Disconnect();

            logger.Info("Sent Order JSON info for analytics");
        }

        /// <summary>
        /// Posts the JSON order to the lab and returns a JsonObject with orderID, orderLocation and
        /// the FTP fields taken from response headers. An HTTP error is rethrown as an Exception
        /// carrying the status description and the response body, or a timeout message when there
        /// is no response.
        /// </summary>
        private JsonObject SubmitJsonOrder(JsonObject orderObject, string uri, string username, string password)
        {
            logger.Info("d " + uri);
            DateTime startDate = System.DateTime.Now;
            NotificationInfo.Update("START - Submit Order JSON to Lab Server: " + startDate.ToString());
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(username, password);
            request.Headers.Add("x-iq-token", "IQ_TOKEN_PLACEHOLDER");
            request.Headers.Add("x-iq-user", username);

            // 45 × 60 × 1000 = 2,700,000 ms allows a large order JSON to finish uploading.
            request.Timeout = (45 * 60 * 1000); // 45 Minutes
            request.Method = "POST";
            request.ContentType = "application/json";
            JsonWriter jw = new JsonWriter();
            orderObject.Write(jw);
            string jsonString = jw.ToString().Replace("\\/", "/");
            // ContentLength is the character count. ASCII encoding writes one byte per character,
            // and characters outside ASCII are written as '?', so the length still matches.
            request.ContentLength = jsonString.Length;
            StreamWriter writer = new StreamWriter(request.GetRequestStream(), System.Text.Encoding.ASCII);
            writer.Write(jsonString);
            writer.Close();
            try
            {
                var response = (HttpWebResponse)request.GetResponse();
                string responseUrl = response.Headers["Location"];
                string ftpServer = response.Headers["IQ-FTP-SERVER"];
                string ftpUser = response.Headers["IQ-FTP-USER"];
                string ftpPassword = response.Headers["IQ-FTP-PASSWORD"];
                string ftpType = response.Headers["IQ-FTP-TYPE"];

                // The order ID is the last path segment of the Location header; a Location ending
                // in "/orders/98765" gives "98765".
                string orderId = responseUrl.ToString().Split('/').Last();
                JsonObject orderResult = new JsonObject();
                orderResult.Add("orderID", orderId);
                orderResult.Add("orderLocation", responseUrl);
                orderResult.Add("IQ_FtpServer", ftpServer);
                orderResult.Add("IQ_user", ftpUser);
                orderResult.Add("IQ_password", ftpPassword);
                orderResult.Add("IQ_ftpType", ftpType);
                DateTime endDate = System.DateTime.Now;
                // Minutes and Seconds are components, not totals: a 1 minute 5 second call logs
                // "1:5".
                int minutes = (endDate - startDate).Minutes;
                int seconds = (endDate - startDate).Seconds;
                logger.Info("Submit Order JSON took : " + minutes + ":" + seconds + " minutes");
                return orderResult;
            }
            catch (WebException ex)
            {
                DateTime endDate = System.DateTime.Now;
                int minutes = (endDate - startDate).Minutes;
                int seconds = (endDate - startDate).Seconds;
                NotificationInfo.Update("END - Submit Order JSON to Lab Server: " + endDate.ToString());
                logger.Info("Submit Order FAILED After : " + minutes + ":" + seconds + " minutes");
                string pageContent = "";
                if (ex != null)
                {
                    if (ex.Response != null)
                    {
                        using (Stream s = ex.Response.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(s))
                            {
                                pageContent = sr.ReadToEnd().Trim();
                            }
                        }
                        logger.Error("ERROR - " + ((HttpWebResponse)ex.Response).StatusDescription + "\n\nDetails: " + pageContent);
                        throw new Exception(((HttpWebResponse)ex.Response).StatusDescription + "\n\nDetails: " + pageContent);
                    }
                    else
                    {
                        logger.Error("ERROR - null Response from server, it must have timed out");
                        throw new Exception("ERROR - null Response from server, it must have timed out");
                    }
                }



                return null;
            }
        }

        /// <summary>
        /// Posts a form-encoded SYDEVEX order and returns the raw response text, or null on a
        /// WebException. Any other failure propagates to SendOrder's catch.
        /// </summary>
        private String SubmitJsonOrderSydevex(JsonObject orderObject, string uri, string username, string password, string catalogid, string projectName, string customerName)
        {
            var sydevexController = new SydevexCatalogController(_flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Upload.CatalogRequest.NordaTiaBaseUrl, null);
            logger.Info("Connecting to SYDEVEX for order submit: " + uri);
            DateTime startDate = System.DateTime.Now;
            NotificationInfo.Update("START - Submit Order JSON to Lab Server: " + startDate.ToString());
            // Expect100Continue is a process-wide ServicePointManager setting, so it also affects
            // other requests made after this call.
            System.Net.ServicePointManager.Expect100Continue = true;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Credentials = new NetworkCredential(username, password);
            request.Headers.Add("X-Activation-Key: " + _flowController.ActivationKey.ToUpper());

            request.Timeout = (45 * 60 * 1000); // 45 Minutes
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Accept = "application/vnd.sydevex.io.v2+json";
            JsonWriter jw = new JsonWriter();
            orderObject.Write(jw);
            string jsonString = jw.ToString().Replace("\\/", "/");

            // Any query string on the catalog id is dropped: "42?x=1" becomes "42".
            string catalogIdReal = catalogid.Split(new char[] { '?' })[0];

            // The JSON travels URL-encoded inside order[content], beside the catalog id, project
            // name and customer name fields.
            jsonString = "catalog_id=" + HttpUtility.UrlEncode(catalogIdReal) + "&" +
                        "order[project_name]=" + HttpUtility.UrlEncode(projectName) + "&" +
                        "order[customer_name]=" + HttpUtility.UrlEncode(customerName) + "&" +
                        "order[content]=" + HttpUtility.UrlEncode(jsonString);


            request.ContentLength = jsonString.Length;
            StreamWriter writer = new StreamWriter(request.GetRequestStream(), System.Text.Encoding.ASCII);
            writer.Write(jsonString);
            writer.Close();
            try
            {
                string responseFromServer = "";
                using (var response = request.GetResponse())
                {
                    using (Stream dataStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(dataStream))
                        {
                            // Read the content.
                            responseFromServer = reader.ReadToEnd();
                        }
                    }
                }
                return responseFromServer;
            }
            catch (WebException ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Collects option resource URLs in a fixed order: project order options, project packaging
        /// options, then the first package's subject order options. Only the first package's
        /// subject options are sent for the whole order.
        /// </summary>
        private JsonArray getOrderOptionSelections(OrderPackage firstOrderPackage)
        {
            JsonArray ja = new JsonArray();
            foreach (OrderOrderOption orderOrderOption in _flowProject.FlowProjectDataContext.OrderOrderOptions)
            {
                ja.Add(orderOrderOption.ResourceURL);
            }

            foreach (OrderPackagingOption orderPackagingOption in _flowProject.FlowProjectDataContext.OrderPackagingOptions)
            {
                ja.Add(orderPackagingOption.ResourceURL);
            }

            foreach (OrderSubjectOrderOption orderSubjectOrderOption in firstOrderPackage.SubjectOrder.OrderSubjectOrderOptions)
            {
                ja.Add(orderSubjectOrderOption.ResourceURL);
            }

            return ja;
        }

        /// <summary>
        /// Fills billing and shipping keys for a non-bulk order. The many null checks only log and
        /// do not stop a later null dereference.
        /// </summary>
        private void getCustomerInformation(OrderPackage orderPackage, Organization orgForBilling, ref JsonObject rootOrder)
        {
            if (orderPackage == null)
            { logger.Info("getCustomerInformation: orderPackage is null"); }
            if (orgForBilling == null)
            { logger.Info("getCustomerInformation: orgForBilling is null"); }
            if (rootOrder == null)
            { logger.Info("getCustomerInformation: rootOrder is null"); }
            if (_flowProject == null)
            { logger.Info("getCustomerInformation: this._flowProject is null");}
            else if (_flowProject.Studio == null)
            { logger.Info("getCustomerInformation: this._flowProject.Studio is null"); }
            if (rootOrder == null)
            { logger.Info("getCustomerInformation: rootOrder is null"); }


            // Billing uses the given organization's LabCustomerID, then the studio's, then an
            // empty string.
            if (orgForBilling != null && orgForBilling.LabCustomerID != null)
            {
                rootOrder.Add("billingAccountNumber", orgForBilling.LabCustomerID.ToString());
            }
            else
            {
                if (_flowProject.Studio.LabCustomerID != null)
                {
                    rootOrder.Add("billingAccountNumber", _flowProject.Studio.LabCustomerID);
                }
                else
                {
                    rootOrder.Add("billingAccountNumber", "");
                }
            }

            // Three cases. With no package address, the studio organization's contact and address
            // are used; with neither, the subject order's shipping data is used; otherwise the
            // package's fields are used, each falling back to the subject order.
            if (orderPackage.ShippingAddress == null && orgForBilling != null)
            {
                //Set the order's shipping address to the same as the studio's primary
                logger.Info("getCustomerInformation: using orgForBilling");
                rootOrder.Add("shippingFirstName", orgForBilling.OrganizationContactName);
                rootOrder.Add("shippingLastName", "");
                rootOrder.Add("shippingAddress1", orgForBilling.OrganizationAddressLine1);
                rootOrder.Add("shippingAddress2", orgForBilling.OrganizationAddressLine2);
                rootOrder.Add("shippingCity", orgForBilling.OrganizationCity);
                rootOrder.Add("shippingState", orgForBilling.OrganizationStateCode);
                rootOrder.Add("shippingZipcode", orgForBilling.OrganizationShippingZipCode.Trim());
                rootOrder.Add("shippingCountry", "");
                rootOrder.Add("shippingPhoneNumber", orgForBilling.OrganizationContactPhone);
                rootOrder.Add("emailAddress", orgForBilling.OrganizationContactEmail);
            }
            else if (orderPackage.ShippingAddress == null && orgForBilling == null)
            {
                //Set the order's shipping address to the same as the primary subject studio
                logger.Info("getCustomerInformation: using orderPackage.SubejectOrder");
                rootOrder.Add("shippingFirstName", orderPackage.SubjectOrder.ShippingName);
                rootOrder.Add("shippingAddress1", orderPackage.SubjectOrder.ShippingAddress);
                rootOrder.Add("shippingAddress2", (string)null);
                rootOrder.Add("shippingCity", orderPackage.SubjectOrder.ShippingCity);
                rootOrder.Add("shippingState", orderPackage.SubjectOrder.ShippingState);
                rootOrder.Add("shippingZipcode", orderPackage.SubjectOrder.ShippingZipCode.Trim());
                rootOrder.Add("shippingCountry", "");
                rootOrder.Add("shippingPhoneNumber", "");
                rootOrder.Add("emailAddress", "");
            }
            else
            {
                logger.Info("getCustomerInformation: using orderPackage");
                //Set the order's shipping address to the same as the subject package
                logger.Info("A getCustomerInformation: using orderPackage - "+ orderPackage.ShippingFirstName);
                // Each field takes the package value, then the subject order value. When both are
                // empty the key is left out of the JSON altogether instead of being sent empty.
                if (!String.IsNullOrEmpty(orderPackage.ShippingFirstName))
                {
                    rootOrder.Add("shippingFirstName", orderPackage.ShippingFirstName);
                }
                else if (!String.IsNullOrEmpty(orderPackage.SubjectOrder.ShippingName))
                {
                    rootOrder.Add("shippingFirstName", orderPackage.SubjectOrder.ShippingName);
                }
                logger.Info("B getCustomerInformation: using orderPackage - " + orderPackage.ShippingLastName);
                rootOrder.Add("shippingLastName", orderPackage.ShippingLastName);
                logger.Info("C getCustomerInformation: using orderPackage - " + orderPackage.ShippingAddress);
                if (!String.IsNullOrEmpty(orderPackage.ShippingAddress))
                {
                    rootOrder.Add("shippingAddress1", orderPackage.ShippingAddress);
                }
                else if (!String.IsNullOrEmpty(orderPackage.SubjectOrder.ShippingAddress))
                {
                    rootOrder.Add("shippingAddress1", orderPackage.SubjectOrder.ShippingAddress);
                }
                logger.Info("D getCustomerInformation: using orderPackage null");
                rootOrder.Add("shippingAddress2", (string)null);
                logger.Info("E getCustomerInformation: using orderPackage - " + orderPackage.ShippingCity);
                if (!String.IsNullOrEmpty(orderPackage.ShippingCity))
                {
                    rootOrder.Add("shippingCity", orderPackage.ShippingCity);
                }
                else if (!String.IsNullOrEmpty(orderPackage.SubjectOrder.ShippingCity))
                {
                    rootOrder.Add("shippingCity", orderPackage.SubjectOrder.ShippingCity);
                }
                logger.Info("F getCustomerInformation: using orderPackage - " + orderPackage.ShippingState);
                if (!String.IsNullOrEmpty(orderPackage.ShippingState))
                {
                    rootOrder.Add("shippingState", orderPackage.ShippingState);
                }
                else if (!String.IsNullOrEmpty(orderPackage.SubjectOrder.ShippingState))
                {
                    rootOrder.Add("shippingState", orderPackage.SubjectOrder.ShippingState);
                }
                logger.Info("G getCustomerInformation: using orderPackage - " + orderPackage.ShippingZip);
                if (!String.IsNullOrEmpty(orderPackage.ShippingZip))
                {
                        rootOrder.Add("shippingZipcode", orderPackage.ShippingZip.Trim());
                }
                else if (!String.IsNullOrEmpty(orderPackage.SubjectOrder.ShippingZipCode))
                {
                        rootOrder.Add("shippingZipcode", orderPackage.SubjectOrder.ShippingZipCode);
                }
                logger.Info("H getCustomerInformation: using orderPackage - " + orderPackage.ShippingCountry);
                if (!String.IsNullOrEmpty(orderPackage.ShippingCountry))
                {
                    rootOrder.Add("shippingCountry", orderPackage.ShippingCountry);
                }
                else
                {
                    rootOrder.Add("shippingCountry", "");
                }
                rootOrder.Add("shippingPhoneNumber", "");
                rootOrder.Add("emailAddress", "");
            }
        }

        /// <summary>
        /// Returns the first codec from ImageCodecInfo.GetImageDecoders whose FormatID equals the
        /// format's Guid, or null when none matches.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Bulk shipping overload. The organization's name becomes shippingFirstName, its contact
        /// name becomes shippingLastName, and its shipping address fields are sent.
        /// OrganizationShippingZipCode must be non-null because it is trimmed.
        /// </summary>
        private void getCustomerInformation(Organization orgForBulkShipping, ref JsonObject rootOrder)
        {
            if (orgForBulkShipping.LabCustomerID != null)
            {
                rootOrder.Add("billingAccountNumber", orgForBulkShipping.LabCustomerID.ToString());
            }
            else if (_flowProject.Studio.LabCustomerID != null)
            {
                rootOrder.Add("billingAccountNumber", _flowProject.Studio.LabCustomerID);
            }
            else
            {
                rootOrder.Add("billingAccountNumber", "");
            }

            rootOrder.Add("shippingFirstName", orgForBulkShipping.OrganizationName);
            rootOrder.Add("shippingLastName", orgForBulkShipping.OrganizationContactName);
            rootOrder.Add("shippingAddress1", orgForBulkShipping.OrganizationShippingAddressLine1);
            rootOrder.Add("shippingAddress2", orgForBulkShipping.OrganizationShippingAddressLine2);
            rootOrder.Add("shippingCity", orgForBulkShipping.OrganizationShippingCity);
            rootOrder.Add("shippingState", orgForBulkShipping.OrganizationShippingStateCode);
            rootOrder.Add("shippingZipcode", orgForBulkShipping.OrganizationShippingZipCode.Trim());
            rootOrder.Add("shippingCountry", "");
            rootOrder.Add("shippingPhoneNumber", orgForBulkShipping.OrganizationContactPhone);
            rootOrder.Add("emailAddress", orgForBulkShipping.OrganizationContactEmail);
        }

        /// <summary>
        /// Builds the SYDEVEX metadata: a field list with types and lengths, then per subject a
        /// list of field/value pairs with subject data, order summary, group image, green-screen
        /// backgrounds, image names and project details.
        /// </summary>
        private JsonObject getMetaDataSYDEVEX(List<Subject> OrderSubjects, List<OrderPackage> CurrentOrderPackages, List<SubjectImagePlus> OrderSubjectImages, bool isSydevex)
        {
            JsonObject orderSummaryJson = new JsonObject();
            orderSummaryJson.Add("guid", _flowProject.FlowProjectTemplateShortDescription);
            logger.Info("getMetaDataSYDEVEX - A");
            JsonArray fields = new JsonArray();

            // Every record starts with subjectid declared as a 31-character CHAR.
            JsonObject field = new JsonObject();
            field.Add("field", "subjectid");
            field.Add("length", "31");
            field.Add("fieldType", "CHAR");
            fields.Add(field);
            logger.Info("getMetaDataSYDEVEX - B");
            foreach (ProjectSubjectField psf in _flowProject.FlowProjectDataContext.ProjectSubjectFields)
            {
                logger.Info("getMetaDataSYDEVEX - C - " + psf.ProjectSubjectFieldDesc);
                JsonObject fieldx = new JsonObject();
                // Field names are lowercased with spaces removed, so "First Name" becomes
                // "firstname".
                fieldx.Add("field", psf.ProjectSubjectFieldDesc.ToLower().Replace(" ", ""));
                // String fields shorter than 4000 keep their size as a CHAR length, and 4000 or
                // more become VARCHAR "max". Non-string fields and zero-size fields become CHAR of
                // length 128.
                if (psf.FieldDataTypeID == FieldDataType.FIELD_DATA_TYPE_STRING && psf.FieldDataSize > 0)
                {

                    if (psf.FieldDataSize < 4000)
                    {
                        fieldx.Add("length", psf.FieldDataSize.ToString());
                        fieldx.Add("fieldType", "CHAR");

                    }
                    else
                    {
                        fieldx.Add("length", "max");
                        fieldx.Add("fieldType", "VARCHAR");
                    }
                }
                else
                {
                    fieldx.Add("length", "128");
                    fieldx.Add("fieldType", "CHAR");
                }
                fields.Add(fieldx);
            }
            logger.Info("getMetaDataSYDEVEX - D");
            //Skip Customer Order Summary
            if (!_flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExcludeOrderSummaryInOrderJson)
            {
                // The ordersummary field is declared and filled under the same preference, so the
                // definition and the record values stay in step.
                JsonObject ordersummary = new JsonObject();
                ordersummary.Add("field", "ordersummary");
                ordersummary.Add("length", "max");
                ordersummary.Add("fieldType", "VARCHAR");
                fields.Add(ordersummary);
            }


            JsonObject groupimage = new JsonObject();
            groupimage.Add("field", "groupimage");
            groupimage.Add("length", "128");
            groupimage.Add("fieldType", "CHAR");
            fields.Add(groupimage);


            JsonObject GSBackground = new JsonObject();
            GSBackground.Add("field", "GSBackground");
            GSBackground.Add("length", "128");
            GSBackground.Add("fieldType", "CHAR");
            fields.Add(GSBackground);

            if (!isSydevex)
            {
                JsonObject images = new JsonObject();
                images.Add("field", "images");
                images.Add("length", "256");
                images.Add("fieldType", "CHAR");
                fields.Add(images);
            }

            JsonObject organization_name = new JsonObject();
            organization_name.Add("field", "organization_name");
            organization_name.Add("length", "128");
            organization_name.Add("fieldType", "CHAR");
            fields.Add(organization_name);

            JsonObject project_name = new JsonObject();
            project_name.Add("field", "project_name");
            project_name.Add("length", "128");
            project_name.Add("fieldType", "CHAR");
            fields.Add(project_name);

            JsonObject project_event = new JsonObject();
            project_event.Add("field", "project_event");
            project_event.Add("length", "128");
            project_event.Add("fieldType", "CHAR");
            fields.Add(project_event);
            logger.Info("getMetaDataSYDEVEX - E");
            orderSummaryJson.Add("fields", fields);
            logger.Info("getMetaDataSYDEVEX - F");
            JsonArray records = new JsonArray();
            // One record per order subject, in the sorted subject order. Each record is an array
            // of {field, value} objects, not a flat object.
            foreach (Subject subject in OrderSubjects)
            {
                JsonObject recordFields2 = new JsonObject();
                JsonObject recordFields3 = new JsonObject();
                JsonArray recordFields2A = new JsonArray();

                recordFields3.Add("field", "subjectid");
                recordFields3.Add("value", subject.SubjectID.ToString());
                recordFields2A.Add(recordFields3);

                foreach (SubjectDatum item in subject.SubjectData)
                {
                    if (item.Value == null)
                    {
                        JsonObject recordFieldsn = new JsonObject();
                        recordFieldsn.Add("field", item.FieldDesc.ToLower());
                        recordFieldsn.Add("value", "");
                        recordFields2A.Add(recordFieldsn);
                        continue;
                    }
                    // Dates whose time of day is exactly midnight are sent as short date strings.
                    // Any other DateTime is sent by ToString with its time.
                    if (item.Value.GetType() == typeof(DateTime))
                    {
                        DateTime v = (DateTime)item.Value;
                        System.TimeSpan diff = v.TimeOfDay;
                        if (diff.TotalSeconds == 0)
                        {
                            JsonObject recordFieldsx = new JsonObject();
                            recordFieldsx.Add("field", item.FieldDesc.ToLower());
                            recordFieldsx.Add("value", ((DateTime)item.Value).Date.ToShortDateString());
                            recordFields2A.Add(recordFieldsx);
                            continue;
                        }
                    }
                    JsonObject recordFieldsv = new JsonObject();
                    recordFieldsv.Add("field", item.FieldDesc.ToLower());
                    recordFieldsv.Add("value", item.Value.ToString());
                    recordFields2A.Add(recordFieldsv);
                }

                string ordersummary = "";
                if (CurrentOrderPackages != null)
                {
                    int cnt = 0;
                    // The summary lists only this subject's packages that are in the current
                    // order. Each package contributes "Desc:" and one line per product.
                    foreach (OrderPackage pack in subject.SubjectOrder.OrderPackages)
                    {
                        if (CurrentOrderPackages.Contains(pack))
                        {
                            cnt++;
                            if (CurrentOrderPackages.Contains(pack))
                            {
                                ordersummary += pack.ProductPackageDesc + ":";
                                foreach (OrderProduct thisProduct in pack.OrderProductList)
                                {
                                    NordaTiaProduct iqProduct = null;
                                    // Products are looked up on the UI thread. Those whose map is
                                    // one of two digital product maps are left out of the summary.
                                    _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { iqProduct = _flowProject.FlowMasterDataContext.NordaTiaProducts.FirstOrDefault<NordaTiaProduct>(iqp => iqp.PrimaryKey == thisProduct.NordaTiaProductPk); }));
                                    if (iqProduct != null && iqProduct.Map != null)
                                    {
                                        if (iqProduct.Map.Trim() == "ddpose1" || iqProduct.Map.Trim() == "ddposeall")
                                        {
                                            logger.Info("skipping digital product - " + iqProduct.ResourceURL);
                                            continue;
                                        }
                                    }
                                    if (iqProduct != null)
                                    {
                                        // Quantity is product quantity times package quantity; a
                                        // product quantity of 2 in a package ordered 3 times shows
                                        // "- (6) - ".
                                        ordersummary += "- (" + (thisProduct.Quantity * pack.Qty) + ") - " + iqProduct.Label + ":\n";
                                    }
                                    else
                                    {
                                        ordersummary += "- (" + (thisProduct.Quantity * pack.Qty) + ") - " + thisProduct.Label + ":\n";
                                    }
                                }
                                ordersummary += "\n";
                            }
                        }
                    }
                }
                //Skip Customer Order Summary
                if (!_flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExcludeOrderSummaryInOrderJson)
                {
                    JsonObject ordersummaryJ = new JsonObject();
                    ordersummaryJ.Add("field", "ordersummary");
                    ordersummaryJ.Add("value", ordersummary);
                    recordFields2A.Add(ordersummaryJ);
                }



                string groupImage = "";
                // Only the first image marked as a group image names the group image, and an empty
                // string is sent when there is none.
                if (subject.ImageList.Count(il => il.IsGroupImage == true) > 0)
                {
                    groupImage = subject.ImageList.First(il => il.IsGroupImage == true).GroupImage.ImageFileName;
                }

                JsonObject groupImageJ = new JsonObject();
                groupImageJ.Add("field", "groupimage");
                groupImageJ.Add("value", groupImage);
                recordFields2A.Add(groupImageJ);

                string GSBackgroundValue = "";
                // GSBackground comes from SubjectOrderBackground, which was filled while
                // rendering, so this builder must run after the render loop.
                if (SubjectOrderBackground.ContainsKey(subject.TicketCode))
                    GSBackgroundValue = SubjectOrderBackground[subject.TicketCode];
                JsonObject GSBackgroundJ = new JsonObject();
                GSBackgroundJ.Add("field", "GSBackground");
                GSBackgroundJ.Add("value", GSBackgroundValue);
                recordFields2A.Add(GSBackgroundJ);

                List<string> Imgs1 = new List<string>();
                foreach (SubjectImage si in subject.SubjectImages) //order by group, last images
                {
                    if (OrderSubjectImages.Any(a => a.SubjectImage == si))
                    {
                        // Only entries whose IsRendered is not true are listed. Their names are
                        // rebuilt and trimmed with the same rules as the render loop, so they
                        // match the copied files.
                        foreach (SubjectImagePlus SubjectImagePlus in OrderSubjectImages.Where(a => a.SubjectImage == si && a.IsRendered != true))
                        {


                            if (RenderGreenScreen && SubjectImagePlus.SubjectImage.IsGreenscreen)
                            {
                                string x = SubjectImagePlus.SubjectImage.GetDp2FileName(SubjectImagePlus.Background, UseOriginalFileNames, RenderGreenScreen);
                                if (x.Length > 31)
                                {
                                    x = x.Substring(0, 24) + "_" + x.Split(new string[] { "_" }, StringSplitOptions.None).Last();
                                }

                                Imgs1.Add(x);

                            }
                            else
                            {
                                string x = SubjectImagePlus.SubjectImage.Dp2FileName(UseOriginalFileNames);
                                if (UseOriginalFileNames)
                                {
                                    if (x.Length > 31)
                                        x = Path.GetFileNameWithoutExtension(x).Substring(0, 27) + Path.GetExtension(x);
                                }
                                Imgs1.Add(x);

                            }
                        }
                    }

                }


                // Layout products in the order add their UniqueProductImageName, the file written
                // by the layout render.
                foreach (OrderPackage pack in subject.SubjectOrder.OrderPackages)
                {
                    if (CurrentOrderPackages.Contains(pack))
                    {
                        foreach (OrderProduct prod in pack.OrderProductList)
                        {
                            if (prod.ProductPackageComposition != null && prod.ProductPackageComposition.Renderlayout)
                            {
                                Imgs1.Add(prod.UniqueProductImageName);
                            }
                        }
                    }
                }

                JsonObject imagesx = new JsonObject();
                imagesx.Add("field", "images");
                // Image names are sent as one comma-joined string.
                imagesx.Add("value", string.Join(",", Imgs1));
                recordFields2A.Add(imagesx);

                JsonObject organization_namex = new JsonObject();
                organization_namex.Add("field", "organization_name");
                organization_namex.Add("value", _flowProject.Organization.OrganizationName);
                recordFields2A.Add(organization_namex);

                JsonObject project_namex = new JsonObject();
                project_namex.Add("field", "project_name");
                project_namex.Add("value", _flowProject.FlowProjectName);
                recordFields2A.Add(project_namex);

                JsonObject project_eventx = new JsonObject();
                project_eventx.Add("field", "project_event");
                project_eventx.Add("value", _flowProject.FlowProjectDesc);
                recordFields2A.Add(project_eventx);

                recordFields2.Add("recordFields", recordFields2A);
                records.Add(recordFields2);
            }

            orderSummaryJson.Add("records", records);
            return orderSummaryJson;
        }

        /// <summary>
        /// Non-SYDEVEX variant of the metadata builder. It declares the same field types and
        /// lengths, but each record is a flat object keyed by field name and the images value is a
        /// JSON array.
        /// </summary>
        private JsonObject getMetaData(List<Subject> OrderSubjects, List<OrderPackage> CurrentOrderPackages, List<SubjectImagePlus> OrderSubjectImages, bool isSydevex)
        {
            JsonObject orderSummaryJson = new JsonObject();
            orderSummaryJson.Add("guid", _flowProject.FlowProjectTemplateShortDescription);
            JsonArray fields = new JsonArray();

            JsonObject field = new JsonObject();
            field.Add("field", "subjectid");
            field.Add("length", "31");
            field.Add("fieldType", "CHAR");
            fields.Add(field);

            foreach (ProjectSubjectField psf in _flowProject.FlowProjectDataContext.ProjectSubjectFields)
            {
                JsonObject fieldx = new JsonObject();
                fieldx.Add("field", psf.ProjectSubjectFieldDesc.ToLower().Replace(" ", ""));
                if (psf.FieldDataTypeID == FieldDataType.FIELD_DATA_TYPE_STRING && psf.FieldDataSize > 0)
                {

                    if (psf.FieldDataSize < 4000)
                    {
                        fieldx.Add("length", psf.FieldDataSize.ToString());
                        fieldx.Add("fieldType", "CHAR");

                    }
                    else
                    {
                        fieldx.Add("length", "max");
                        fieldx.Add("fieldType", "VARCHAR");
                    }
                }
                else
                {
                    fieldx.Add("length", "128");
                    fieldx.Add("fieldType", "CHAR");
                }
                fields.Add(fieldx);
            }


            //Skip Customer Order Summary
            if (!_flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExcludeOrderSummaryInOrderJson)
            {
                JsonObject ordersummary = new JsonObject();
                ordersummary.Add("field", "ordersummary");
                ordersummary.Add("length", "max");
                ordersummary.Add("fieldType", "VARCHAR");
                fields.Add(ordersummary);
            }


            JsonObject groupimage = new JsonObject();
            groupimage.Add("field", "groupimage");
            groupimage.Add("length", "128");
            groupimage.Add("fieldType", "CHAR");
            fields.Add(groupimage);

            if (!isSydevex)
            {
                JsonObject images = new JsonObject();
                images.Add("field", "images");
                images.Add("length", "256");
                images.Add("fieldType", "CHAR");
                fields.Add(images);
            }

            JsonObject organization_name = new JsonObject();
            organization_name.Add("field", "organization_name");
            organization_name.Add("length", "128");
            organization_name.Add("fieldType", "CHAR");
            fields.Add(organization_name);

            JsonObject project_name = new JsonObject();
            project_name.Add("field", "project_name");
            project_name.Add("length", "128");
            project_name.Add("fieldType", "CHAR");
            fields.Add(project_name);

            JsonObject project_event = new JsonObject();
            project_event.Add("field", "project_event");
            project_event.Add("length", "128");
            project_event.Add("fieldType", "CHAR");
            fields.Add(project_event);

            orderSummaryJson.Add("fields", fields);

            JsonArray records = new JsonArray();
            foreach (Subject subject in OrderSubjects)
            {
                JsonObject recordFields = new JsonObject();

                recordFields.Add("subjectid", subject.SubjectID.ToString());

                foreach (SubjectDatum item in subject.SubjectData)
                {
                    if (item.Value == null)
                    {
                        recordFields.Add(item.FieldDesc.ToLower(), "");
                        continue;
                    }
                    if (item.Value.GetType() == typeof(DateTime))
                    {
                        DateTime v = (DateTime)item.Value;
                        System.TimeSpan diff = v.TimeOfDay;
                        if (diff.TotalSeconds == 0)
                        {
                            recordFields.Add(item.FieldDesc.ToLower(), ((DateTime)item.Value).Date.ToShortDateString());
                            continue;
                        }
                    }
                    recordFields.Add(item.FieldDesc.ToLower(), item.Value.ToString());
                }

                string ordersummary = "";
                if (CurrentOrderPackages != null)
                {
                    int cnt = 0;
                    foreach (OrderPackage pack in subject.SubjectOrder.OrderPackages)
                    {
                        if (CurrentOrderPackages.Contains(pack))
                        {
                            cnt++;
                            if (CurrentOrderPackages.Contains(pack))
                            {
                                ordersummary += pack.ProductPackageDesc + ":";
                                foreach (OrderProduct thisProduct in pack.OrderProductList)
                                {
                                    // The product lookup here runs directly on the calling thread,
                                    // not through the dispatcher, and a product's line always uses
                                    // the catalog label.
                                    NordaTiaProduct iqProduct = this._flowProject.FlowMasterDataContext.NordaTiaProducts.First(iqp => iqp.PrimaryKey == thisProduct.NordaTiaProductPk);
                                    ordersummary += "- (" + (thisProduct.Quantity * pack.Qty) + ") - " + iqProduct.Label + ":\n";
                                }
                                ordersummary += "\n";
                            }
                        }
                    }
                }

                //Skip Customer Order Summary
                if (!_flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ExcludeOrderSummaryInOrderJson)
                {
                    recordFields.Add("ordersummary", ordersummary);
                }

                string groupImage = "";
                if (subject.ImageList.Count(il => il.IsGroupImage == true) > 0)
                {
                    groupImage = subject.ImageList.First(il => il.IsGroupImage == true).GroupImage.ImageFileName;
                }
                recordFields.Add("groupimage", groupImage);

                JsonArray imagesx = new JsonArray();
                foreach (SubjectImage si in subject.SubjectImages) //order by group, last images
                {
                    if (OrderSubjectImages.Any(a => a.SubjectImage == si))
                    {
                        foreach (SubjectImagePlus SubjectImagePlus in OrderSubjectImages.Where(a => a.SubjectImage == si && a.IsRendered != true))
                        {
                            if (RenderGreenScreen && SubjectImagePlus.SubjectImage.IsGreenscreen)
                            {
                                // Names here are not trimmed to 31 characters, unlike the SYDEVEX
                                // builder.
                                imagesx.Add(SubjectImagePlus.SubjectImage.GetDp2FileName(SubjectImagePlus.Background, UseOriginalFileNames, RenderGreenScreen));
                            }
                            else
                            {
                                imagesx.Add(SubjectImagePlus.SubjectImage.Dp2FileName(UseOriginalFileNames));
                            }
                        }
                    }
                }


                foreach (OrderPackage pack in subject.SubjectOrder.OrderPackages)
                {
                    if (CurrentOrderPackages.Contains(pack))
                    {
                        foreach (OrderProduct prod in pack.OrderProductList)
                        {
                            if (prod.ProductPackageComposition != null && prod.ProductPackageComposition.Renderlayout)
                            {
                                imagesx.Add(prod.UniqueProductImageName);
                            }
                        }
                    }
                }

                recordFields.Add("images", imagesx);

                recordFields.Add("organization_name", _flowProject.Organization.OrganizationName);
                recordFields.Add("project_name", _flowProject.FlowProjectName);
                recordFields.Add("project_event", _flowProject.FlowProjectDesc);

                records.Add(recordFields);
            }


            orderSummaryJson.Add("records", records);
            return orderSummaryJson;
        }

        /// <summary>
        /// Convenience overload that sends the stored crops (applycrops false).
        /// </summary>
        private JsonArray getImageData(List<SubjectImagePlus> OrderSubjectImages)
        {
            return getImageData(OrderSubjectImages, false);
        }
        /// <summary>
        /// Builds one imageData object per order image, with name, crop centre and size in percent,
        /// orientation, source computer and image option selections.
        /// </summary>
        private JsonArray getImageData(List<SubjectImagePlus> OrderSubjectImages, bool applycrops)
        {
            JsonArray ja = new JsonArray();


            foreach (SubjectImagePlus SubjectImagePlus in OrderSubjectImages)
            {
                JsonObject img = new JsonObject();
                img.Add("name", SubjectImagePlus.NewImageName);
                // A negative or NaN CropH is corrected on the SubjectImage itself before use, so
                // the change persists on the image object.
                if (SubjectImagePlus.SubjectImage.CropH < 0 || double.IsNaN(SubjectImagePlus.SubjectImage.CropH))
                {
                    SubjectImagePlus.SubjectImage.CropH = 0;
                }
                string or = SubjectImagePlus.SubjectImage.Orientation.ToString();
                // Fractions become percentages rounded to five decimals through "N5" formatting
                // and parsing.
                double cropX = double.Parse((SubjectImagePlus.SubjectImage.CropL * 100).ToString("N5"));
                double cropY = double.Parse((SubjectImagePlus.SubjectImage.CropT * 100).ToString("N5"));
                double cropW = double.Parse((SubjectImagePlus.SubjectImage.CropW * 100).ToString("N5"));
                double cropH = double.Parse((SubjectImagePlus.SubjectImage.CropH * 100).ToString("N5"));

                // Rendered layouts and orders with crops applied at render time send zero crop
                // values and orientation "0", since the file already reflects the crop.
                if (SubjectImagePlus.IsRendered || applycrops)
                {
                    cropX = 0;
                    cropY = 0;
                    cropW = 0;
                    cropH = 0;
                    or = "0";
                }

                // cropX and cropY are the crop centre, left or top plus half the size. CropL 0.1
                // and CropW 0.5 give cropX = 10 + 50/2 = 35 and cropW = 50.
                img.Add("cropX", (cropX + cropW / 2).ToString());
                img.Add("cropY", (cropY + cropH / 2).ToString());
                img.Add("cropW", cropW.ToString());
                img.Add("cropH", cropH.ToString());
                // Green-screen renders also send orientation "0".
                if (RenderGreenScreen && SubjectImagePlus.SubjectImage.IsGreenscreen)
                {
                    or = "0";
                }
                img.Add("orientation", or);
                img.Add("source", SubjectImagePlus.SubjectImage.SourceComputer);

                JsonArray imgOptions = new JsonArray();
                foreach (OrderImageOption oio in SubjectImagePlus.SubjectImage.OrderImageOptions)
                {
                    // Image options whose resource URL is not in the master catalog options are
                    // left out.
                    NordaTiaCatalogOption iqOption = this._flowController.ProjectController.FlowMasterDataContext.NordaTiaCatalogOptions.FirstOrDefault(a => a.ResourceURL == oio.ResourceURL);

                    if (iqOption != null)
                    {
                        JsonObject ijo = new JsonObject();
                        ijo.Add("optionGroupID", iqOption.NordaTiaCatalogOptionGroup.ResourceURL);
                        ijo.Add("optionID", oio.ResourceURL);
                        imgOptions.Add(ijo);
                    }

                }
                img.Add("imageOptionSelections", imgOptions);

                ja.Add(img);
            }

            return ja;
        }
        /// <summary>
        /// Builds one JSON entry per product: X packages give one entry per unit in Units, and
        /// other packages give one per OrderProduct. Each entry carries type, product reference,
        /// quantity and image/text nodes, and non-X products also carry option selections. It
        /// throws when an image node lacks an image.
        /// </summary>
        private JsonArray getEntries(List<OrderPackage> CurrentOrderPackages, bool isSydevex)
        {
            JsonArray entries = new JsonArray();

            foreach (OrderPackage op in CurrentOrderPackages)
            {
                if (op.ProductPackage.IsAnyXPackage)
                {
                    if (op.Units != null && op.Units.Length > 1)
                    {
                        foreach (string unit in op.Units.Split(';'))
                        {
                            // Units are parsed the same way as in the render loop, so the unit's
                            // map, quantity and image choice match the rendered files.
                            string map = unit.Split(new string[] { ",-," }, StringSplitOptions.None)[0].Trim();
                            string q = (unit.Split(new string[] { ",-," }, StringSplitOptions.None)[1]);
                            string img1 = unit.Split(new string[] { ",-," }, StringSplitOptions.None)[2];

                            SubjectImage SubjectImage = op.SubjectImage;

                            if (img1.Length > 0 && SubjectImage.ImageFileName != img1 && op.SubjectImage.Subject.SubjectImages.Any(sim => sim.ImageFileName == img1))
                            {
                                SubjectImage = op.SubjectImage.Subject.SubjectImages.FirstOrDefault(sim => sim.ImageFileName == img1);
                            }

                            ProductPackage prodPackHolder = _flowProject.FlowCatalog.ProductPackages.FirstOrDefault(ptemp => ptemp.Map == map);
                            if (prodPackHolder != null)
                            {
                                ProductPackageComposition ppc = prodPackHolder.ProductPackageCompositions.FirstOrDefault();

                                OrderProduct BaseProduct = new OrderProduct(ppc.NordaTiaProduct, op.SubjectOrder, ppc.DisplayLabel, ppc.NordaTiaProduct.ResourceURL);

                                // Units whose product map is one of two digital product maps add
                                // no entry.
                                if (ppc.NordaTiaProduct.Map != null)
                                {
                                    if (ppc.NordaTiaProduct.Map.Trim() == "ddpose1" || ppc.NordaTiaProduct.Map.Trim() == "ddposeall")
                                    {
                                        logger.Info("skipping digital product - " + ppc.NordaTiaProduct.ResourceURL);
                                        continue;
                                    }
                                }

                                // JSON Product
                                JsonObject entry = new JsonObject();
                                // The catalog product's Type is used when present, and "product"
                                // otherwise.
                                string productType = "product";
                                if (ppc.NordaTiaProduct.Type != null)
                                {
                                    productType = ppc.NordaTiaProduct.Type;
                                }
                                else
                                {
                                    productType = "product";
                                }
                                entry.Add("type", productType);
                                // SYDEVEX entries reference the product by productID, map and
                                // catalogID; others send productRef with the resource URL.
                                if (isSydevex)
                                {
                                    entry.Add("productID", ppc.NordaTiaProduct.ResourceURL);
                                    entry.Add("map", ppc.NordaTiaProduct.Map);
                                    entry.Add("catalogID", ppc.NordaTiaProduct.CatID);
                                }
                                else
                                {
                                    entry.Add("productRef", ppc.NordaTiaProduct.ResourceURL);
                                }

                                // X package quantities are the unit's quantity string as given,
                                // not multiplied by the package quantity.
                                entry.Add("quantity", q);

                                JsonArray nodes = new JsonArray();
                                foreach (NordaTiaProductNode nodex in ppc.NordaTiaProduct.NordaTiaProductNodes)
                                {
                                    // Only type 1 catalog nodes become image nodes. Their filename
                                    // uses the same naming rules as the render loop so the lab can
                                    // match them.
                                    if (nodex.Type == 1)
                                    {
                                        JsonObject node = new JsonObject();
                                        if (isSydevex)
                                        {
                                            node.Add("nodeID", nodex.ResourceURL);
                                        }
                                        else
                                        {
                                            node.Add("nodeRef", nodex.ResourceURL);
                                        }

                                        node.Add("type", "image");
                                        if (SubjectImage == null)
                                        {
                                            throw new Exception("Image Node is missing an Image.\n\nSubject: " + op.SubjectOrder.Subject.FormalFullName + " (" + op.SubjectOrder.Subject.TicketCode + ")");
                                        }
                                        // Layout units name the TicketCode_OrderProductID.jpg
                                        // render. Green-screen orders use the background-specific
                                        // name with 24-plus-suffix trimming, and others the plain
                                        // name with original-name trimming.
                                        if (ppc != null && ppc.Renderlayout)
                                        {
                                            node.Add("filename", op.SubjectOrder.Subject.TicketCode + "_" + BaseProduct.OrderProductID.ToString() + ".jpg");
                                        }
                                        else if (RenderGreenScreen)
                                        {
                                            string filename = SubjectImage.GetDp2FileName(op.GreenScreenBackground, UseOriginalFileNames, RenderGreenScreen);
                                            if (filename.Length > 31)
                                            {
                                                filename = filename.Substring(0, 24) + "_" + filename.Split(new string[] { "_" }, StringSplitOptions.None).Last();
                                            }
                                            node.Add("filename", filename);
                                        }
                                        else
                                        {
                                            string filename = SubjectImage.Dp2FileName(UseOriginalFileNames);
                                            if (UseOriginalFileNames)
                                            {
                                                if (filename.Length > 31)
                                                    filename = Path.GetFileNameWithoutExtension(filename).Substring(0, 27) + Path.GetExtension(filename);
                                            }
                                            node.Add("filename", filename);
                                        }

                                        if (!isSydevex)
                                        {
                                            node.Add("cropX", "0");
                                            node.Add("cropY", "0");
                                            node.Add("cropW", "0");
                                            node.Add("cropH", "0");
                                            node.Add("orientation", "0");
                                        }
                                        if (op.GreenScreenBackground != null)
                                        {
                                            node.Add("background", op.GreenScreenBackground);
                                        }

                                        nodes.Add(node);

                                    }
                                }

                                entry.Add("nodes", nodes);

                                // Add to entries
                                entries.Add(entry);
                            }

                        }


                    }
                }
                else
                {

                    foreach (OrderProduct prod in op.OrderProductList)
                    {
                        int i = 0;

                        NordaTiaProduct iqProd = null;
                        // The catalog product is looked up on the UI thread. A non-retired match
                        // is preferred and any match is the fallback. SYDEVEX matches by
                        // ResourceURL and others by primary key, and First throws when nothing
                        // matches.
                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                {
                                    if (isSydevex)
                                    {
                                        iqProd = this._flowProject.FlowMasterDataContext.NordaTiaProducts.FirstOrDefault(iqp => iqp.ResourceURL == prod.ResourceURL && iqp.RetiredOn == null);
                                    }
                                    else
                                    {
                                        iqProd = this._flowProject.FlowMasterDataContext.NordaTiaProducts.FirstOrDefault(iqp => iqp.PrimaryKey == prod.NordaTiaProductPk && iqp.RetiredOn == null);
                                    }
                                    if (iqProd == null)
                                    {
                                        if (isSydevex)
                                        {
                                            iqProd = this._flowProject.FlowMasterDataContext.NordaTiaProducts.First(iqp => iqp.ResourceURL == prod.ResourceURL);
                                        }
                                        else
                                        {
                                            iqProd = this._flowProject.FlowMasterDataContext.NordaTiaProducts.First(iqp => iqp.PrimaryKey == prod.NordaTiaProductPk);
                                        }
                                    }
                                }
                            }));
                        if (iqProd.Map != null)
                        {
                            if (iqProd.Map.Trim() == "ddpose1" || iqProd.Map.Trim() == "ddposeall")
                            {
                                logger.Info("skipping digital product - " + prod.NordaTiaProductPk);
                                continue;
                            }
                        }
                            JsonObject entry = new JsonObject();
                        string productType = "product";
                        if (iqProd.Type != null)
                        {
                            productType = iqProd.Type;
                        }
                        else
                        {
                            productType = "product";
                        }
                        entry.Add("type", productType);
                        if (isSydevex)
                        {
                            entry.Add("productID", iqProd.ResourceURL);
                            entry.Add("map", iqProd.Map);
                            entry.Add("catalogID", iqProd.CatID);
                        }
                        else
                        {
                            entry.Add("productRef", iqProd.ResourceURL);
                        }
                        // Quantity is product quantity times package quantity; 2 per package with
                        // the package ordered 3 times gives "6". Quantity must have a value.
                        entry.Add("quantity", (prod.Quantity.Value * op.Qty).ToString());

                        JsonArray nodes = new JsonArray();
                        foreach (OrderProductNode node in prod.OrderProductNodes)
                        {

                            NordaTiaProductNode iqNode = null;
                            _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    iqNode = this._flowProject.FlowMasterDataContext.NordaTiaProductNodes.First(iqpn => iqpn.PrimaryKey == node.NordaTiaProductNodePk);
                                }));


                            // Only image nodes (type 1) are added to the entry, so the text and
                            // default cases of the switch below are not reached from here.
                            if (node.NordaTiaProductNodeType == 1)
                            {
                                JsonObject jnode = new JsonObject();
                                if (isSydevex)
                                {
                                    jnode.Add("nodeID", iqNode.ResourceURL);
                                }
                                else
                                {
                                    jnode.Add("nodeRef", iqNode.ResourceURL);
                                }

                                // Node crops are converted to percentages rounded to five
                                // decimals, like the image data.
                                double cropLX = double.Parse((node.CropL * 100).ToString("N5"));
                                double cropTX = double.Parse((node.CropT * 100).ToString("N5"));
                                double cropWX = double.Parse((node.CropW * 100).ToString("N5"));
                                double cropHX = double.Parse((node.CropH * 100).ToString("N5"));

                                switch (node.NordaTiaProductNodeType)
                                {
                                    case 1:
                                        jnode.Add("type", "image");
                                        if (node.SubjectImage == null)
                                        {
                                            throw new Exception("Image Node is missing an Image.\n\nSubject: " + op.SubjectOrder.Subject.FormalFullName + " (" + op.SubjectOrder.Subject.TicketCode + ")");
                                        }

                                        // Layout products name their rendered file, matching the
                                        // name written by the layout render.
                                        if (prod.ProductPackageComposition != null && prod.ProductPackageComposition.Renderlayout)
                                        {
                                            jnode.Add("filename", node.OrderProduct.UniqueProductImageName);
                                        }
                                        else if (RenderGreenScreen && node.SubjectImage != null && node.SubjectImage.IsGreenscreen)
                                        {

                                            // When the product has no background, it is assigned
                                            // the package's or the project default. The assignment
                                            // changes the OrderProduct itself, so its value stays
                                            // set after the send.
                                            if (String.IsNullOrEmpty(node.OrderProduct.GreenScreenBackground))
                                            {
                                                if (!String.IsNullOrEmpty(op.GreenScreenBackground))
                                                {
                                                    node.OrderProduct.GreenScreenBackground = op.GreenScreenBackground;
                                                }
                                                else
                                                {
                                                    node.OrderProduct.GreenScreenBackground = _flowProject.DefaultGreenScreenBackground;
                                                }
                                            }

                                            string filename = node.SubjectImage.GetDp2FileName(node.OrderProduct.GreenScreenBackground, UseOriginalFileNames, RenderGreenScreen);
                                            if (filename.Length > 31)
                                            {
                                                filename = filename.Substring(0, 24) + "_" + filename.Split(new string[] { "_" }, StringSplitOptions.None).Last();
                                            }
                                            jnode.Add("filename", filename);
                                        }
                                        else
                                        {
                                            string filename = node.SubjectImage.Dp2FileName(UseOriginalFileNames);
                                            if (UseOriginalFileNames)
                                            {
                                                if (filename.Length > 31)
                                                    filename = Path.GetFileNameWithoutExtension(filename).Substring(0, 27) + Path.GetExtension(filename);
                                            }
                                            jnode.Add("filename", filename);
                                        }

                                        // A crop of 0×0 or 100×100 is sent as all zeros, meaning
                                        // the full image. Otherwise the centre is sent: CropL 0.2
                                        // and CropW 0.6 give cropX = 20 + 60/2 = 50.
                                        if ((cropWX == 0 && cropHX == 0) || (cropWX == 100 && cropHX == 100))
                                        {
                                            jnode.Add("cropX", "0");
                                            jnode.Add("cropY", "0");
                                            jnode.Add("cropW", "0");
                                            jnode.Add("cropH", "0");
                                            jnode.Add("orientation", "0");
                                        }
                                        else
                                        {
                                            jnode.Add("cropX", (cropLX + cropWX / 2).ToString());
                                            jnode.Add("cropY", (cropTX + cropHX / 2).ToString());
                                            jnode.Add("cropW", cropWX.ToString());
                                            jnode.Add("cropH", cropHX.ToString());
                                            jnode.Add("orientation", "0");
                                        }

                                        // Only the file name of the background path is sent.
                                        if (!String.IsNullOrEmpty(node.OrderProduct.GreenScreenBackground))
                                        {
                                            jnode.Add("background", Path.GetFileName(node.OrderProduct.GreenScreenBackground));
                                        }
                                        break;
                                    case 2:
                                        jnode.Add("type", "text");
                                        jnode.Add("text", "");

                                        if (!isSydevex)
                                        {
                                            jnode.Add("cropX", "0");
                                            jnode.Add("cropY", "0");
                                            jnode.Add("cropW", "0");
                                            jnode.Add("cropH", "0");
                                            jnode.Add("orientation", "0");
                                        }

                                        break;
                                    default:
                                        jnode.Add("type", "none");
                                        jnode.Add("text", "");

                                        if ((cropWX == 0 && cropHX == 0) || (cropWX == 100 && cropHX == 100))
                                        {
                                            jnode.Add("cropX", "0");
                                            jnode.Add("cropY", "0");
                                            jnode.Add("cropW", "0");
                                            jnode.Add("cropH", "0");
                                            jnode.Add("orientation", "0");
                                        }
                                        else
                                        {
                                            jnode.Add("cropX", (cropLX + cropWX / 2).ToString());
                                            jnode.Add("cropY", (cropTX + cropHX / 2).ToString());
                                            jnode.Add("cropW", cropWX.ToString());
                                            jnode.Add("cropH", cropHX.ToString());
                                            jnode.Add("orientation", "0");
                                        }
                                        break;
                                }

                                nodes.Add(jnode);
                            }
                        }

                        entry.Add("nodes", nodes);

                        #region Catalog Options
                        JsonArray optionSelections = new JsonArray();

                        foreach (OrderProductOption opt in prod.OrderProductOptions)
                        {
                            NordaTiaOptionGroup iqOpt = null;


                            _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                iqOpt = this._flowProject.FlowMasterDataContext.NordaTiaOptionGroups.First(iqo => iqo.PrimaryKey == opt.NordaTiaOptionGroupPk);
                            }));
                            
                            //SYDEVEX HACK
                            if (_flowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SupportURL.Contains("richmond"))
                            {
                                // When the support URL contains a certain substring, option groups
                                // whose resource URL ends in one of three fixed numbers are
                                // skipped.
                                if (iqOpt.ResourceURL.EndsWith("1408") || iqOpt.ResourceURL.EndsWith("1409") || iqOpt.ResourceURL.EndsWith("1421"))   //presentation dir
                                {
                                    logger.Info("This is a richmond catalog - skip bad optionGroup");
                                    continue;
                                } 
                            }

                            // Only options with a selected option key are sent; a group with no
                            // selection adds nothing.
                            if (opt.NordaTiaOptionPk != null)
                            {
                                
                                NordaTiaOption iqO = null;


                                _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    iqO = this._flowProject.FlowMasterDataContext.NordaTiaOptions.First(iqo => iqo.PrimaryKey == opt.NordaTiaOptionPk);
                                }));

                                JsonObject optGroup = new JsonObject();
                                if (isSydevex)
                                {
                                    optGroup.Add("optionGroupID", iqOpt.Label);
                                    optGroup.Add("optionID", iqO.Label);

                                }
                                else
                                {
                                    optGroup.Add("optionGroupRef", iqOpt.ResourceURL);
                                    // The option reference is the group URL plus "/option/" plus
                                    // the option key: group URL "G" with key 15 gives
                                    // "G/option/15".
                                    optGroup.Add("optionRef", iqOpt.ResourceURL + "/option/" + opt.NordaTiaOptionPk);
                                }
                                optionSelections.Add(optGroup);
                            }
                        }
                        entry.Add("optionSelections", optionSelections);
                        #endregion

                        // Add to entries
                        entries.Add(entry);
                    }
                }
            }

            return entries;
        }

        /// <summary>
        /// Returns the first shipping option's resource URL, or null when the project has none.
        /// </summary>
        private string getShipmentOptionSelections()
        {
            //Select Shipment to Last used
            foreach (OrderShippingOption orderShippingOption in _flowProject.FlowProjectDataContext.OrderShippingOptions)
            {
                return orderShippingOption.ResourceURL;
            }
            return null;
        }

        /// <summary>
        /// Loads the layout XML and attaches image types, dynamic fields, the ordered image, the
        /// optional background and the subject, then renders it at 300 dpi into a JPEG MemoryStream
        /// owned by the caller. A null layout file or any failure returns null, and a failure also
        /// shows a message box.
        /// </summary>
        private MemoryStream RenderLayoutPreviewToMs(Subject curSubject, SubjectImage orderedSubjectImage, DisplayableFile _currentLayoutFile, string gsBg)
        {
            if (_currentLayoutFile == null) return null;
            try
            {
                var layout = Flow.Lib.Persister.ObjectSerializer.FromXmlFile<Flow.Designer.Model.Layout>(_currentLayoutFile.FileInfo.FullName);
                layout.ImageTypes = Flow.Designer.Model.Project.ImageTypes.Build(_flowController.ProjectController.FlowMasterDataContext, _flowController.ProjectController.CurrentFlowProject);
                layout.DesignerDynamicFields = DesignerDynamicFields.Build(_flowController.ProjectController.CurrentFlowProject);

                layout.OrderedSubjectImage = orderedSubjectImage;
                if (!String.IsNullOrEmpty(gsBg))
                {
                    layout.GreenScreenBackground = gsBg;
                }

                // The subject is attached only when the project has at least one subject.
                if (_flowController.ProjectController.CurrentFlowProject.SubjectCount > 0)
                {
                    var subjectImages = curSubject.SubjectImages;
                    layout.Subject = curSubject.ToDesignerSubject();
                }


                System.Windows.Controls.Canvas canvas = layout.ToCanvas(300);

                MemoryStream ms = new MemoryStream();

                var service = new FrameworkElementRenderService(null);
                service.RenderToJpegStream(canvas, 300, ms);

                //Just to free some memory; get rid of the image
                canvas.Children.Clear();

                return ms;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.ToString());
                logger.ErrorException("Exception occurred", ex);
                return null;
            }
        }

        /// <summary>
        /// Converts fractional crops to a pixel rectangle, truncating each value. Width and height
        /// are cut back so the rectangle stays inside the image. Note that the height parameter
        /// comes before the width. For a 1000×800 image, CropL 0.2 and CropW 0.9 give x 200 and w
        /// 900, which is cut to 800.
        /// </summary>
        private System.Drawing.Rectangle getCropArea(System.Drawing.Image iSrc, double CropL, double CropT, double CropH, double CropW)
        {
            double x, y, w, h;
            
            double ImgWidth = iSrc.Width;
            double ImgHeight = iSrc.Height;

            x = (int)(CropL * ImgWidth);
            y = (int)(CropT * ImgHeight);
            w = (int)(CropW * ImgWidth);
            h = (int)(CropH * ImgHeight);

            if (x + w > ImgWidth)
                w = ((int)ImgWidth) - x;
            if (y + h > ImgHeight)
                h = ((int)ImgHeight) - y;

            return new System.Drawing.Rectangle((int)x, (int)y, (int)w, (int)h);
        }

        /// <summary>
        /// Copies the image into a Bitmap, clones the crop area with the same pixel format, and
        /// disposes the copy. The caller owns the returned image, and the area must lie inside the
        /// image.
        /// </summary>
        private static System.Drawing.Image cropImage(System.Drawing.Image img, System.Drawing.Rectangle cropArea)
        {
            var bmpImage = new System.Drawing.Bitmap(img);
            var bmpCrop = bmpImage.Clone(cropArea, bmpImage.PixelFormat);
            bmpImage.Dispose();
            return bmpCrop;
        }
    }//class



}
