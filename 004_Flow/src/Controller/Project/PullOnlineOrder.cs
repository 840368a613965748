/*
 * Downloads a gallery's new online orders from a remote web service and records them as order
 * packages on matching subjects in the local project; GetGalleryStats separately fetches gallery
 * statistics as a JSON array. BeginDownloadOrders stores the project, its gallery, the UI
 * dispatcher and the controller in private properties, shows a progress notification and starts
 * PullOrders_Worker, with PullOrders_Completed re-enabling the UI afterwards. The worker applies
 * yearbook pose selections, then fetches each order with GetJson, downloads missing backgrounds,
 * matches images, subjects, packages and products, and may mark the order shipped through
 * PostToUri. Project data and dialogs are handled through Dispatcher.Invoke, which blocks the
 * worker until each step finishes.
 */
using System.Net;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.LinqModel.DataContext.FlowMaster;
using Flow.View.Dialogs;
using System;
using System.Data.SqlClient;
using Flow.Schema.Utility;
using Flow.Lib;
using NLog;
using NetServ.Net.Json;
using System.Data.Linq.Mapping;
using System.Windows;
using System.Windows.Threading;
using System.Data.Linq;
using StructureMap;

namespace Flow.Controller.Project
{
    /// <summary>
    /// Keeps the state of one download in private properties: BeginDownloadOrders fills
    /// flowProject, gallery, Dispatcher and flowController, and PullOrders_Worker reads them
    /// instead of taking parameters, so they must be set before the worker starts, and a later
    /// BeginDownloadOrders call on the same instance replaces what a running worker sees.
    /// </summary>
    public class PullOnlineOrder
    {
        private FlowProject _flowProject { get; set; }
        /// <summary>
        /// Master data context passed to the constructor; it supplies the preference values
        /// (customer ID, password, service URLs), the live gallery summaries, the green-screen
        /// background list and the PulledIQOrders table, and SavePreferences is called on it after
        /// each processed order.
        /// </summary>
        FlowMasterDataContext _flowMasterDataContext { get; set; }

        /// <summary>
        /// Controller whose PullingOrders flag is raised in BeginDownloadOrders and lowered again
        /// in PullOrders_Completed or on an early exit, and whose ApplicationPanel is re-enabled
        /// when the worker finishes.
        /// </summary>
        private FlowController flowController { get; set; }
        /// <summary>
        /// Created fresh by each BeginDownloadOrders call; every use of it in the worker is guarded
        /// by a null check.
        /// </summary>
        public NotificationProgressInfo ProgressInfo { get; set; }
        private Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only stores the master context; GetGalleryStats needs nothing more, while the order
        /// download needs BeginDownloadOrders to set the project, gallery, dispatcher and
        /// controller first.
        /// </summary>
        public PullOnlineOrder(FlowMasterDataContext fmdc)
        {
            _flowMasterDataContext = fmdc;
        }

        public JsonArray GetGalleryStats(string statsURL, string galleryID)
        {
            logger.Info("Getting NordaTia gallery stats");
            // Reads the customer ID and password from the online-order upload preferences and
            // sends a GET to statsURL with the gallery ID in a request header; a failed request
            // yields null, otherwise the body is parsed and must hold a top-level JSON array,
            // since ParseArray is called directly.
            var un = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerID;
            var pw = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerPassword;
            string json = GetJson(statsURL, un, pw,  "", galleryID);
            if (json == null) return null;

            JsonParser p = new JsonParser(new StringReader(json), true);
            // NextToken moves the parser onto the first token before ParseArray; every parse in
            // this class uses the same two-step order.
            p.NextToken();
            JsonArray root = p.ParseArray();
            logger.Info("Done getting gallery stats");
            return root;
        }


        /// <summary>
        /// Gets JSON at the given Uri
        /// </summary>
        string GetJson(string uri, string custId, string custPw, string postData, string galleryID)
        {
            // Builds a GET request with the customer credentials and three custom headers, waits
            // at most 15 seconds and returns the whole body as a string; any WebException, which
            // HttpWebRequest raises for timeouts, connection failures and non-success status
            // codes, becomes null, while other exceptions propagate to the caller.
            logger.Info("OrderURL: " + uri);
            // Only the customer ID is logged; the password is written as a fixed mask.
            logger.Info(custId + " / ********");
            logger.Info("Gallery: " + galleryID);
            logger.Info("b " + uri);

            // The cast holds for http and https URIs, for which WebRequest.Create returns an
            // HttpWebRequest; a URI with another scheme would throw InvalidCastException here,
            // before the try block is reached.
            var req = (HttpWebRequest)WebRequest.Create(uri);
            // With KeepAlive off the connection is closed after this one response instead of being
            // kept for later requests to the same host.
            req.KeepAlive = false;
            // The NetworkCredential is offered when the server answers with an authentication
            // challenge; the same customer ID also goes out unconditionally in the x-iq-user
            // header.
            req.Credentials = new NetworkCredential(custId, custPw);
            req.Headers.Add("x-iq-token", "IQ_TOKEN_PLACEHOLDER");
            req.Headers.Add("x-iq-user", custId);
            // The gallery header is added even when galleryID is empty, as it is for the
            // background lookups, which pass "".
            req.Headers.Add("x-iq-galleryid", galleryID);
            // Timeout is in milliseconds, so 15000 allows 15 seconds for GetResponse; on expiry a
            // WebException with status Timeout is thrown and caught below.
            req.Timeout = 15000;
            req.Method = "GET";

            try
            {
                using (var response = (HttpWebResponse)req.GetResponse())
                {
                    // ReadToEnd loads the whole response body into memory; the using block still
                    // disposes the response if reading throws, and the explicit Close calls before
                    // return are followed by that disposal.
                    var reader = new StreamReader(response.GetResponseStream());
                    string downloadString = reader.ReadToEnd();
                    reader.Close();
                    response.Close();
                    return downloadString;
                }
            }
            catch (WebException)
            {
                // Callers treat null as nothing to process: GetGalleryStats returns null, the
                // order loop skips the order and the background lookup moves to the next node.
                return null;
            }
        }


        /// <summary>
        /// Sends a PUT to the given Uri and returns the status code of the response.
        /// </summary>
        HttpStatusCode PostToUri(string loginUri, string un, string pw)
        {
            // Unlike GetJson this sends a body-less PUT with no gallery header and a 10000 ms
            // limit and reports only the status code; any WebException, including timeouts and
            // server errors, is mapped to HttpStatusCode.Unauthorized, so a caller cannot tell
            // those cases apart from a rejected login.
            logger.Info("c " + loginUri);
            //for some strange reason, the 10 second timeout isn't getting triggered..  adding in 
            //a manual RequestTimeout of 10 seconds on the HttpWebRequest class fixes the issue..

            var req = (HttpWebRequest)WebRequest.Create(loginUri);
            req.KeepAlive = false;
            req.Credentials = new NetworkCredential(un, pw);
            // Same fixed token and user headers as GetJson, so the server sees the same
            // identification on reads and on status updates.
            req.Headers.Add("x-iq-token", "IQ_TOKEN_PLACEHOLDER");
            req.Headers.Add("x-iq-user", un);
            req.Timeout = 10000;
            req.Method = "PUT";

            // The response variable sits outside the try so only the WebException from GetResponse
            // is mapped; reading the status afterwards runs outside that catch.
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException)
            {
                return HttpStatusCode.Unauthorized;
            }

            // The status is read before Close and returned as is, so a success such as OK reaches
            // the caller unchanged.
            var statusCode = response.StatusCode;
            response.Close();
            return statusCode;
        }



        /// <summary>
        /// Returns true only when path, once resolved to an absolute path, lies below baseDir; a
        /// null or empty baseDir means the current directory. Both sides go through
        /// Path.GetFullPath, so ".." segments are collapsed before comparing, and GetFullPath
        /// throws on invalid path characters. Example: base C:\Flow\Backgrounds with path
        /// C:\Flow\Backgrounds\..\x.jpg resolves to C:\Flow\x.jpg and returns false.
        /// </summary>
        private static bool IsWithinDirectory(string baseDir, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? Directory.GetCurrentDirectory() : baseDir);
            // Appending the separator stops a sibling folder with a shared prefix from passing:
            // without it, root C:\bg would accept C:\bgold\a.jpg. It also means the base directory
            // itself, given without a file name, returns false.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            var full = Path.GetFullPath(path);
            // Ordinal case-insensitive comparison, so C:\FLOW\Backgrounds\a.jpg counts as inside
            // C:\Flow\Backgrounds\.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        //variable for saving flowProject
        private FlowProject flowProject { get; set; }
        /// <summary>
        /// Taken from the project's own Gallery in BeginDownloadOrders; its GalleryCode picks the
        /// live gallery summary by EventID and decides which gallery orders inside each order JSON
        /// belong to this project.
        /// </summary>
        private ProjectGallery gallery { get; set; }
        /// <summary>
        /// UI dispatcher passed in by the caller; every change to project entities, every
        /// SubmitChanges on the project context and every message box in the worker go through
        /// Dispatcher.Invoke on it.
        /// </summary>
        private Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Runs on a background thread in this order: a fixed pause, the live gallery summary
        /// lookup, yearbook pose updates on the UI thread, then each new order is fetched and
        /// processed, and finally the progress notification is completed. An exception anywhere
        /// ends the whole run, while packages and preferences for orders handled before it have
        /// already been submitted and saved.
        /// </summary>
        private void PullOrders_Worker(object sender, DoWorkEventArgs e)
        {

            //moved from main thread - attempting to not lock up UI while it waits
            logger.Info("Waiting to download orders");
            // ProgressInfo can be null, so every progress update in this method is guarded the
            // same way.
            if (ProgressInfo != null)
            {
                ProgressInfo.Message = "Please Wait To Load Order...";
                ProgressInfo.Update();
            }
            // Blocks only this background thread for 3000 ms; the UI thread stays free meanwhile.
            System.Threading.Thread.Sleep(3000);
            logger.Info("Downloading orders...");
            if (ProgressInfo != null)
            {
                // After the pause the live gallery summary is looked up by EventID equal to the
                // gallery code; First throws InvalidOperationException when none matches, ending
                // the run before anything is downloaded.
                ProgressInfo.Message = "Downloading Orders...";
                ProgressInfo.Update();
            }

            //end the wait
            var gallerySummary = _flowMasterDataContext.LiveFlowProjectGalleries.First(g => g.EventID == gallery.GalleryCode);

            //save any yearbook pose updates that need saved
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Runs inside Dispatcher.Invoke, which is synchronous, so all pose updates are
                // saved before the worker reads credentials or orders. A null or empty pose list
                // skips its block; both lists go through the same steps, each with its own pose
                // type.
                if (gallerySummary.YBPoseList1 != null && gallerySummary.YBPoseList1.Count > 0)
                {
                    logger.Info("Handling yearbook poses (pose 1)");
                    // The existence test and the lookup below both require the exact name
                    // "yearbook pose".
                    if (!flowProject.FlowProjectDataContext.ProjectImageTypes.Any(t => t.ProjectImageTypeDesc.ToLower() == "yearbook pose"))
                    {
                        // The new type is submitted at once so the First lookup below can find it
                        // in the database; its description lowercases to exactly "yearbook pose".
                        var PIT = new ProjectImageType();
                        PIT.ProjectImageTypeDesc = "Yearbook Pose";
                        PIT.IsExclusive = true;
                        flowProject.FlowProjectDataContext.ProjectImageTypes.InsertOnSubmit(PIT);
                        flowProject.FlowProjectDataContext.SubmitChanges();
                    }
                    // Contains also matches descriptions such as "Yearbook Pose 2", and each run
                    // changes only the first non-exclusive match that First returns; an existing
                    // exact "Yearbook Pose" type that is not exclusive is made exclusive here.
                    if (flowProject.FlowProjectDataContext.ProjectImageTypes.Any(t => t.ProjectImageTypeDesc.ToLower().Contains("yearbook pose") && t.IsExclusive == false))
                    {
                        flowProject.FlowProjectDataContext.ProjectImageTypes.First(t => t.ProjectImageTypeDesc.ToLower().Contains("yearbook pose") && t.IsExclusive == false).IsExclusive = true;
                        flowProject.FlowProjectDataContext.SubmitChanges();
                    }
                    // Exact lowercase match; after the insert above at least one such type exists,
                    // so First does not come up empty.
                    var type =
                        flowProject.FlowProjectDataContext.ProjectImageTypes.First(
                            pit => pit.ProjectImageTypeDesc.ToLower() == "yearbook pose");
                    foreach (var i in gallerySummary.YBPoseList1)
                    {
                        var imgName = i;
                        // Pose names ending in ".png" are looked up as ".JPG"; since the lookup
                        // lowercases both sides, "IMG_7.png" finds a stored "img_7.jpg". EndsWith
                        // here is case-sensitive, so a name ending in ".PNG" is looked up
                        // unchanged.
                        if (imgName.EndsWith(".png"))
                        {
                            imgName = imgName.Replace(".png", ".JPG");
                        }
                        var imgStronger =
                            flowProject.FlowProjectDataContext.SubjectImages.FirstOrDefault(
                                si => si.ImageFileName.ToLower() == imgName.ToLower());
                        // A missing file shows a modal OK-only box and the loop goes on with the
                        // next pose name; nothing is recorded for the missing one.
                        if (imgStronger == null)
                        {
                            new FlowMessageBox("Missing Yearbook Pose",
                                "The yearbook pose 1 selected by the user does not exists: " + imgName)
                            {
                                CancelButtonVisible = false
                            }.ShowDialog();
                        }
                        else
                        {
                            // The pose type is marked as assigned only when the image already has
                            // an entry for that type; no new type entry is created here.
                            if (imgStronger.SubjectImageTypeList.Any(sit => sit.ProjectImageTypeID == type.ProjectImageTypeID))
                            {
                                imgStronger.SubjectImageTypes.First(
                                    sit => sit.ProjectImageTypeID == type.ProjectImageTypeID).IsAssigned = true;
                            }
                            // The subject is flagged for merge whether or not a pose type entry
                            // was found and assigned.
                            imgStronger.Subject.FlagForMerge = true;
                        }
                    }
                }
                else
                {
                    logger.Info("No Pose 1 yearbook poses to handle");
                }
                // Same steps as pose 1 with the "Yearbook Pose 2" type; here the existence test
                // uses Contains, while the lookup below needs the exact lowercase description
                // "yearbook pose 2".
                if (gallerySummary.YBPoseList2 != null && gallerySummary.YBPoseList2.Count > 0)
                {
                    logger.Info("Handling yearbook poses (pose 2)");
                    if (!flowProject.FlowProjectDataContext.ProjectImageTypes.Any(t => t.ProjectImageTypeDesc.ToLower().Contains("yearbook pose 2")))
                    {
                        var PIT = new ProjectImageType();
                        PIT.ProjectImageTypeDesc = "Yearbook Pose 2";
                        PIT.IsExclusive = true;
                        flowProject.FlowProjectDataContext.ProjectImageTypes.InsertOnSubmit(PIT);
                        flowProject.FlowProjectDataContext.SubmitChanges();
                    }
                    var type =
                        flowProject.FlowProjectDataContext.ProjectImageTypes.First(
                            pit => pit.ProjectImageTypeDesc.ToLower() == "yearbook pose 2");
                    foreach (var i in gallerySummary.YBPoseList2)
                    {
                        var imgName = i;
                        // Same ".png" to ".JPG" mapping and case-insensitive lookup as for pose 1.
                        if (imgName.EndsWith(".png"))
                        {
                            imgName = imgName.Replace(".png", ".JPG");
                        }
                        var imgStronger =
                            flowProject.FlowProjectDataContext.SubjectImages.FirstOrDefault(
                                si => si.ImageFileName.ToLower() == imgName.ToLower());
                        if (imgStronger == null)
                        {
                            new FlowMessageBox("Missing Yearbook Pose",
                                "The yearbook pose 2 selected by the user does not exists: " + imgName)
                            {
                                CancelButtonVisible = false
                            }.ShowDialog();
                        }
                        else
                        {
                            if (imgStronger.SubjectImageTypeList.Any(sit => sit.ProjectImageTypeID == type.ProjectImageTypeID))
                            {
                                imgStronger.SubjectImageTypes.First(
                                    sit => sit.ProjectImageTypeID == type.ProjectImageTypeID).IsAssigned = true;
                            }
                            imgStronger.Subject.FlagForMerge = true;
                        }
                    }
                }
                else
                {
                    logger.Info("No Pose 2 yearbook poses to handle");
                }
                // One final SubmitChanges stores the IsAssigned and FlagForMerge changes from both
                // lists; YearbookPoseCount on the summary is then reset to 0, even when neither
                // list had entries.
                flowProject.FlowProjectDataContext.SubmitChanges();
                gallerySummary.YearbookPoseCount = 0;


            }));

            // set up login info here for every call later on
            var un = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerID;
            // The same credentials are reused for every order fetch, background fetch and status
            // update below.
            var pw = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerPassword;

            // A null newOrders skips straight to completing the progress notification; nothing is
            // fetched.
            var orders = gallerySummary.newOrders;
            if (orders != null)
            {
                // The enumerator is taken once from the collection held in orders, so setting
                // gallerySummary.newOrders to null after the first order does not stop this loop;
                // Count() in the next step walks the same collection separately.
                using (var orderEnum = orders.GetEnumerator())
                {

                    var num = orders.Count();
                    if (ProgressInfo != null)
                    {
                        // Count is the number of orders and Index starts at 0.
                        ProgressInfo.Count = num;
                        ProgressInfo.Index = 0;
                    }
                    int n = 1;
                    logger.Info("Downloading all orders...");
                    while (orderEnum.MoveNext())
                    {
                        var order = orderEnum.Current;
                        logger.Info("Downloading order {0} of {1}", n, num);
                        if (ProgressInfo != null)
                        {
                            ProgressInfo.Message = "Downloading Orders " + n++.ToString() + "/" + num.ToString();
                            ProgressInfo.Progress = num / n;
                            ProgressInfo.Update();
                        }
                        // The order URL is the publish URL plus "/customer/{customer
                        // ID}/order/{OrderID}", so customer ID c1 and order 42 give
                        // ".../customer/c1/order/42"; the background URL gets each node's
                        // background ID appended later.
                        var orderUri = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaPublishURL + "/customer/" + un + "/order/" + order.OrderID;
                        var bgUri = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaBaseURL + "/catalog/rest/flow/background/";
                        // A null result skips the order entirely: it is not parsed, not marked
                        // shipped, and the summary flags below are not reset for it.
                        var orderJson = GetJson(orderUri, un, pw, "", gallerySummary.EventID);
                        if (orderJson != null)
                        {


                            JsonParser parser = new JsonParser(new StringReader(orderJson), true);
                            parser.NextToken();
                            // The root object must carry a numeric "id", a "galleryOrders" array,
                            // "orderDate" and "shipmentType" strings and, for direct shipments,
                            // the shipping fields; a value of another JSON type fails at its cast.
                            var rootObject = parser.ParseObject();

                            var orderid = (int)((JsonNumber)rootObject["id"]);
                            logger.Info("id = " + orderid.ToString());
                            // notes gets one " (Matching Order: id) " marker for every gallery
                            // order in this order that belongs to another gallery. Example: order
                            // 42 spanning galleries 100 and 200, processed for gallery 100, gets "
                            // (Matching Order: 42) ". A non-empty notes blocks the Shipped status
                            // update and is copied onto each package created from this order.
                            var notes = "";
                            var galleryOrders = (JsonArray)rootObject["galleryOrders"];
                            logger.Info("found galleryOrders");
                            foreach (var jO in galleryOrders)
                            {

                                // The numeric galleryID is turned into text and compared as a
                                // string with GalleryCode, so the two must share the same text
                                // form to count as the same gallery.
                                if (((JsonNumber)((JsonObject)jO)["galleryID"]).Value.ToString() !=
                                    gallery.GalleryCode)
                                {
                                    notes = notes + " (Matching Order: " + orderid.ToString() + ") ";
                                    logger.Info(" (Matching Order: " + orderid.ToString() + ") ");
                                }
                            }
                            // Second pass: only gallery orders whose galleryID text equals
                            // GalleryCode become packages; the others were only counted into
                            // notes.
                            foreach (JsonObject galleryOrder in galleryOrders)
                            {
                                string currentGalleryId = ((JsonNumber) galleryOrder["galleryID"]).Value.ToString();
                                logger.Info("currentGalleryID = " + gallery.GalleryCode);
                                logger.Info("orderGalleryID = " + currentGalleryId);
                                if (currentGalleryId == gallery.GalleryCode)
                                {
                                    // first, lets get the student ticket code and name
                                    // they'll be nested inside of a subject object...
                                    // get subject object, then loop through 'fields' to find data
                                    // ticket code will be its own property..
                                    string studentName = "";
                                    // studentIdentifier is optional; when it is missing or JSON
                                    // null, studentName stays "", and because the joined first and
                                    // last name in the name-based match always contain a space, an
                                    // empty studentName never matches there.
                                    if (galleryOrder.ContainsKey("studentIdentifier") && galleryOrder["studentIdentifier"].GetType() != typeof(JsonNull))
                                    {
                                        studentName = ((JsonString) galleryOrder["studentIdentifier"]).Value;
                                    }
                                    logger.Info("Downloading order for " + studentName);
                                    // The ticket code comes from subject.code; when the subject or
                                    // its code is missing or null, studentTicketCode stays null
                                    // and the image check further down skips every member of this
                                    // gallery order.
                                    String studentTicketCode = null;
                                    if (galleryOrder.ContainsKey("subject") &&
                                        galleryOrder["subject"].GetType() != typeof(JsonNull))
                                    {
                                        JsonObject subject = (JsonObject) galleryOrder["subject"];
                                        if (subject.ContainsKey("code") &&
                                            subject["code"].GetType() != typeof(JsonNull))
                                        {
                                            studentTicketCode = ((JsonString) subject["code"]).Value;
                                        }
                                    }

                                    // Each entry of orderItems is one purchased package; its name
                                    // and refID are read, along with either a direct imageName or
                                    // nested orderItems.
                                    foreach (JsonObject orderItem in (JsonArray) galleryOrder["orderItems"])
                                    {
                                        var packageName = ((JsonString)orderItem["name"]).Value;
                                        logger.Info("Downloading package " + packageName);
                                        // galleryPackageId is "-1" when refID is JSON null, so
                                        // TryParse gives -1; a non-numeric refID leaves
                                        // intPackageId at 0. Either way the package ID match then
                                        // finds nothing unless such an ID exists, and the name
                                        // match is tried.
                                        var galleryPackageId = "-1";
                                        if (orderItem["refID"].JsonTypeCode != JsonTypeCode.Null)
                                        {
                                            galleryPackageId = ((JsonString) orderItem["refID"]).Value;
                                        }
                                        int intPackageId;
                                        int.TryParse(galleryPackageId, out intPackageId);
                                        // imageName and backgroundName are reset once per order
                                        // item, not per member or per pass, so a member without
                                        // usable nodes keeps the image and background found for an
                                        // earlier member.
                                        var imageName = "";
                                        String backgroundName = null;
                                        // An order item carrying imageName directly only has that
                                        // name read; image matching and package creation run only
                                        // for items with nested orderItems.
                                        if (orderItem.ContainsKey("imageName"))
                                        {
                                            imageName = ((JsonString) orderItem["imageName"]).Value;
                                        }
                                        else if (orderItem.ContainsKey("orderItems"))
                                        {
                                            // One pass per unit of quantity, each building its own
                                            // OrderPackage from the same members: a quantity of 2
                                            // adds two packages, and a quantity of 0 adds none.
                                            var participantCount = (int) (JsonNumber) orderItem["quantity"];
                                            for (var j = 1; j <= participantCount; j++)
                                            {
                                                var members = (JsonArray) orderItem["orderItems"];
                                                // op and usedRefIDs start fresh in every pass, so
                                                // package creation and duplicate counting are per
                                                // pass.
                                                OrderPackage op = null;
                                                var usedRefIDs = new List<String>();
                                                foreach (JsonObject item in members)
                                                {
                                                    // Only members with "nodes" can supply a filename or
                                                    // background; the last node with a non-null filename
                                                    // decides imageName.
                                                    if (((JsonObject) item).ContainsKey("nodes"))
                                                    {
                                                        foreach (JsonObject node in (JsonArray) item["nodes"])
                                                        {
                                                            if (((JsonObject) node).ContainsKey("filename"))
                                                            {
                                                                if (node["filename"].JsonTypeCode !=
                                                                    JsonTypeCode.Null)
                                                                {
                                                                    imageName = ((JsonString) node["filename"]).Value;
                                                                    if (imageName.EndsWith(".png"))
                                                                    {
                                                                        // Here ".png" becomes lowercase ".jpg"; the match
                                                                        // below also tries the ".png" form, so either stored
                                                                        // extension is found.
                                                                        imageName = imageName.Replace(".png", ".jpg");
                                                                    }
                                                                }
                                                            }
                                                            // Accepts the background ID under "backgroundID" or
                                                            // "backgrounID"; && binds tighter than ||, so each
                                                            // key is tested for presence and a non-null value on
                                                            // its own.
                                                            if ( ((JsonObject)node).ContainsKey("backgroundID") && node["backgroundID"].JsonTypeCode != JsonTypeCode.Null || ((JsonObject)node).ContainsKey("backgrounID") && node["backgrounID"].JsonTypeCode != JsonTypeCode.Null ) 
                                                            {
                                                                JsonNumber testing = null;
                                                                // "backgroundID" is preferred when both keys are
                                                                // present.
                                                                if (((JsonObject)node).ContainsKey("backgroundID"))
                                                                {
                                                                    testing = (JsonNumber)node["backgroundID"];
                                                                }
                                                                else if (((JsonObject)node).ContainsKey("backgrounID"))
                                                                {
                                                                    testing = (JsonNumber)node["backgrounID"];
                                                                }
                                                                //read in background
                                                                var bgJson = GetJson(bgUri + testing.Value, un, pw, "", "");
                                                                // A failed background fetch moves on to the next
                                                                // node, so backgroundName keeps whatever an earlier
                                                                // node or member set.
                                                                if (bgJson == null) continue;
                                                                JsonParser bgp = new JsonParser(new StringReader(bgJson), true);
                                                                bgp.NextToken();
                                                                JsonObject background = bgp.ParseObject();
                                                                //load in the background
                                                                JsonObject foundBackground = (JsonObject)background["background"];
                                                                // The response must hold a "background" object with
                                                                // a "name" string and a top-level "backgroundURL"
                                                                // string; this name is used both as the local file
                                                                // name and as the FileName key in
                                                                // GreenScreenBackgrounds.
                                                                backgroundName =
                                                                    ((JsonString) foundBackground["name"]).Value;
                                                                //if not exists pull background image and add to flow_backgrounds
                                                                if (
                                                                    !_flowMasterDataContext.GreenScreenBackgrounds.Any(
                                                                        g => g.FileName == backgroundName))
                                                                {
                                                                    //download this file to the path specified in the masterpreferences
                                                                    var url = ((JsonString) background["backgroundURL"])
                                                                        .Value;
                                                                    // The file is downloaded only when no green-screen
                                                                    // background already has this FileName. Path.Combine
                                                                    // returns backgroundName unchanged when it is
                                                                    // rooted, and ".." segments remain until
                                                                    // IsWithinDirectory resolves them, so both cases
                                                                    // fail the check below and throw
                                                                    // InvalidDataException, ending the run.
                                                                    var uri =
                                                                        Path.Combine(FlowContext.FlowBackgroundsDirPath,
                                                                            backgroundName);
                                                                    if (!IsWithinDirectory(FlowContext.FlowBackgroundsDirPath, uri))
                                                                    {
                                                                        throw new InvalidDataException("Background name does not name a file in the backgrounds folder: " + backgroundName);
                                                                    }
                                                                    // DownloadFile blocks this worker thread and
                                                                    // overwrites any file already at that path; download
                                                                    // errors propagate as WebException and end the run.
                                                                    // The refresh afterwards lets the FileName lookup
                                                                    // used when setting a product's background find the
                                                                    // new file.
                                                                    var webClient = new WebClient();
                                                                    webClient.DownloadFile(url, uri);
                                                                    //refresh the collection of backgrouns..
                                                                    _flowMasterDataContext
                                                                        .GreenScreenBackgroundsRefresh();

                                                                }
                                                                logger.Info("Has Background:  " + backgroundName);
                                                            }
                                                        }
                                                    }
                                                    //if we didn't find a nodes element here, won't have an image, so skip this whole bit
                                                    if (!string.IsNullOrEmpty(imageName) && !string.IsNullOrEmpty(studentTicketCode))
                                                    {
                                                        // final destination is the new productPackage    
                                                        string altImageName = imageName.Replace(".jpg", ".png");
                                                        // altImageName maps ".jpg" back to ".png" so an
                                                        // image stored under either extension passes the
                                                        // prefix tests; "IMG_7.jpg" also tries "IMG_7.png".
                                                        // The enclosing check skips this member when there
                                                        // is no image name or no ticket code.
                                                        logger.Info("Looking For Image:  " + imageName);
                                                        logger.Info("Alt Image name: :" + altImageName);
                                                        logger.Info("Looking For TicketCode:  " + studentTicketCode);
                                                        logger.Info("Looking For Name:  " + studentName);
                                                        // Invoke runs the matching synchronously on the UI
                                                        // thread; the lambda captures op, usedRefIDs,
                                                        // imageName and backgroundName, so an OrderPackage
                                                        // it creates is still in op for the next member and
                                                        // for the submit after the member loop.
                                                        Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                        {
                                                            SubjectImage image = null;
                                                            Subject subject = null;
                                                            //are there any matching image files?
                                                            if (flowProject.ImageList.Any(i => i.ImageFileName.ToLower().StartsWith(imageName.ToLower()) || i.ImageFileName.ToLower().StartsWith(altImageName.ToLower())))
                                                            {
                                                                // Up to three strategies run in order, each
                                                                // accepting exactly one candidate: prefix plus
                                                                // ticket code, prefix alone, then prefix plus "First
                                                                // Name Last Name" equal to studentName. Zero or
                                                                // several candidates fall through to the next
                                                                // strategy, and the first single match wins.
                                                                Boolean foundImage = false;
                                                                var possibleMatchingImages =
                                                                    flowProject.ImageList.Where(
                                                                        i =>
                                                                            (i.ImageFileName.ToLower()
                                                                                .StartsWith(imageName.ToLower()) || i.ImageFileName.ToLower()
                                                                                .StartsWith(altImageName.ToLower())) &&
                                                                            i.Subject.TicketCode == studentTicketCode).ToList();
                                                                // First strategy: the image name prefix and the
                                                                // subject's TicketCode must both match.
                                                                if (!foundImage && studentTicketCode != null &&
                                                                    possibleMatchingImages.Count() == 1)
                                                                {
                                                                    logger.Info("a - Looking For:  " + imageName);
                                                                    try
                                                                    {
                                                                        image = possibleMatchingImages.First();
                                                                        subject = image.Subject;
                                                                        foundImage = true;
                                                                    }
                                                                    catch (Exception)
                                                                    {
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    logger.Info(
                                                                        "Matching rows for imagename and ticketcode: " +
                                                                        possibleMatchingImages.Count());
                                                                }
                                                                // Second strategy ignores the ticket code, so a
                                                                // single image with that name is taken even when its
                                                                // subject has a different ticket code.
                                                                if (!foundImage)
                                                                {
                                                                    possibleMatchingImages =
                                                                        flowProject.ImageList.Where(
                                                                            i =>
                                                                                i.ImageFileName.ToLower()
                                                                                    .StartsWith(imageName.ToLower()) || i.ImageFileName.ToLower()
                                                                                    .StartsWith(altImageName.ToLower())
                                                                            ).ToList();
                                                                    if (possibleMatchingImages.Count() == 1)
                                                                    {
                                                                        try
                                                                        {
                                                                            logger.Info("b - Looking For:  " + imageName);
                                                                            image = possibleMatchingImages.First();
                                                                            subject = image.Subject;
                                                                            foundImage = true;
                                                                        }
                                                                        catch (Exception)
                                                                        {
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        logger.Info(
                                                                            "Matching rows for just imagename: " +
                                                                            possibleMatchingImages.Count());
                                                                    }
                                                                }
                                                                // Third strategy joins the subject's "First Name"
                                                                // and "Last Name" data with one space, so "Ann" and
                                                                // "Lee" give "Ann Lee", compared exactly, case
                                                                // included, with studentName.
                                                                if (!foundImage)
                                                                {
                                                                    possibleMatchingImages =
                                                                        flowProject.ImageList.Where(
                                                                            i =>
                                                                                (i.ImageFileName.ToLower()
                                                                                    .StartsWith(imageName.ToLower()) || i.ImageFileName.ToLower()
                                                                                    .StartsWith(altImageName.ToLower())) &&
                                                                                (i.Subject.SubjectData["First Name"].ToString() + " " + i.Subject.SubjectData["Last Name"].ToString()) == studentName)
                                                                            .ToList();
                                                                    if (possibleMatchingImages.Count() == 1)
                                                                    {
                                                                        try
                                                                        {
                                                                            logger.Info("c - Looking For:  " + imageName);
                                                                            image = possibleMatchingImages.First();
                                                                            subject = image.Subject;
                                                                            foundImage = true;
                                                                        }
                                                                        catch (Exception)
                                                                        {
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        logger.Info(
                                                                            "Matching rows for imagename and subject name: " +
                                                                            possibleMatchingImages.Count());
                                                                    }
                                                                }
                                                                // When no strategy finds exactly one image, this box
                                                                // is shown and image and subject stay null, so the
                                                                // else branch below shows a second box for the same
                                                                // member.
                                                                if (!foundImage)
                                                                {
                                                                    //subject can't be found                                                                        
                                                                    new FlowMessageBox("Can't Find Subject",
                                                                        "Unable to find " + studentName +
                                                                        "\n\nAre there multiple subjects with this name that have the same image? (" +
                                                                        imageName + ")")
                                                                    {
                                                                        CancelButtonVisible = false
                                                                    }.ShowDialog();
                                                                }
                                                            }
                                                            // Both are set only by a successful match; otherwise
                                                            // the member ends with a message.
                                                            if (subject != null && image != null)
                                                            {
                                                                // The subject is flagged for merge and the matched
                                                                // image becomes the current item of both the
                                                                // project's and the subject's image lists.
                                                                subject.FlagForMerge = true;
                                                                flowProject.ImageList.CurrentItem = image;
                                                                subject.ImageList.CurrentItem = image;

                                                                //if this is the first product of this order we're looking at
                                                                if (op == null)
                                                                {
                                                                    // Only the first member that matches an image in
                                                                    // this pass creates the package; later members reuse
                                                                    // op. The package is found by ProductPackageID equal
                                                                    // to intPackageId, then by description compared
                                                                    // lowercased with spaces removed, so "Family Pack"
                                                                    // matches "familypack".
                                                                    ProductPackage productPackage = null;
                                                                    if (flowProject.FlowCatalog.ProductPackageList.Any(p => p.ProductPackageID == intPackageId))
                                                                    {
                                                                        //in order to support multiple package options
                                                                        //first choice is find via IQ productPackageId
                                                                        logger.Info("a - Looking For packageId:  " + intPackageId);
                                                                        productPackage =
                                                                            flowProject.FlowCatalog.ProductPackageList.Where(
                                                                                p => p.ProductPackageID == intPackageId).First();
                                                                    }
                                                                    else if (flowProject.FlowCatalog.ProductPackageList.Any(p => p.ProductPackageDesc.ToLower().Replace(" ", "") == packageName.ToLower().Replace(" ", "")))
                                                                    {
                                                                        logger.Info("b - Looking For packageId:  " + intPackageId);
                                                                        //if we can't find it, try on the name..
                                                                        productPackage = flowProject.FlowCatalog.ProductPackageList.Where(p => p.ProductPackageDesc.ToLower().Replace(" ", "") == packageName.ToLower().Replace(" ", "")).First();
                                                                    }
                                                                    else
                                                                    {
                                                                        // When no package matches, op stays null, so the
                                                                        // next member in this pass repeats the lookup and
                                                                        // shows this box again.
                                                                        new FlowMessageBox("Can't Find Package",
                                                                            "OrderID: " + order.OrderID + "\n\nUnable to find a package named " + packageName + " with a PackageId of " + intPackageId + "\n\nThis Order cannot be downloaded.")
                                                                        {
                                                                            CancelButtonVisible = false
                                                                        }.ShowDialog();
                                                                    }
                                                                    if (productPackage != null)
                                                                    {
                                                                        logger.Info("found productpackage:  " +
                                                                                    productPackage.ProductPackageDesc);
                                                                        // AddOrderPackage attaches a new package for the
                                                                        // matched image to the subject; the order's id, the
                                                                        // accumulated notes and the current time are then
                                                                        // copied onto it.
                                                                        op = subject.AddOrderPackage(productPackage, image, true);
                                                                        op.IsOnlineOrder = true;
                                                                        op.IQOrderID = (int) ((JsonNumber) rootObject["id"]).Value;
                                                                        op.WebOrderID = op.IQOrderID;
                                                                        op.Notes = notes;
                                                                        op.ModifyDate = DateTime.Now;
                                                                        // orderDate has its hyphens removed and its first
                                                                        // eight characters read as year, month and day: a
                                                                        // value of the form YYYY-MM-DD becomes YYYYMMDD,
                                                                        // split at positions 0, 4 and 6; anything after the
                                                                        // eighth character is ignored, and a shorter or
                                                                        // non-numeric value throws.
                                                                        var oOD = ((JsonString) rootObject["orderDate"]).Value.Replace("-", "");
                                                                        op.IQOrderDate = new DateTime(Convert.ToInt32(oOD.Substring(0, 4)), Convert.ToInt32(oOD.Substring(4, 2)), Convert.ToInt32(oOD.Substring(6, 2)));
                                                                        // Only the exact value "direct" copies the shipping
                                                                        // fields; every other shipment type leaves them
                                                                        // unset.
                                                                        op.ShipmentType = ((JsonString)rootObject["shipmentType"]).Value;
                                                                        //save shipping info when appropriate
                                                                        if (op.ShipmentType == "direct")
                                                                        {
                                                                            // These keys must be present, since only
                                                                            // shippingAddress2 is checked with ContainsKey; a
                                                                            // value is copied when it is not the library's
                                                                            // JsonNull.Null instance.
                                                                            if (rootObject["shippingFirstName"] != JsonNull.Null)
                                                                            {
                                                                                op.ShippingFirstName = ((JsonString) rootObject["shippingFirstName"]).Value;
                                                                            }
                                                                            if (rootObject["shippingLastName"] != JsonNull.Null)
                                                                            {
                                                                                op.ShippingLastName = ((JsonString) rootObject["shippingLastName"]).Value;
                                                                            }
                                                                            if (rootObject["shippingAddress"] != JsonNull.Null)
                                                                            {
                                                                                op.ShippingAddress = ((JsonString) rootObject["shippingAddress"]).Value;
                                                                            }
                                                                            if (rootObject.ContainsKey("shippingAddress2") && rootObject["shippingAddress2"] != JsonNull.Null)
                                                                            {
                                                                                // shippingAddress2 is appended straight after
                                                                                // shippingAddress with no separator.
                                                                                op.ShippingAddress += ((JsonString) rootObject["shippingAddress2"]).Value;
                                                                            }
                                                                            if (rootObject["shippingCity"] != JsonNull.Null)
                                                                            {
                                                                                op.ShippingCity = ((JsonString) rootObject["shippingCity"]).Value;
                                                                            }
                                                                            if (rootObject["shippingState"] != JsonNull.Null)
                                                                            {
                                                                                op.ShippingState = ((JsonString) rootObject["shippingState"]).Value;
                                                                            }
                                                                            if (rootObject["shippingZip"] != JsonNull.Null)
                                                                            {
                                                                                op.ShippingZip = ((JsonString) rootObject["shippingZip"]).Value;
                                                                            }
                                                                            if (rootObject["shippingCountry"] != JsonNull.Null)
                                                                            {
                                                                                op.ShippingCountry = ((JsonString) rootObject["shippingCountry"]).Value;
                                                                            }
                                                                        }
                                                                        // A PulledIQOrder record with the order ID, order
                                                                        // date and project GUID is queued on the master
                                                                        // context with InsertOnSubmit; it is written when
                                                                        // that context next submits changes.
                                                                        var pulledIqOrder = new PulledIQOrder();
                                                                        pulledIqOrder.IQOrderID = op.IQOrderID;
                                                                        pulledIqOrder.IQOrderDate = op.IQOrderDate;
                                                                        pulledIqOrder.FlowProjectGuid = flowProject.FlowProjectGuid;
                                                                        _flowMasterDataContext.PulledIQOrders.InsertOnSubmit(pulledIqOrder);
                                                                    }
                                                                }
                                                                // From here each member with a matched image is
                                                                // paired with one of the package's order products.
                                                                if (op != null)
                                                                {
                                                                    Flow.Schema.LinqModel.DataContext.OrderProduct orderProduct = null;
                                                                    logger.Info("we have an orderPackage now:  " + op.ProductPackageDesc);
                                                                    // These diagnostic logs are each wrapped in an empty
                                                                    // catch, so a missing key or failed cast only loses
                                                                    // a log line and never stops the matching.
                                                                    try
                                                                    {
                                                                        logger.Info("refID:  " + item["refID"]);
                                                                    }
                                                                    catch (Exception)
                                                                    {
                                                                    }
                                                                    try
                                                                    {
                                                                        logger.Info("id:  " + Convert.ToInt32(((JsonString) item["id"]).ToString()));
                                                                    }
                                                                    catch (Exception)
                                                                    {
                                                                    }
                                                                    try
                                                                    {
                                                                        logger.Info("Name:  " + ((JsonString) item["name"]));
                                                                    }
                                                                    catch (Exception)
                                                                    {
                                                                    }
                                                                    try
                                                                    {
                                                                        logger.Info("op.OrderProducts count:  " + op.OrderProducts.Count());
                                                                    }
                                                                    catch (Exception)
                                                                    {
                                                                    }
                                                                    // Logs every order product of the package, for
                                                                    // comparison with the member's refID and name.
                                                                    foreach (Flow.Schema.LinqModel.DataContext.OrderProduct thisop in op.OrderProducts)
                                                                    {
                                                                        try
                                                                        {
                                                                            logger.Info("thisop.NordaTiaProductPk:  " + thisop.NordaTiaProductPk);
                                                                        }
                                                                        catch (Exception)
                                                                        {
                                                                        }
                                                                        try
                                                                        {
                                                                            logger.Info("thisop.Label:  " + thisop.Label);
                                                                        }
                                                                        catch (Exception)
                                                                        {
                                                                        }
                                                                        try
                                                                        {
                                                                            logger.Info("thisop.OrderProductLabel:  " + thisop.OrderProductLabel);
                                                                        }
                                                                        catch (Exception)
                                                                        {
                                                                        }
                                                                    }
                                                                    {
                                                                        logger.Info("b - getting orderProduct:  " + ((JsonString)item["name"]).ToString().Trim());
                                                                        //to support having two packages using same product ids,
                                                                        //we have to know which one has been used already or not and select appropriate order products
                                                                        // to do this we create an "id" that we can save in an array of used refIds
                                                                        // we store it with the productname+refId to make sure uniqueness.
                                                                        string refId = "";
                                                                        // The member's refID and trimmed name are joined
                                                                        // into one key, and howManySoFar counts how often
                                                                        // that key already occurred in this pass; two
                                                                        // members with the same refID and name therefore
                                                                        // take index 0 and then index 1 among the candidate
                                                                        // order products, each paired with a different one.
                                                                        if (item["refID"].JsonTypeCode != JsonTypeCode.Null)
                                                                        {
                                                                            refId = ((JsonString) item["refID"]).ToString();
                                                                        }
                                                                        var pName = "";
                                                                        if (item["name"].JsonTypeCode != JsonTypeCode.Null)
                                                                        {
                                                                            pName = ((JsonString) item["name"]).ToString().Trim();
                                                                        }
                                                                        string myId = refId + "_" + pName;
                                                                        //count how many times we've used this combination of
                                                                        // refid and name already
                                                                        var howManySoFar = 0;
                                                                        foreach (var anId in usedRefIDs)
                                                                        {
                                                                            if (anId == myId)
                                                                            {
                                                                                howManySoFar++;
                                                                            }
                                                                        }
                                                                        // The key is recorded after counting, so its first
                                                                        // occurrence gets index 0.
                                                                        usedRefIDs.Add(myId);
                                                                        // Matching is attempted when refID is present, or
                                                                        // when productRef ends in none of "/101", "/102",
                                                                        // "/103" and "/104"; a member with a null refID and
                                                                        // one of those endings gets no order product and
                                                                        // falls into the check below.
                                                                        if (!string.IsNullOrEmpty(refId) || (!((JsonObject) item)["productRef"].ToString().EndsWith("/101") && !((JsonObject) item)["productRef"].ToString().EndsWith("/102") && !((JsonObject) item)["productRef"].ToString().EndsWith("/103") && !((JsonObject) item)["productRef"].ToString().EndsWith("/104")))
                                                                        {
                                                                            //if we are matching our first product, we need to make sure
                                                                            //we don't select a 'used on up' record, in the case more than 1 of
                                                                            //each product is allowed
                                                                            if (((JsonObject) item)["refID"].JsonTypeCode != JsonTypeCode.Null && op.OrderProducts.Where(o => o.NordaTiaProductPk == Convert.ToInt32(((JsonString) item["refID"]).ToString())).Count() > 1)
                                                                            {
                                                                                // With several order products sharing the refID as
                                                                                // NordaTiaProductPk, the list is narrowed to those
                                                                                // whose trimmed Label begins the member's trimmed
                                                                                // name, and the entry at howManySoFar is taken;
                                                                                // howManySoFar must stay below the narrowed count,
                                                                                // or List indexing throws
                                                                                // ArgumentOutOfRangeException inside the dispatched
                                                                                // action.
                                                                                orderProduct = op.OrderProducts.Where(o => o.NordaTiaProductPk == Convert.ToInt32(((JsonString) item["refID"]).ToString()) && ((JsonString) item["name"]).ToString().Trim().StartsWith(o.Label.Trim())).ToList()[howManySoFar];
                                                                            }
                                                                            if (((JsonObject) item)["refID"].JsonTypeCode != JsonTypeCode.Null && op.OrderProducts.Where(o => o.NordaTiaProductPk == Convert.ToInt32(((JsonString) item["refID"]).ToString())).Count() == 1)
                                                                            {
                                                                                // With exactly one order product for the refID, the
                                                                                // same howManySoFar index is applied to that
                                                                                // one-element list without the label filter.
                                                                                orderProduct =
                                                                                    op.OrderProducts.Where(
                                                                                        o =>
                                                                                            o.NordaTiaProductPk ==
                                                                                            Convert.ToInt32(((JsonString) item["refID"]).ToString())).
                                                                                        ToList()[howManySoFar];
                                                                            }

                                                                            //if it's null, then we better be able to pair it the old way (otherwise, throw error?)
                                                                            if (orderProduct == null &&
                                                                                ((JsonObject) item)["refID"].JsonTypeCode ==
                                                                                JsonTypeCode.Null)
                                                                            {
                                                                                // Fallback when refID is null: an exact Label match
                                                                                // on the trimmed name first; otherwise, for names
                                                                                // longer than 10 characters, the last four
                                                                                // characters are cut and the rest trimmed, so
                                                                                // "Wallets (W8)" becomes "Wallets" and is tried
                                                                                // again, with howManySoFar indexing the label
                                                                                // matches.
                                                                                logger.Info("ref-id is null, trying it the old way (match on product Name)  ");
                                                                                if (
                                                                                    op.OrderProducts.Any(
                                                                                        o => o.Label == pName))
                                                                                {
                                                                                    logger.Info("matching product on: " + pName);
                                                                                    orderProduct =
                                                                                        op.OrderProducts.Where(
                                                                                                o => o.Label == pName).
                                                                                            ToList()[howManySoFar];
                                                                                }
                                                                                else if (pName.Length > 10)
                                                                                {
                                                                                    //remove the (sku) on the end
                                                                                    pName = pName.Trim().Remove(pName.Length - 4).Trim();
                                                                                    logger.Info("matching product on: " + pName);
                                                                                    if (op.OrderProducts.Any(o => o.Label == pName))
                                                                                    {
                                                                                        orderProduct =
                                                                                            op.OrderProducts.Where(
                                                                                                    o => o.Label == pName)
                                                                                                .ToList()[howManySoFar];
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        // An unmatched member whose productRef ends in none
                                                                        // of "101" through "104", here without the slash,
                                                                        // ends with a message; members with those endings
                                                                        // are passed over silently.
                                                                        if (orderProduct == null)
                                                                        {
                                                                            //so we have a problem
                                                                            //the product is "real" and can't be matched
                                                                            if (!((JsonObject) item)["productRef"].ToString().EndsWith("101") && !((JsonObject) item)["productRef"].ToString().EndsWith("102") && !((JsonObject) item)["productRef"].ToString().EndsWith("103") && !((JsonObject) item)["productRef"].ToString().EndsWith("104"))
                                                                            {
                                                                                //need to skip this order
                                                                                var err = "Package: " + op.ProductPackageDesc + " - Unable to find a match for this product: " + ((JsonObject) item)["name"] + " (" + ((JsonObject) item)["refID"] + ")";
                                                                                logger.Info("No Order Product Could be Found - " + err);
                                                                                new FlowMessageBox("Can't Find Package Product", err)
                                                                                {
                                                                                    CancelButtonVisible = false
                                                                                }.ShowDialog();
                                                                                // This return leaves only the dispatched action: no
                                                                                // background or node image is set for this member,
                                                                                // the member loop goes on, and the package created
                                                                                // so far is still submitted after the loop.
                                                                                return;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            logger.Info("Product Matched");
                                                                            //first, add in the backgroundName if this is a greenscreen product
                                                                            //i could move this higher, as i don't need a product to do this..
                                                                            if (!string.IsNullOrEmpty(backgroundName))
                                                                            {
                                                                                logger.Info("Looking for Background:  " + backgroundName);
                                                                                // The background is found by FileName and its
                                                                                // FullPath stored on the order product; First throws
                                                                                // when no such background exists. backgroundName can
                                                                                // come from an earlier member, since it is reset
                                                                                // only per order item.
                                                                                orderProduct.GreenScreenBackground = _flowMasterDataContext.GreenScreenBackgrounds.Where(gsb => gsb.FileName == backgroundName).First().FullPath;
                                                                                logger.Info("Found Background:  " + orderProduct.GreenScreenBackground);
                                                                            }
                                                                            // Every node of the matched order product gets the
                                                                            // matched image.
                                                                            foreach (var node in orderProduct.OrderProductNodes)
                                                                            {
                                                                                logger.Info("setting node image");
                                                                                logger.Info("imageName: " + image.ImageFileName);
                                                                                node.SubjectImage = image;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Shown whenever no image was matched, including
                                                                // when no file name in the project starts with the
                                                                // requested name at all.
                                                                new FlowMessageBox("Can't Find Subject",
                                                                    "Unable to find a subject for this image: " + imageName)
                                                                {
                                                                    CancelButtonVisible = false
                                                                }.ShowDialog();
                                                            }



                                                        }));
                                                    }
                                                }
                                                // After each quantity pass that created a package,
                                                // the project context is saved on the UI thread, so
                                                // each pass is committed separately.
                                                if (op != null)
                                                {
                                                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                    {
                                                        logger.Info("about to submit changes");
                                                        flowProject.FlowProjectDataContext.SubmitChanges();
                                                        logger.Info("done with submit changes");
                                                    }));
                                                }
                                            }

                                        }
                                    }
                                }

                            }
                            //set this gallery to be shipped
                            if (string.IsNullOrWhiteSpace(notes))
                            {
                                // The order is marked shipped only when notes is empty, meaning
                                // every gallery order in it belongs to this gallery; the URL is
                                // the order URL plus "/status/Shipped", and the returned status
                                // code is discarded.
                                var editUri =
                                    _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaPublishURL +
                                    "/customer/" + un + "/order/" + order.OrderID + "/status/Shipped";
                                PostToUri(editUri, un, pw);
                            }
                            //reset the new orders flag
                            gallerySummary.NewOnlineOrders = 0;

                            //reset the pulled orders list so there is no duplicates
                            gallerySummary.newOrders = null;
                            // After each fetched order the summary's new-order count is zeroed,
                            // newOrders is set to null, and the done label and get-order button
                            // are switched, while the loop keeps its own enumerator over the
                            // original collection; the project's online order list is then
                            // refreshed and the master preferences saved, still on this worker
                            // thread.
                            gallerySummary.ShowDoneLabel = true;
                            gallerySummary.ShowGetOrderButton = false;
                            flowProject.UpdateListOfOnlineOrders();

                            _flowMasterDataContext.SavePreferences();
                        }
                    }
                }
            }
            logger.Info("Done downloading orders");
            if (ProgressInfo != null)
            {
                // Reached only when no exception ended the run, including the case where newOrders
                // was null.
                ProgressInfo.Complete("Done with Orders");
                ProgressInfo.Update();
            }

        }

        /// <summary>
        /// Clears PullingOrders and re-enables ApplicationPanel; any exception from the direct
        /// assignment, such as a WPF cross-thread access error, leads to the same assignment
        /// through the dispatcher. The completion arguments, including any error from the worker,
        /// are not inspected here.
        /// </summary>
        private void PullOrders_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            //show window again
            flowController.PullingOrders = false;
            try
            {
                flowController.ApplicationPanel.IsEnabled = true;
            }
            catch
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    flowController.ApplicationPanel.IsEnabled = true; }));

            }
        }

        /// <summary>
        /// Sets the four properties the worker reads before anything else, taking the gallery from
        /// fp.Gallery. Without a catalog on the project it shows a warning, clears PullingOrders,
        /// logs an error and returns without starting a worker, since the worker's package lookups
        /// go through the catalog.
        /// </summary>
        public void BeginDownloadOrders(FlowProject fp, ProjectGallerySummary gal, Dispatcher dis, FlowController fc)
        {
            flowProject = fp;
            gallery = fp.Gallery;
            Dispatcher = dis;
            flowController = fc;
            if (fp.FlowCatalog == null)
            {
                new FlowMessageBox("No Catalog",
                    "Warning, you can not pull online orders when you have no catalog attached to this project.")
                {
                    CancelButtonVisible = false
                }.ShowDialog();
                //turn off downloading
                flowController.PullingOrders = false;
                logger.Error("Can't pull orders. No catalog on project.");
                return;
            }

            // PullingOrders goes true before the worker starts; PullOrders_Completed or the catch
            // below sets it back.
            flowController.PullingOrders = true;
            // A new ProgressInfo for each call, shown through the IShowsNotificationProgress
            // implementation that StructureMap's ObjectFactory resolves, and then linked back to
            // that notifier.
            ProgressInfo = new NotificationProgressInfo("Download Orders", "Initializing...");
            ProgressInfo.AllowCancel = true;            
            var notificationProgress = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            notificationProgress.ShowNotification(ProgressInfo);
            ProgressInfo.NotificationProgress = notificationProgress;
            try
            {
                // Starts PullOrders_Worker with PullOrders_Completed as its completion handler;
                // only an exception thrown while starting is caught here, which clears
                // PullingOrders and logs a warning.
                FlowBackgroundWorkerManager.RunWorker(PullOrders_Worker, PullOrders_Completed);
            }
            catch (Exception e)
            {
                flowController.PullingOrders = false;
                logger.WarnException("Problem starting PullOrders_Worker.", e);
            }
        }

    }
}
