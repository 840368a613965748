/*
 * Publishes a project's photo gallery and its price sheet to an online ordering web service, then
 * renders each new subject image into a local upload queue. Begin drives the whole run. It checks
 * package prices, signs in and finds or creates the server price sheet, first registering missing
 * catalog products for PUD or sydevex.io catalogs. It then posts the gallery, activates it, and
 * writes each image plus an XML job file under a per-job queue directory.
 * GenerateGalleryPriceSheetJson and GenerateGalleryJson build the JSON bodies from the local
 * catalog and subjects, merging server JSON that Begin fetched first into the existingPSJson and
 * existingGalleryJson fields. The HTTP helpers send basic credentials and x-iq headers, and
 * dialogs go through the project's MainDispatcher.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Threading;
using System.Xml.Serialization;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using NetServ.Net.Json;
using NLog;
using Rebex.Net;
using Color = System.Windows.Media.Color;

namespace Flow.Controller.Project
{
    /// <summary>
    /// One instance carries one gallery publish. Begin stores the server's existing price sheet and
    /// gallery in instance fields. The two JSON builders then read that state, so they depend on
    /// Begin having run its fetch steps first.
    /// </summary>
    class SubmitOnlineOrderDataNew
    {
        /// <summary>
        /// Begin writes single-letter Info messages ("A" through "Z", plus "L1" to "L3"). The last
        /// letter in the log shows how far a run got before it stopped or failed.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private FlowProject _flowProject { get; set; }
        private FlowMasterDataContext _flowMasterDataContext { get; set; }
        private ProjectGallery _projectGallery { get; set; }
        private List<Subject> _applicableSubjects { get; set; }

        /// <summary>
        /// Holds the server's gallery JSON for an existing gallery. Begin resets it to null at the
        /// start of each run, and it stays null for a new gallery or when the GET returns nothing.
        /// </summary>
        private JsonObject existingGalleryJson { get; set; }
        /// <summary>
        /// Holds the server's current price sheet, or null. GenerateGalleryPriceSheetJson reads
        /// this field directly to copy category settings and reuse package and product ids. Begin
        /// also falls back to it when a built sheet is null or must not be updated.
        /// </summary>
        private JsonObject existingPSJson { get; set; }


        /// <summary>
        /// Begin calls Update, Title and ShowDoneButton on this object without a null check on most
        /// paths, so a caller must assign it before calling Begin.
        /// </summary>
        public NotificationProgressInfo NotificationInfo { get; set; }

        public bool SwitchShippingEnabled { get; set; }

        /// <summary>
        /// Passed straight to SubjectImage.RenderTempImage as the crop flag for every image
        /// rendered into the upload queue.
        /// </summary>
        public bool doCrop { get; set; }

        /// <summary>
        /// Written unchanged into the gallery JSON as numYearbookSelection by GenerateGalleryJson.
        /// </summary>
        public int allowableYearbookSelections { get; set; }


        /// <summary>
        /// Keeps the passed objects by reference. Begin later filters applicableSubjects to those
        /// with assigned images, and writes ids, codes and dates back onto the ProjectGallery it
        /// was given.
        /// </summary>
        public SubmitOnlineOrderDataNew(FlowProject fp, FlowMasterDataContext fmdc, ProjectGallery fpg, List<Subject> applicableSubjects)
        {
            _flowProject = fp;
            _flowMasterDataContext = fmdc;
            _projectGallery = fpg;
            _applicableSubjects = applicableSubjects;
        }


        /// <summary>
        /// Runs the whole publish in order and returns false on each early failure after updating
        /// NotificationInfo. On the full path the newGallery flag has been cleared by the end, so
        /// the result is false there as well. Success is signalled through
        /// NotificationInfo.Complete and the written job file.
        /// </summary>
        public bool Begin()
        {
            // Nothing is sent to the server while any package that is shown in the online price
            // sheet costs less than 1.00. For example, a shown package at 0.99 stops the run,
            // while a hidden package at 0.50 is allowed.
            foreach (ProductPackage productPackage in _flowProject.FlowCatalog.ProductPackages)
            {
                if ((double) productPackage.Price < 1.0 && productPackage.ShowInOnlinePricesheet)
                {
                    // Dispatcher.Invoke is synchronous, so Begin waits on this thread until the
                    // user closes the modal dialog before it reports the failure and returns.
                    _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        string message = $"Product package '{productPackage.ProductPackageDesc}' has a price less than $1.00, which is not allowed.\n\nPlease set the price to $1.00 or greater.";
                        FlowMessageBox flowMessageBox = new FlowMessageBox("Invalid Pricesheet", message);
                        flowMessageBox.CancelButtonVisible = false;
                        flowMessageBox.ShowDialog();
                    }));
                    if (NotificationInfo != null)
                    {
                        NotificationInfo.Complete("Invalid Pricesheet");
                    } 
                    return false;
                }
            }

            // From here on NotificationInfo is dereferenced without a null check, even where later
            // lines test it for null.
            NotificationInfo.Title = "Uploading Gallery";
            NotificationInfo.Update();

            // Only an exact true from IsGreenScreen turns on green-screen handling. The flag then
            // picks PNG output and .png image names in the queue and gallery JSON.
            bool isGreenScreen = false;
            if (_flowProject.IsGreenScreen == true) { isGreenScreen = true; }

            // These preference values are sent as basic credentials and as the x-iq-user header on
            // almost every request below. The exceptions are the image queue items, which store
            // them, and the catalog calls, which use separate catalog credentials.
            var NordaTiaUser = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerID;
            var NordaTiaPass = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerPassword;
            var NordaTiaApp =  _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaApplicationID;
            var NordaTiaEventCounterStart = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaEventCounter;

            var uriBase = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaBaseURL;

            // With base "<base>" and customer "C1", publisherApiUri becomes
            // "<base>/publisher/rest/customer/C1". The publish URI becomes
            // "<base>/publish/customer/C1/gallery/", and psProdUriBase becomes
            // ".../customer/C1/service/1/product/", which is the prefix for digital-download
            // catalogItemRef values.
            var publisherApiUri = uriBase + "/publisher/rest/customer/" + NordaTiaUser;

            var uriBasePublish = uriBase + "/publish/customer/" + NordaTiaUser + "/gallery/";

            var psProdUriBase = publisherApiUri + "/service/1/product/";

            // The catalog-request URL is only inspected for its host marker and query string. The
            // catalog product URIs built from it use uriBase, not this URL, as their root.
            var baseIQ = _flowMasterDataContext.PreferenceManager.Upload.CatalogRequest.NordaTiaBaseUrl;
            string baseIqProductsUri = null;

            string baseIqServicesCatologDumpedForApi = null;

            

            // PUD and sydevex.io catalog URLs carry the catalog id and service id in the query
            // string. Parameters are matched by name prefix. Example: "?service=7&id=42" gives
            // ".../catalog/rest/service/7/catalog/42" and ".../catalogdump/42".
            if (baseIQ.Contains(".pud") || baseIQ.Contains("sydevex.io"))
            {
                if (baseIQ.Contains("id="))
                {
                    // Taking element 1 after splitting on '?' assumes a query string. A URL
                    // containing "id=" with no '?' throws IndexOutOfRangeException here, and Begin
                    // does not catch it.
                    var idPartOfBase = baseIQ.Split('?')[1];

                    var temp = "";
                    var serviceId = "";
                    foreach (var part in idPartOfBase.Split('&'))
                    {
                        if (part.StartsWith("id"))
                        {
                            // When several parameters match the same prefix, the last one wins. A
                            // part that starts with "id" or "service" but has no '=' throws on the
                            // [1] index.
                            temp = part.Split('=')[1];
                        }
                        if (part.StartsWith("service"))
                        {
                            serviceId = part.Split('=')[1];
                        }
                    }

                    // If no service parameter is present, serviceId stays empty. For example,
                    // "?id=42" alone gives ".../catalog/rest/service//catalog/42".
                    baseIqProductsUri = uriBase + "/catalog/rest/service/" + serviceId + "/catalog/" + temp;
                    baseIqServicesCatologDumpedForApi = uriBase + "/catalog/rest/service/" + serviceId + "/catalogdump/" + temp;
                }
            }

            // A PUD or sydevex.io catalog without an id parameter stops the publish before sign-in.
            // Product ids cannot be mapped without it.
            if(baseIQ.Contains(".pud") || baseIQ.Contains("sydevex.io"))
            {
                if (!baseIQ.Contains("id="))
                {
                    NotificationInfo.Update("PUD Catalog is missing IQ catalogID, please contact your lab");
                    NotificationInfo.ShowDoneButton();
                    return false;
                }
            }


            // A gallery that has never been saved locally counts as new. Its EventID is forced to
            // "0", so the temp JSON copies below are named like "0_existingPS.txt".
            var newGallery = false;
            if (_projectGallery.LastModifyDate == null)
            {
                newGallery = true;
                _projectGallery.EventID = "0";
            }

            var loginUri = uriBase + "/publisher/rest/auth";
            var galleryLocationUri = publisherApiUri + "/gallery";
            var galleryUpdateUri = publisherApiUri + "/gallery/" + _projectGallery.GalleryCode;

            // Starts empty. Each successful PostPendingEvent replaces it through its out
            // parameter, and a failed call leaves it unchanged. Near the end Begin reads a
            // Location header from whichever response came last.
            WebHeaderCollection headers = new WebHeaderCollection();
            if (NotificationInfo != null) NotificationInfo.Update("Checking NordaTia Credentials");
            // Anything but 200 stops the run. PostToUri reports any WebException as Unauthorized,
            // or as NotModified when the message mentions 304, and both count as failure here.
            if (PostToUri(loginUri, NordaTiaUser, NordaTiaPass) != HttpStatusCode.OK)
            {
                NotificationInfo.Update("FAILED SERVER LOGIN");
                NotificationInfo.ShowDoneButton();
                return false;
            }


//PriceSheet MGMT
            List<KeyValuePair<string, string>> subjects = new List<KeyValuePair<string, string>>();
            string pricesheetLocationURI = publisherApiUri + "/pricesheet";
            // Both of these name the same gallery resource. The gallery is fetched twice below,
            // once for its top-level JSON and once for its subject list.
            string updatePricesheetUri = publisherApiUri + "/gallery/" + _projectGallery.GalleryCode;
            string testNotInGalleryURI = publisherApiUri + "/gallery/" + _projectGallery.GalleryCode;
            // Starts as the price sheet collection URI. A price sheet whose name matches the
            // catalog replaces it with that sheet's resource link, and the later EndsWith("sheet")
            // test relies on this to tell the two cases apart.
            string psUriForNotInGallery = publisherApiUri + "/pricesheet";

            // Zero means unknown. GenerateGalleryJson writes "id" and "marketingCampaign" only for
            // values above zero, so these defaults leave both keys out.
            JsonNumber myExistingGalleryID = 0;
            JsonNumber myExistingGalleryMarketingCampaignID = 0;
            // Receives the id of the first category of a matched server price sheet. It stays 0
            // when no sheet matches, and it reaches GenerateGalleryPriceSheetJson as ProductCatID.
            int eventCatId = 0;

            // if existing pricesheet with name of the catalog exists, we need to update that one. 
            logger.Info("A");
            logger.Info("B");
            // Cleared on every run so a reused instance cannot carry the previous gallery's server
            // JSON into this build.
            existingGalleryJson = null;
            existingPSJson = null;
            // GetJson returns null after five failed attempts. In that case no server price sheet
            // is matched by name, and the run continues with whatever PricesheetID the gallery
            // already holds.
            var tempPricesheetFile = GetJson(pricesheetLocationURI, NordaTiaUser, NordaTiaPass, "");
            // check to determine if we should actually create a pricesheet, or use an existing one instead.
            if (tempPricesheetFile != null)
            {
                logger.Info("C");
                JsonArray allexistingPS = new JsonParser(new StringReader(tempPricesheetFile), true).ParseArray();
                // The loop has no break, so when several server sheets share the catalog's name,
                // the last one in the list sets PricesheetID, eventCatId and existingPSJson.
                foreach(JsonObject existingps in allexistingPS)
                {
                    logger.Info("D");
                    if((JsonString)existingps["name"] == _flowProject.FlowCatalog.FlowCatalogDesc)
                    {
                        logger.Info("E");
                        psUriForNotInGallery = existingps["resource"].ToString();
                        var tryExistingPricesheet = GetJson(psUriForNotInGallery, NordaTiaUser, NordaTiaPass, "");
                        if (!String.IsNullOrEmpty(tryExistingPricesheet))
                        {
                            var psParser = new JsonParser(new StringReader(tryExistingPricesheet), true);
                            existingPSJson = psParser.ParseObject();

                            // Setting the id here, before anything is posted, makes the publish
                            // step below update this sheet instead of creating a new one.
                            _projectGallery.PricesheetID = ((JsonNumber)existingps["id"]).ToString();
                            if (existingps.ContainsKey("categories")){
                                // Only the first category is read. An empty categories array
                                // throws on the [0] index, and TryParse leaves eventCatId at 0
                                // when the id text is not an integer.
                                int.TryParse(((JsonObject)((JsonArray)existingps["categories"])[0])["id"].ToString(), out eventCatId);
                            }

                            var existingPSJsonWriter = new JsonWriter();
                            existingPSJson.Write(existingPSJsonWriter);                           
                            // The writer escapes '/' as "\/". Replacing it restores plain slashes,
                            // and every JSON string written to disk or posted in this class goes
                            // through the same replace.
                            var psJsonStringLog = existingPSJsonWriter.ToString().Replace("\\/", "/");

                            File.WriteAllText(Path.Combine(Flow.Lib.FlowContext.FlowTempDirPath, _projectGallery.EventID + "_existingPS.txt"),psJsonStringLog);
                        }
                    }
                }
            }
            logger.Info("F");
            if (!newGallery)
            {
                // The gallery GET uses the stored GalleryCode. A gallery with a LastModifyDate but
                // an empty code requests the collection URI with a trailing slash.
                var galleryJsonString = GetJson(updatePricesheetUri, NordaTiaUser, NordaTiaPass, "");

                if (galleryJsonString == null)
                {
                    logger.Info("G");
                    existingGalleryJson = null;
                }
                else
                {
                    logger.Info("H");
                    var parser = new JsonParser(new StringReader(galleryJsonString), true);
                    existingGalleryJson = parser.ParseObject();
                    // The as-casts yield null when a key holds another JSON type, so the zero
                    // defaults survive a gallery without a numeric id or campaign.
                    JsonNumber tempJsonNumber = existingGalleryJson["id"] as JsonNumber;
                    JsonNumber tempMarketingCampaignNumber =
                        existingGalleryJson["marketingCampaign"] as JsonNumber;
                    if (tempJsonNumber != null)
                        myExistingGalleryID = tempJsonNumber;
                    if (tempMarketingCampaignNumber != null)
                        myExistingGalleryMarketingCampaignID = tempMarketingCampaignNumber;

                    var existingGalleryJsonWriter = new JsonWriter();
                    existingGalleryJson.Write(existingGalleryJsonWriter);
                    var pstrLog = existingGalleryJsonWriter.ToString().Replace("\\/", "/");

                    File.WriteAllText(Path.Combine(Flow.Lib.FlowContext.FlowTempDirPath, _projectGallery.EventID + "_existingGallery.txt"),pstrLog);
                    
                }


                logger.Info("I");
                // Let us use our known pricesheet ids.
                if (string.IsNullOrWhiteSpace(_projectGallery.PricesheetID))
                {
                    if (existingGalleryJson != null)
                    {
                        if (existingGalleryJson.ContainsKey("priceSheet") &&
                            existingGalleryJson["priceSheet"].JsonTypeCode == JsonTypeCode.String)
                        {
                            logger.Info("J");
                            var realLocalPSLink =
                                (existingGalleryJson["priceSheet"] as JsonString).ToString().Split('/').Last();
                            _projectGallery.PricesheetID = realLocalPSLink;
                            logger.Info("Found the true pricesheetID in the gallery json: " + realLocalPSLink);
                        }
                    }
                }

                logger.Info("K");
                // The URI still ends in "sheet" only when no name match replaced it. For example,
                // ".../pricesheet" with id "15" becomes ".../pricesheet/15".
                if (psUriForNotInGallery.EndsWith("sheet"))
                {
                    psUriForNotInGallery = psUriForNotInGallery + "/" + _projectGallery.PricesheetID;
                }

                logger.Info("My pricesheet url is: " + psUriForNotInGallery);
                var existingPricesheet = GetJson(psUriForNotInGallery, NordaTiaUser, NordaTiaPass, "");

                logger.Info("L");

                // The literal text "null" is a valid JSON body and is treated the same as no
                // response, leaving existingPSJson empty.
                if (existingPricesheet == null || existingPricesheet == "null")
                {
                    existingPSJson = null;
                }
                else
                {
                    logger.Info("L1");
                    var psParser = new JsonParser(new StringReader(existingPricesheet), true);
                    logger.Info("L2");
                    existingPSJson = psParser.ParseObject();
                    logger.Info("L3");
                }
                logger.Info("M");
                var existGalleryResponse = GetJson(testNotInGalleryURI, NordaTiaUser, NordaTiaPass, "");
                if (existGalleryResponse != null)
                {
                    logger.Info("N");
                    var existGalleryJSON = new JsonParser(new StringReader(existGalleryResponse), true).ParseObject();
                    if (existGalleryJSON.ContainsKey("subjects"))
                    {
                        foreach (var subject in (JsonArray) existGalleryJSON["subjects"])
                        {
                            var subFromG = (JsonObject) subject;

                            IJsonType realCode = subFromG["code"] as JsonString,
                                realId = subFromG["id"] as JsonNumber;

                            // A subject whose code is not a string or whose id is not a number
                            // makes the as-cast null, and ToString then throws, ending Begin.
                            subjects.Add(new KeyValuePair<string, string>(realCode.ToString(), realId.ToString()));
                        }
                    }
                }
            }
            logger.Info("O");
            if (NotificationInfo != null) NotificationInfo.Update("Creating Gallery Pricesheet");


            // Only the PUD or sydevex.io branch above sets baseIqProductsUri, so other setups skip
            // product registration entirely.
            if (baseIqProductsUri != null) // need to update our sql with the proper ids for these
            {
                logger.Info("P");
                // The first refresh copies server ids onto local products. The test below can then
                // tell which catalog items the server does not know yet.
                UpdateLocalProductsWithIQID(baseIqServicesCatologDumpedForApi);

                var prodServCatalogPayload = new JsonObject();

                var prodPayloadArray = new JsonArray();
                var alreadyAdded = new List<string>();
                prodServCatalogPayload.Add("products", prodPayloadArray);
                var someAdded = false;
                foreach (var p in _flowProject.FlowCatalog.ProductPackages)
                {
                    foreach (var pc in p.ProductPackageCompositions)
                    {
                        var catalogItem = pc.NordaTiaProduct;
                        // Items whose tempItemID is below 500 are sent to the server. The label
                        // list stops a product used in several packages from being sent more than
                        // once: a label in three packages is added once.
                        if (catalogItem.tempItemID < 500 && !alreadyAdded.Contains(catalogItem.Label))
                        {
                            var jsonItem = new JsonObject();
                            // Both internalLabID and billingCode carry ResourceURL, and name
                            // carries Label. UpdateLocalProductsWithIQID matches server products
                            // on exactly that name and internalLabID pair, so the second refresh
                            // can find these items.
                            jsonItem.Add("id", 0);
                            jsonItem.Add("name", catalogItem.Label);
                            jsonItem.Add("width", Convert.ToInt32(catalogItem.Width));
                            jsonItem.Add("height", Convert.ToInt32(catalogItem.Height));
                            jsonItem.Add("description", catalogItem.Label);
                            jsonItem.Add("internalLabID", catalogItem.ResourceURL);
                            jsonItem.Add("price", Convert.ToInt32(catalogItem.Price));
                            jsonItem.Add("billingCode", catalogItem.ResourceURL);
                            prodPayloadArray.Add(jsonItem);
                            // must add some new items to IQ
                            someAdded = true;
                            alreadyAdded.Add(catalogItem.Label);
                        }
                    }
                }

                if (someAdded)
                {
                    var w = new JsonWriter();
                    prodServCatalogPayload.Write(w);
                    var cleanJson = w.ToString().Replace("\\/", "/");
                    File.WriteAllText(
                        Path.Combine(Flow.Lib.FlowContext.FlowTempDirPath,
                            _projectGallery.EventID + "_IQLabProductsNeedAdded.txt"), cleanJson);
                    var newHeadersFromCatalogPost = new WebHeaderCollection();
                    // dewitti serializes the same payload again. The posted text is identical to
                    // the debug copy written just above.
                    var dewitti = new JsonWriter();
                    prodServCatalogPayload.Write(dewitti);
                    var strCR = dewitti.ToString().Replace("\\/", "/");
                    // With "?service=7&id=42" this sends a PUT to
                    // "<base>/catalog/rest/flow/service/7/catalog/42" using the catalog
                    // credentials and no x-iq-action header. A failure here propagates out of
                    // Begin uncaught.
                    PostPendingEvent(
                        baseIqProductsUri.Replace("/service", "/flow/service"),
                        "CATALOG_USER", "CATALOG_PASSWORD", strCR, true, out newHeadersFromCatalogPost, null);
                    // The second refresh pulls the ids the server just assigned, so
                    // GenerateGalleryPriceSheetJson can send the new refID and catalogItemRef
                    // values.
                    UpdateLocalProductsWithIQID(baseIqServicesCatologDumpedForApi);
                }
            }

            logger.Info("Q");
            JsonArray backgroundsets = new JsonArray();
            if (existingPSJson != null)
            {
                // The server sheet's background sets are carried into the new sheet unchanged. A
                // backgroundSets value that is not an array makes this cast throw.
                backgroundsets = (JsonArray)existingPSJson["backgroundSets"];
            }
            
            JsonObject gallerypricesheet = GenerateGalleryPriceSheetJson(_projectGallery.PricesheetID, eventCatId, isGreenScreen, backgroundsets, psProdUriBase);
            if (gallerypricesheet == null)
            {
                // A null build can continue only when a server sheet exists and the gallery is set
                // not to update it. In every other case the run stops here.
                if (existingPSJson == null || _projectGallery.DoNotUpdateExistingPricesheet != true)
                {
                    NotificationInfo.Update("FAILED TO BUILD PRICE SHEET");
                    NotificationInfo.ShowDoneButton();
                    return false;
                }
                // The server's price sheet is reused below, so nothing built here is posted.
                gallerypricesheet = existingPSJson;
            }

            var psJsonWriter = new JsonWriter();
            // Serialized once: every price sheet POST or PUT below sends this text. The id rewrite
            // on the object afterwards does not change the posted body.
            gallerypricesheet.Write(psJsonWriter);
            var psJsonString = psJsonWriter.ToString().Replace("\\/", "/");
            File.WriteAllText(
                Path.Combine(Flow.Lib.FlowContext.FlowTempDirPath,
                    _projectGallery.EventID + "_galleryPricesheetPost.txt"), psJsonString);

            var createNewPSUri = publisherApiUri + "/pricesheet";
            var modifyExistingPSUri = publisherApiUri + "/pricesheet/" + _projectGallery.PricesheetID;
            logger.Info("R");
            // Reuse mode sends no price sheet request. The gallery simply points at the server
            // sheet's own id.
            if (existingPSJson != null && _projectGallery.DoNotUpdateExistingPricesheet == true)
            {
                logger.Info("S");
                gallerypricesheet = existingPSJson;
                _projectGallery.PricesheetID = existingPSJson["id"].ToString();
            }
            else
            {
                logger.Info("T");
                var u = "";
                if (String.IsNullOrEmpty(_projectGallery.PricesheetID))
                {
                    logger.Info("U");
                    try
                    {
                        // A failed create clears PricesheetID, so the next run starts without a
                        // stale id. The WebException text already carries the server's status and
                        // body, which the dialog shows.
                        u = PostPendingEvent(createNewPSUri, NordaTiaUser, NordaTiaPass, psJsonString, false, out headers, "publish");
                    }
                    catch (Exception e)
                    {
                        _projectGallery.PricesheetID = null;

                        NotificationInfo.Update("FAILED TO PUBLISH PRICE SHEET");
                        NotificationInfo.ShowDoneButton();
                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                        {
                            FlowMessageBox fmb = new FlowMessageBox("Failed To Upload", "FAILED TO PUBLISH PRICE SHEET.\n\n" + e.Message);
                            fmb.CancelButtonVisible = false;
                            fmb.ShowDialog();
                        }));
                        return false;
                    }
                }
                else
                {
                    logger.Info("V");
                    try
                    {
                        // Any failure of the update PUT, including a deleted sheet, falls back to
                        // creating a new sheet with the same body. Only when the create also fails
                        // does the run stop.
                        u = PostPendingEvent(modifyExistingPSUri, NordaTiaUser, NordaTiaPass, psJsonString, true, out headers,"update");
                    }
                    catch (Exception)
                    {
                        try
                        {
                            u = PostPendingEvent(createNewPSUri, NordaTiaUser, NordaTiaPass, psJsonString, false, out headers,"publish");
                        }
                        catch (Exception ex)
                        {
                            _projectGallery.PricesheetID = null;

                            NotificationInfo.Update("FAILED TO UPDATE PRICE SHEET");
                            NotificationInfo.ShowDoneButton();
                            _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                            {
                                FlowMessageBox fmb = new FlowMessageBox("Failed To Upload", "FAILED TO UPDATE PRICESHEET.\n\n" + ex.Message);
                                fmb.CancelButtonVisible = false;
                                fmb.ShowDialog();
                            }));
                            return false;
                        }
                    }
                }

                logger.Info("W");
                // PostPendingEvent returns the Location header or else the request URI. An update
                // without Location returns ".../pricesheet/15", whose last segment "15" is the
                // existing id, while a create returns the new sheet's Location.
                if (u != null && u.StartsWith("http"))
                {
                    logger.Info("X");
                    _projectGallery.PricesheetID = u.Split('/').Last();
                }
                else
                {
                    logger.Info("Y");
                    // A reply that does not start with "http" is parsed as a JSON object after
                    // skipping one token. Its id is used only when no id is known yet.
                    var psJsonObject = new JsonParser(new StringReader(u), true);
                    psJsonObject.NextToken();
                    var psJson = psJsonObject.ParseObject();
                    if (String.IsNullOrEmpty(_projectGallery.PricesheetID))
                    {
                        _projectGallery.PricesheetID = psJson["id"].ToString();
                    }
                }

                gallerypricesheet.Remove("id");
                // Convert.ToInt32 throws FormatException for a non-numeric id, and that exception
                // is not caught in Begin.
                gallerypricesheet.Add("id", Convert.ToInt32(_projectGallery.PricesheetID));
            }

            logger.Info("Z");
            var galleryCheckUri = publisherApiUri + "/gallery?filter=IQ";
            // Every server gallery is listed so that others sharing this price sheet receive the
            // same body. This step is skipped in reuse mode.
            var existingGalleryObjects = GetJson(galleryCheckUri, NordaTiaUser, NordaTiaPass, "");
           
            if (existingGalleryObjects != null && !_projectGallery.DoNotUpdateExistingPricesheet)
            {
                var gallerysJson = new JsonParser(new StringReader(@existingGalleryObjects), true).ParseArray();

                foreach (var galleryItem in gallerysJson)
                {
                    var iqGallery = (JsonObject) galleryItem;
                    // The cast throws when a listed gallery's priceSheetID is missing or not a
                    // number, which ends Begin.
                    var gallerysPricesheet = ((JsonNumber) iqGallery["priceSheetID"]).ToString();

                    if (gallerysPricesheet == _projectGallery.PricesheetID && _projectGallery.PricesheetID != null &&
                        _projectGallery.PricesheetID.Length > 0)
                    {
                        var otherGalPSUrl = publisherApiUri + "/gallery/" + ((JsonNumber) iqGallery["id"]).ToString() +
                                            "/pricesheet/" + _projectGallery.PricesheetID;
                        try
                        {
                            // Only the first matching gallery that accepts the PUT is updated,
                            // because of the break. Failures are ignored and the loop moves on to
                            // the next match.
                            PostPendingEvent(otherGalPSUrl, NordaTiaUser, NordaTiaPass, psJsonString, true,
                                out headers, "update");
                            break;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            List<Subject> CurrentSubjectBatch = new List<Subject>();
            // Only subjects with assigned images are sent in the gallery body. Subjects outside
            // this filter are left out of the posted subjects array.
            foreach(Subject sub in _applicableSubjects.Where(s => s.HasAssignedImages == true).ToList())
            {
                CurrentSubjectBatch.Add(sub);
            }

            // GenerateGalleryJson may give subjects without a ticket a new code and flag them for
            // merge. Those changes are saved by the SubmitChanges calls below.
            JsonObject gallery = GenerateGalleryJson(
                _projectGallery.EventID,
                gallerypricesheet, 
                isGreenScreen, 
                newGallery, 
                CurrentSubjectBatch, 
                myExistingGalleryID, 
                myExistingGalleryMarketingCampaignID,
                subjects,
                existingGalleryJson
            );

            var galleryJsonWriter = new JsonWriter();
            gallery.Write(galleryJsonWriter);
            var galJsonString = galleryJsonWriter.ToString().Replace("\\/", "/");
            File.WriteAllText(
                Path.Combine(Flow.Lib.FlowContext.FlowTempDirPath, _projectGallery.EventID + "_GalleryPost.txt"),
                galJsonString);

            if (!newGallery)
            {
                try
                {
                    // An existing gallery is replaced with a PUT on its code. A failure shows a
                    // dialog unless the server reported missing images, which
                    // checkAndRepairMissingImages handles with its own dialog.
                    PostPendingEvent(galleryUpdateUri, NordaTiaUser, NordaTiaPass, galJsonString, true, out headers,
                        "update");
                }
                catch (Exception ex)
                {
                    NotificationInfo.Update("FAILED TO UPDATE GALLERY");
                    NotificationInfo.ShowDoneButton();
                    if (!checkAndRepairMissingImages(ex.Message))
                    {
                        logger.Info(ex.Message);
                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                        {
                            FlowMessageBox fmb = new FlowMessageBox("Failed To Upload", "FAILED TO UPDATE THIS GALLERY.\n\n" + ex.Message);
                            fmb.CancelButtonVisible = false;
                            fmb.ShowDialog();
                        }));
                    }

                    return false;
                }
            }

            if (newGallery)
            {
                try
                {
                    // A new gallery is created with a POST. Clearing newGallery after success
                    // keeps the image loop and the final messages on the existing-gallery path.
                    PostPendingEvent(galleryLocationUri, NordaTiaUser, NordaTiaPass, galJsonString, false,
                        out headers, "publish");
                    newGallery = false;
                }
                catch (Exception ex)
                {
                    NotificationInfo.Update("FAILED TO UPDATE GALLERY");
                    NotificationInfo.ShowDoneButton();
                    if (!checkAndRepairMissingImages(ex.Message))
                    {
                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                        {
                            FlowMessageBox fmb = new FlowMessageBox("Failed To Upload", "FAILED TO PUBLISH THIS GALLERY.\n\n" + ex.Message);
                            fmb.CancelButtonVisible = false;
                            fmb.ShowDialog();
                        }));
                    }

                    return false;
                }
            }

            // The code comes from the last successful post's Location header, only when none was
            // stored. For example, ".../gallery/AB12CD" gives "AB12CD".
            if (string.IsNullOrEmpty(_projectGallery.GalleryCode) && headers.AllKeys.Contains("Location"))
            {
                _projectGallery.GalleryCode = headers["Location"].Split('/').Last();
                _flowMasterDataContext.RefreshGalleryList();
            }

            // Saving here records GalleryCode, PricesheetID and the new LastModifyDate, so the
            // next run treats the gallery as existing even if the image phase fails.
            _projectGallery.LastModifyDate = DateTime.Now;
            _flowMasterDataContext.SubmitChanges();

            _flowProject.FlowProjectDataContext.SubmitChanges();


            var getSpecialGalleryInfoUri = uriBasePublish + _projectGallery.GalleryCode;
            // The default upload size is 1200. A sourceImageSize in the publish-side gallery JSON
            // overrides it for images that are not green-screen.
            int imageSizeForUpload = 1200;
            var galleryJson = GetJson(getSpecialGalleryInfoUri, NordaTiaUser, NordaTiaPass, "");
            if (!String.IsNullOrEmpty(galleryJson))
            {
                var safePublishJObject =
                    new JsonParser(new StringReader(galleryJson), true).ParseObject();

                if (safePublishJObject.ContainsKey("welcomeImageSize"))
                    int.Parse((safePublishJObject["welcomeImageSize"] as JsonNumber).ToString());
                if (safePublishJObject.ContainsKey("sourceImageSize"))
                    imageSizeForUpload = int.Parse((safePublishJObject["sourceImageSize"] as JsonNumber).ToString());
            }

            // A failed activation only changes the message. Image queuing still runs, and the
            // gallery may remain inactive on the server.
            if (PutToUri(galleryUpdateUri + "/status/active", NordaTiaUser, NordaTiaPass) != HttpStatusCode.OK)
            {
                NotificationInfo.Update("FAILED TO ACTIVATE GALLERY");
            }



            // With this flag set, each image is written to the local queue directory and described
            // in the job XML, rather than sent by the direct UploadImage branch.
            bool doOnlineImageUpload = true;

            //Starting new image upload history
            var uploadJob = new OrderUploadHistory();
            uploadJob.FlowVersion = FlowContext.GetFlowVersion();
            uploadJob.ProjectName = _flowProject.FlowProjectName;
            uploadJob.IsImageUpload = true;
            uploadJob.ImageCount = 0;
            _flowMasterDataContext.OrderUploadHistories.InsertOnSubmit(uploadJob);
            // The history row is saved before its OrderUploadHistoryID is read to name the job
            // directory.
            _flowMasterDataContext.SubmitChanges();
            _flowMasterDataContext.RefreshOrderUploadHistoryList();


			var uploadHistoryDir = _flowMasterDataContext.PreferenceManager.Application.LabOrderQueueDirectory;
            ImageUploadJob uploadFileDef = new ImageUploadJob();
            // For a history id of 57 this gives "<LabOrderQueueDirectory>/ImageUpload_57", which
            // holds the resized images and the job XML files.
            var jobFileDir = Path.Combine(uploadHistoryDir, "ImageUpload_" + uploadJob.OrderUploadHistoryID);
            if (!Directory.Exists(jobFileDir))
            {
                Directory.CreateDirectory(jobFileDir);
            }


            List<string> missingFiles = new List<string>();
            int errorCount = 0;
            
            logger.Info("getting list of subjects to process");
            CurrentSubjectBatch = new List<Subject>();
            // The subject filter is applied again here, so the upload loop walks the same subjects
            // whose names were sent in the gallery body.
            CurrentSubjectBatch = _applicableSubjects.Where(s => s.HasAssignedImages == true).ToList();
            int newImageCount1 = 0;

            logger.Info("Subject Count: " + CurrentSubjectBatch.Count);
            logger.Info("NEW Subject Count: " + newImageCount1);
            // errorCount is still zero at this point, so newGallery is cleared and the image loop
            // below also runs for a gallery created in this call.
            if (errorCount == 0)
            {
                newGallery = false;
            }


            if (NotificationInfo != null) NotificationInfo.Update("Creating Gallery Template");

            NotificationInfo.Update("Sending Images");

            logger.Info("About to send images");

            
            // The project's filtered new-image count is only the progress denominator. The loop
            // counts images it actually prepares, so the two can differ.
            int newImageCount = _flowProject.GalleryNewImageCountFiltered;
            int currentCount = 0;

            if (NotificationInfo != null)
                NotificationInfo.Count = newImageCount;

            JsonArray imageArray = new JsonArray();

            if (!newGallery)
            {
                // Tracks trimmed group image file names within this run. A group photo assigned to
                // several subjects is queued once, and the later copies are only marked as present
                // online.
                List<string> groupsAlreadyUploaded = new List<string>();
                var gIndex = 1;
                foreach (Subject sub in CurrentSubjectBatch)
                {
                    logger.Info("existing Gallery - upload subject images - " + sub.FormalFullName);
                    bool somethingExisted = false;
                    NotificationInfo.Update(currentCount.ToString() + " out of " + newImageCount.ToString() + "Uploading Images for: " + sub.FormalFullName);

                    foreach (SubjectImage si in sub.SubjectImages.Where(q => q.ExistsInOnlineGallery == false))
                    {
                        logger.Info("get image ready for upload - " + si.ImageFileName);
                        somethingExisted = true;

                        // Images whose full-resolution file is absent are skipped here without
                        // being added to missingFiles or counted.
                        if (File.Exists(si.ImagePathFullRes))
                        {
                            NotificationInfo.Update(currentCount.ToString() + " out of " + newImageCount.ToString() + " Uploading Image: " + si.ImageFileName);

                            if (si.IsGroupImage == true)
                            {
                                NotificationInfo.Update(currentCount.ToString() + " out of " + newImageCount.ToString() + " Group Image, Check if already uploaded: " + si.ImageFileName);

                                if (groupsAlreadyUploaded.Any(gi => gi == si.ImageFileName.Trim()))
                                {
                                    // Marking the duplicate as uploaded and flagging its subject
                                    // runs on the dispatcher, because these objects feed the
                                    // project's gallery counts.
                                    _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                                        {
                                            si.ExistsInOnlineGallery = true;
                                            sub.FlagForMerge = true;
                                            _flowProject.UpdateGalleryCounts();
                                        }
                                    ));
                                    // we want to skip the group image from upload, and ones that throw errors. 
                                    continue;
                                }
                                else
                                {
                                    groupsAlreadyUploaded.Add(si.ImageFileName.Trim());
                                }
                            }

                            NotificationInfo.Update(
                                currentCount.ToString() + " out of " + newImageCount.ToString() +
                                " Make sure its not already uploaded: " + si.ImageFileName);
                            if (si.ExistsInOnlineGallery == false)
                            {
                                NotificationInfo.Update(
                                    currentCount.ToString() + " out of " + newImageCount.ToString() +
                                    " make sure the original file exists: " +
                                    si.ImageFileName);
                                if (!File.Exists(si.ImagePathFullRes))
                                {
                                    missingFiles.Add(si.ImageFileName);
                                }
                                else
                                {
                                    // currentCount counts images that actually reach rendering,
                                    // and it drives both the progress text and the percentage.
                                    currentCount++;

                                    // construct the image we request the token for 
                                    string safeFileName = si.ImageFileName;

                                    long imageCompression = 85;
                                    // Preferences of 50 or less fall back to 85. A preference of
                                    // 40 therefore gives 85, while 92 is used as is.
                                    if (_flowProject.FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression > 50)
                                        imageCompression = _flowProject.FlowMasterDataContext.PreferenceManager.Application.DefaultJpegCompression;


                                    // The image is rendered into the temp directory with the
                                    // project's crop and green-screen settings. The returned path
                                    // is loaded as a bitmap and deleted after queuing when it lies
                                    // in the temp directory.
                                    String newlyCreatedImage = si.RenderTempImage(Flow.Lib.FlowContext.FlowTempDirPath,
                                                                    doCrop,
                                                                    isGreenScreen,
                                                                    _flowProject.DefaultGreenScreenBackground,
                                                                    false,
                                                                    imageCompression,
                                                                    300,
                                                                    false);
                                    NotificationInfo.Update(currentCount.ToString() + " out of " + newImageCount.ToString() +
                                        " Creating Image Object: " + safeFileName);
                                    // GDI+ keeps a file opened by new Bitmap(path) locked until
                                    // the bitmap is disposed. That is why bmp is disposed before
                                    // the rendered file is deleted.
                                    var bmp = new Bitmap(newlyCreatedImage);
                                    imageArray.Add(safeFileName);

                                    if (NotificationInfo != null)
                                    {
                                        // With 3 of 12 images done, (float)3/12*100 gives 25.
                                        NotificationInfo.Progress = (int) ((float) currentCount/newImageCount*100);
                                        NotificationInfo.Title = currentCount.ToString() + " out of " + newImageCount.ToString();
                                        NotificationInfo.Update(currentCount.ToString() + " out of " + newImageCount.ToString() + " Requesting Image Token for " + safeFileName);

                                    }

                                    bool trySlower = false;

                                    {
                                        NotificationInfo.Update(currentCount.ToString() + " out of " + newImageCount.ToString() + " Uploading Thumbnail Image: " + safeFileName);
                                    }

                                    // upload full size version of image


                                    int tryCount = 0;
                                    int tryCountMax = 5;

                                    // Each image gets up to five attempts. Success sets tryCount
                                    // past the maximum to leave the loop, and the fifth failure
                                    // ends Begin with false.
                                    while (tryCount < tryCountMax)
                                    {
                                        tryCount++;
                                        try
                                        {
                                            trySlower = false;
                                            JsonObject subfileTokenReq = new JsonObject();

                                            // The uploaded name comes from the full-resolution
                                            // file, not from the temp render. A green-screen image
                                            // is renamed from .jpg or .JPG to .png, so "IMG_1.JPG"
                                            // becomes "IMG_1.png", which is also the name
                                            // GenerateGalleryJson lists.
                                            var nFrom = new FileInfo(si.ImagePathFullRes).Name;
                                            if (si.IsGreenscreen)
                                            {
                                                nFrom = nFrom.Replace(".jpg", ".png").Replace(".JPG", ".png");
                                                subfileTokenReq.Add("size", 1200);
                                            }
                                            else
                                            {
                                                subfileTokenReq.Add("size", imageSizeForUpload);
                                            }


                                            // The target is the publish-side gallery URI plus
                                            // "/image/" and the file name. The queue item stores
                                            // it as the PUT URL.
                                            subfileTokenReq.Add("uploadUrl", getSpecialGalleryInfoUri + "/image/" + nFrom);

                                            NotificationInfo.Update(currentCount.ToString() + " out of " + newImageCount.ToString() + " Uploading Primary Image: " + safeFileName);

                                            if (doOnlineImageUpload)
                                            {
                                                string newFilePath = Path.Combine(jobFileDir, nFrom);
                                                // we need to build an xml file and upload that file for instructions on this job.
                                                var uploadUrl = ((JsonString)subfileTokenReq["uploadUrl"]).ToString();
                                                logger.Info("queue for upload to this url: " + uploadUrl);
                                                int igSize = 1200;
                                                if (subfileTokenReq.ContainsKey("size"))
                                                {
                                                    igSize = (int)(JsonNumber)subfileTokenReq["size"];
                                                }
                                                logger.Info("doing md5 hash stuff");
                                                string originalMd5Hash;
                                                // The hash is taken over a BMP encoding of the
                                                // rendered bitmap, as lowercase hex with the dashes
                                                // removed. It is stored as the x-iq-etag-orig header
                                                // of the queue item.
                                                using (var md5 = MD5.Create())
                                                {
                                                    using (var memoryStream = new MemoryStream())
                                                    {
                                                        bmp.Save(memoryStream, ImageFormat.Bmp);
                                                        memoryStream.Position = 0;
                                                        byte[] byteArray = memoryStream.ToArray();
                                                        originalMd5Hash = BitConverter.ToString(md5.ComputeHash(byteArray)).Replace("-", "").ToLower();
                                                    }
                                                }

                                                logger.Info("saving image to uploadqueue");
                                                // The rendered bitmap is resized to igSize: 1200 for
                                                // green-screen images, otherwise the gallery's
                                                // source size.
                                                Image imgOutput = Flow.Controller.OnlineOrdering.OnlineApiHelpers.resizeImage(bmp, igSize);

                                                // bmp is disposed here, before the resized copy is
                                                // saved and the rendered file deleted, which
                                                // releases the file lock.
                                                bmp.Dispose();

                                                // PNG is written only when the project is
                                                // green-screen and the queue name ends in .png.
                                                // Every other image is saved as JPEG.
                                                if (isGreenScreen == true && newFilePath.EndsWith(".png"))
                                                    imgOutput.Save(newFilePath, System.Drawing.Imaging.ImageFormat.Png);
                                                else
                                                    imgOutput.Save(newFilePath, System.Drawing.Imaging.ImageFormat.Jpeg);

                                                // Only renders inside the temp directory are
                                                // deleted. A render path elsewhere is left in place.
                                                if (newlyCreatedImage.Contains(Flow.Lib.FlowContext.FlowTempDirPath))
                                                    if (File.Exists(newlyCreatedImage))
                                                        File.Delete(newlyCreatedImage);

                                                logger.Info("adding instructions for this upload");
                                                // Each queue item records a PUT to the gallery image
                                                // URL with the account credentials and the
                                                // original-image hash. The images themselves are
                                                // sent later by whatever processes the job XML.
                                                var uploadItem = new ImageUploadItem();
                                                uploadItem.ImageName = nFrom;
                                                uploadItem.Url = uploadUrl;
                                                uploadItem.Username = NordaTiaUser;
                                                uploadItem.Password = NordaTiaPass;
                                                uploadItem.Method = "PUT";
                                                uploadItem.HttpHeaders.Add(new ImageUploadHeader("x-iq-etag-orig", originalMd5Hash));
                                                uploadItem.HttpHeaders.Add(new ImageUploadHeader("x-iq-user", NordaTiaUser));
                                                uploadFileDef.images.Add(uploadItem);

                                                logger.Info("writting temp upload file to disk");
                                                uploadJob.ImageCount = uploadFileDef.images.Count();
                                                _flowMasterDataContext.RefreshOrderUploadHistoryList();
                                                _flowProject.UpdateGalleryCounts();
                                                var ser = new XmlSerializer(typeof(ImageUploadJob));
                                                string fileName = Path.Combine(jobFileDir, "JobInfoTemp.xml");
                                                // The temp job file is deleted and written again
                                                // after every image. It always lists every item
                                                // queued so far, even if a later image makes Begin
                                                // return false.
                                                if (File.Exists(fileName))
                                                {
                                                    File.Delete(fileName);
                                                }

                                                using (StreamWriter writer = new StreamWriter(fileName))
                                                {
                                                    ser.Serialize(writer, uploadFileDef);
                                                }

                                                logger.Info("about to update ExistInOnlineGallery and FlagForMerge Flags");
                                                _flowProject.UploadedImage(si);
                                            }
                                            else
                                            {
                                                // In the direct-upload branch, any status other than
                                                // 200 throws. The catch then counts the attempt and
                                                // waits before the next one.
                                                var putRespPrimaryUpload = UploadImage(subfileTokenReq,
                                                    NordaTiaUser, NordaTiaPass, si.Orientation, bmp, 
                                                    (isGreenScreen == true && !string.IsNullOrEmpty(si.GreenScreenSettings)));
                                                if (putRespPrimaryUpload != HttpStatusCode.OK)
                                                {
                                                    trySlower = true;
                                                    throw new Exception("FAILED TO UPLOAD IMAGE full size");
                                                }

                                                if (!trySlower)
                                                {
                                                    _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                                                    {
                                                        si.ExistsInOnlineGallery = true;
                                                        sub.FlagForMerge = true;
                                                    }));

                                                }
                                            }

                                            tryCount = tryCountMax + 1;
                                        }
                                        catch (Exception e)
                                        {
                                            logger.ErrorException("Exception occured while trying to upload image.", e);

                                            // After the fifth failure Begin returns false.
                                            // JobInfo.xml is then never written, and only
                                            // JobInfoTemp.xml lists the images queued before this
                                            // one.
                                            if (tryCount == tryCountMax)
                                            {
                                                bmp.Dispose();
                                                NotificationInfo.Update(currentCount.ToString() + " out of " + newImageCount.ToString() + " FAILED TO UPLOAD IMAGE");
                                                logger.Error("Failed to upload image, giving up after " + tryCount + " trys : " + safeFileName);

                                                NotificationInfo.ShowDoneButton();
                                                return false;
                                            }

                                            // A 3-second pause separates attempts, so a failing
                                            // image costs at most four pauses (12 seconds) plus
                                            // the time each attempt takes.
                                            System.Threading.Thread.Sleep(3000);
                                            NotificationInfo.Update(currentCount.ToString() + " out of " + newImageCount.ToString() + " Failed to upload image, trying again (" + tryCount + "): " + safeFileName);
                                            logger.Info("Failed to upload image, trying again (" + tryCount + "): " + safeFileName);
                                        }
                                    }

                                    NotificationInfo.Update(currentCount.ToString() + " out of " + newImageCount.ToString() + " Dispose of Image from memory: " + safeFileName);
                                    bmp.Dispose();


                                    NotificationInfo.Update(currentCount.ToString() + " out of " + newImageCount.ToString() + " Update Gallery Counts: " + safeFileName);
                                }
                            }
                        }
                    }
                    if (somethingExisted)
                        gIndex++;

                    NotificationInfo.Update(currentCount.ToString() + " out of " + newImageCount.ToString() + " Submit Changes: ");
                    // Changes are saved after each subject, on the dispatcher. Flags set for
                    // earlier subjects persist even if a later image fails.
                    _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        logger.Info("About to submit changes after preparing images for upload");
                        _flowProject.FlowProjectDataContext.SubmitChanges();
                        logger.Info("done with submit changes");
                    }));
                }
            }

            if (NotificationInfo != null) NotificationInfo.Update("Submitting Gallery Definition");

            _projectGallery.LastModifyDate = DateTime.Now;
            _flowMasterDataContext.SubmitChanges();
            if (doOnlineImageUpload)
            {
                // The image count saved on the history row equals the number of queue items
                // written in this run.
                uploadJob.ImageCount = uploadFileDef.images.Count();
                _flowMasterDataContext.SubmitChanges();
                _flowMasterDataContext.RefreshOrderUploadHistoryList();
                _flowProject.UpdateGalleryCounts();

                // JobInfo.xml is written only after every subject finished. Deleting the temp file
                // ignores failures, so a leftover JobInfoTemp.xml can remain beside it.
                var finaljobFileName = Path.Combine(jobFileDir, "JobInfo.xml");
                var ser = new XmlSerializer(typeof(ImageUploadJob));
                using (StreamWriter writer = new StreamWriter(finaljobFileName))
                {
                    ser.Serialize(writer, uploadFileDef);
                }
                try
                {
                    File.Delete(Path.Combine(jobFileDir, "JobInfoTemp.xml"));
                }
                catch (Exception)
                {
                }
            }

            

            if (!newGallery && NotificationInfo != null)
            {
                NotificationInfo.Update("Done Publishing Gallery");
                NotificationInfo.Complete("Done Publishing Gallery");
            }

            _flowProject.UpdateGalleryCounts();

            if (newGallery)
            {
                NotificationInfo.Update("Done Creating Gallery");
                return true;
            }
            else
            {
                // Files collected in missingFiles are listed one per line in a modal dialog before
                // completion is reported.
                if (missingFiles.Count > 0)
                {
                    string missing = "";
                    foreach (string ms in missingFiles)
                    {
                        missing += ms + "\n";
                    }

                    _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                        {
                            FlowMessageBox fmb = new FlowMessageBox("Missing Images",
                                "This Gallery Has Missing Images: .\n\n" + missing);
                            fmb.CancelButtonVisible = false;
                            fmb.ShowDialog();
                        }
                    ));
                }

                if (NotificationInfo != null)
                {
                    NotificationInfo.Complete("Done Publishing Gallery");
                }

                return false;
            }
        }

        /// <summary>
        /// Loads the catalog dump with the catalog credentials and copies server ids onto local
        /// products. It matches each server product to a product in the first local catalog by name
        /// equal to Label and internalLabID equal to ResourceURL, then sets tempItemID and
        /// catalogItemRef on that object for later steps in this run.
        /// </summary>
        private void UpdateLocalProductsWithIQID(string labCatalogURL)
        {
            var jprod = GetJson(labCatalogURL, "CATALOG_USER", "CATALOG_PASSWORD", "");
            // A failed fetch, which GetJson reports as null after five tries, or a literal "null"
            // body leaves all local ids as they were.
            if (jprod == null || jprod == "null")
                return;
            
            var product = new JsonParser(new StringReader(jprod), true).ParseObject();

            var jprod1234 = new JsonWriter();
            product.Write(jprod1234);
            var cleanjsons = jprod1234.ToString().Replace("\\/", "/");
            File.WriteAllText(Path.Combine(Flow.Lib.FlowContext.FlowTempDirPath, _projectGallery.EventID + "_IQLabProducts.txt"), cleanjsons);
         

            if (!product.ContainsKey("productGroups"))
                return;

            foreach (var productGroup in (JsonArray)product["productGroups"])
            {
                var pg = (JsonObject)productGroup;
                if (pg.ContainsKey("products"))
                {
                    foreach (var prod in (JsonArray)pg["products"])
                    {
                    
                        var p = (JsonObject)prod;

                        // Each product must carry a numeric id and string name, internalLabID and
                        // resource. A missing or differently typed field makes a cast fail and
                        // ends the refresh with an exception.
                        int tempid = Convert.ToInt32(((JsonNumber)p["id"]).Value);
                        string name = ((JsonString)p["name"]).Value;
                        string intLabID = ((JsonString)p["internalLabID"]).Value;
                        string resource = ((JsonString)p["resource"]).Value;
                        
                        // Only the first catalog in NordaTiaCatalogList is searched. For example,
                        // a server product named "8x10" with internalLabID "P810" updates the
                        // local product labelled "8x10" whose ResourceURL is "P810", and unmatched
                        // server products are ignored.
                        var ourprod = _flowMasterDataContext.NordaTiaCatalogList[0].NordaTiaProductGroups
                            .SelectMany(group => group.NordaTiaProducts)
                            .FirstOrDefault(iqp => iqp.Label == name && iqp.ResourceURL == intLabID);

                        if (ourprod != null)
                        {
                            ourprod.tempItemID = tempid;
                            ourprod.catalogItemRef = resource;
                        }
                    
                    }
                }
            }


        }

        /// <summary>
        /// Handles the server error that reports missing gallery images. It flags each named image
        /// for upload again and returns true after showing its own dialog, or returns false for any
        /// other error so the caller shows its generic dialog.
        /// </summary>
        private bool checkAndRepairMissingImages(string message)
        {
            if (message.Contains("Some of the images that should be included as part of the gallery are missing"))
            {
                // The text after the first "customMessage" has angle brackets, quotes, slashes,
                // backslashes and square brackets stripped. For example, a tail of "[a.jpg,b.jpg]"
                // becomes "a.jpg,b.jpg". Spaces are kept, so the split names are not trimmed.
                var missingImageFileNames = message.Split(new string[] { "customMessage" }, StringSplitOptions.None)[1].Replace("<", "").Replace(">", "").Replace("\"", "").Replace("\\", "").Replace("/", "").Replace("[", "").Replace("]", "");
                logger.Error("Missing Image: " + missingImageFileNames);

                int countFlagged = 0;
                int countFound = 0;
                foreach (string fileName in missingImageFileNames.Split(','))
                {
                    logger.Info("fixing a file: " + fileName);
                    countFound++;
                    // Invoke is synchronous, so both counters are final by the time the summary
                    // dialog reads them.
                    _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                        {
                            // A name matches exactly, or case-insensitively after ".png" becomes
                            // ".JPG". This matches green-screen uploads named "a.png" back to the
                            // local "A.jpg".
                            var trueImage =
                                _flowProject.FlowProjectDataContext.SubjectImages.FirstOrDefault(
                                    si =>
                                        si.ImageFileName == fileName ||
                                        si.ImageFileName.ToLower() ==
                                        fileName.Replace(".png", ".JPG").ToLower());

                            if (trueImage != null)
                            {
                                countFlagged++;
                                trueImage.ExistsInOnlineGallery = false;
                                trueImage.Subject.FlagForMerge = true;
                            }
                        }
                    ));
                    logger.Info("fixed a file: " + fileName);
                }
                // The gallery counts are refreshed and the flags saved before the dialog tells the
                // user how many of the named images were found, for example "2 out of 3".
                _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    _flowProject.UpdateGalleryCounts();
                    _flowProject.FlowProjectDataContext.SubmitChanges();
                    FlowMessageBox fmb = new FlowMessageBox("Failed To Upload",
                        "This Gallery contained missing images.\n" + countFlagged.ToString() + " out of " + countFound.ToString() + " Images have been flagged for upload again\n\nPlease re-upload this gallery");
                    fmb.CancelButtonVisible = false;
                    fmb.ShowDialog();
                }));
                return true;
            }
            return false;
        }

        #region :.Private.:
        /// <summary>
        /// Sends a GET with basic credentials and x-iq headers and returns the body. Each attempt
        /// may take up to 15 seconds. A WebException triggers another try, up to five in all, after
        /// which null is returned; other exception types propagate.
        /// </summary>
        private string GetJson(string uri, string custId, string custPw, string postData)
        {
            logger.Info("l " + uri);
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(custId, custPw);
            request.Headers.Add("x-iq-token", "YOUR_IQ_TOKEN");
            request.Headers.Add("x-iq-user", custId);
            request.Timeout = 15000;
            request.Method = "GET";
            int tryCounter = 0;
            while (tryCounter < 5)
            {
                try
                {
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader sr = new StreamReader(response.GetResponseStream());
                    string json = sr.ReadToEnd();
                    sr.Close();
                    response.Close();
                    return json;
                }
                catch (WebException)
                {
                    tryCounter = tryCounter + 1;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends postData as a JSON POST with the publish action header and returns the response
        /// body as text.
        /// </summary>
        private string RequestImageToken(string uri, string custId, string custPw, string postData)
        {
            logger.Info("m " + uri);
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(custId, custPw);
            request.Headers.Add("x-iq-token", "YOUR_IQ_TOKEN");
            request.Headers.Add("x-iq-user", custId);
            request.Headers.Add("x-iq-action", "publish");
            request.Timeout = 20000;
            request.Method = "POST";
            request.ContentType = "application/json";
            // ContentLength uses the character count. The ASCII writer emits one byte per
            // character, replacing any non-ASCII character with '?', so the byte count stays
            // equal.
            request.ContentLength = postData.Length;

            var streamWriter = new StreamWriter(request.GetRequestStream(), Encoding.ASCII);
            streamWriter.Write(postData);
            streamWriter.Close();
            HttpWebResponse response = null;
            int tryCounter = 0;
            // GetResponse is tried up to 21 times with a 5-second wait between attempts, so waits
            // alone total up to 100 seconds. The 21st WebException is rethrown to the caller.
            while (tryCounter < 21)
            {
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException we)
                {
                    tryCounter = tryCounter + 1;
                    if (tryCounter == 21)
                    {
                        throw we;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(5000);
                        continue;
                    }
                }

                break;
            }
            StreamReader sr = new StreamReader(response.GetResponseStream());
            string html = sr.ReadToEnd();
            sr.Close();
            response.Close();
            return html;
        }

        /// <summary>
        /// Hashes the given image, resizes it to the requested size, encodes it and sends a PUT
        /// with both hashes as headers. The rotation argument is not applied. The response status
        /// is returned, and a failed request throws.
        /// </summary>
        private HttpStatusCode UploadImage(JsonObject rootObject, string username, string password, int rotation, Image origBmp, bool isGreenScreen)
        {
            var uploadUrl = ((JsonString)rootObject["uploadUrl"]).ToString();
            logger.Info("uploading to this url: " + uploadUrl);
            // The image size defaults to 3200 when the request object has no size. Begin always
            // adds one.
            int igSize = 3200;
            if (rootObject.ContainsKey("size"))
            {
                igSize = (int) (JsonNumber) rootObject["size"];
            }

            string inpOrigMd5Hash;
            using (var md5 = MD5.Create())
            {
                using (var memoryStream = new MemoryStream())
                {
                    // The original hash covers a BMP encoding of the in-memory image, not any file
                    // on disk.
                    origBmp.Save(memoryStream, ImageFormat.Bmp);
                    memoryStream.Position = 0;
                    byte[] byteArray = memoryStream.ToArray();
                    inpOrigMd5Hash = BitConverter.ToString(md5.ComputeHash(byteArray)).Replace("-", "").ToLower();
                }
            }
            Image imageFromPath = Flow.Controller.OnlineOrdering.OnlineApiHelpers.resizeImage(origBmp, igSize);

            var ms = new MemoryStream();
            if (isGreenScreen)
                imageFromPath.Save(ms, ImageFormat.Png);
            else
                imageFromPath.Save(ms, ImageFormat.Jpeg);

            // Save leaves the stream positioned at its end. ReadToEnd rewinds to the start, copies
            // every byte and restores the position, so imageData holds the whole encoded image.
            byte[] imageData = ReadToEnd(ms);
            string imgMd5Hash;
            using (var md5 = MD5.Create())
            {
                imgMd5Hash = BitConverter.ToString(md5.ComputeHash(imageData)).Replace("-", "").ToLower();
            }

            // have to craft this manually
            var request = (HttpWebRequest)WebRequest.Create(uploadUrl);
            var creds = new NetworkCredential(username, password);
            request.Credentials = creds;
            request.Headers.Add("x-iq-etag", imgMd5Hash);
            request.Headers.Add("x-iq-etag-orig", inpOrigMd5Hash);
            if (isGreenScreen)
                request.ContentType = "image/png";
            else
                request.ContentType = "image/jpg";
            request.Headers.Add("x-iq-user", username);
            // The timeout is 300000 ms, which is five minutes, for the full-size PUT.
            request.Timeout = 300000;
            request.Method = "PUT";
            string updateMsg = NotificationInfo.Message;

            // The stream length equals imageData's length, so the declared ContentLength matches
            // the bytes written.
            request.ContentLength = ms.Length;

            Stream requestStream = request.GetRequestStream();
            requestStream.Write(imageData, 0, (int)ms.Length);
            requestStream.Flush();

            HttpWebResponse response;
            try
            {
                NotificationInfo.Update(updateMsg + " getting response");
                response = (HttpWebResponse) request.GetResponse();
            }
            catch (Exception e)
            {
                throw e;
            }



            logger.Info("image upload response status: " + response.StatusCode.ToString() + " - " + response.StatusDescription);
            StreamReader sr = new StreamReader(response.GetResponseStream());
            var responseText = sr.ReadToEnd();
            logger.Info("image upload response text: " + responseText);
            sr.Close();
            imageFromPath.Dispose();
            var statusCode = response.StatusCode;
            response.Close();
            return statusCode;


        }

        /// <summary>
        /// This variant resizes an image file from disk and applies the rotation before encoding,
        /// then PUTs it to the upload URL with both hashes as headers.
        /// </summary>
        private HttpStatusCode UploadImage(JsonObject rootObject, string pathToImage, string username,
            string password, int rotation, string actionHeader)
        {
            var uploadUrl = ((JsonString) rootObject["uploadUrl"]).ToString();

            int igSize = 1200;
            if (rootObject.ContainsKey("size"))
            {
                igSize = (int) (JsonNumber) rootObject["size"];
            }


            string inpOrigMd5Hash;
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(pathToImage))
                {
                    // Here the original hash covers the file's raw bytes, unlike the other
                    // overload, which hashes a BMP encoding.
                    inpOrigMd5Hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                }
            }

            Image imageFromPath = Flow.Controller.OnlineOrdering.OnlineApiHelpers.resizeImage(new Bitmap(pathToImage), igSize);

            // Only 90, 180 and 270 rotate the image. Any other value, including negative angles,
            // leaves it unchanged.
            if (rotation == 90)
                imageFromPath.RotateFlip(RotateFlipType.Rotate90FlipNone);
            else if (rotation == 180)
                imageFromPath.RotateFlip(RotateFlipType.Rotate180FlipNone);
            else if (rotation == 270)
                imageFromPath.RotateFlip(RotateFlipType.Rotate270FlipNone);
            var ms = new MemoryStream();
            if (pathToImage.ToLower().EndsWith(".png"))
            {
                imageFromPath.Save(ms, ImageFormat.Png);
            }
            else
            {
                imageFromPath.Save(ms, ImageFormat.Jpeg);
            }

            byte[] imageData = ReadToEnd(ms);
            string imgMd5Hash;
            using (var md5 = MD5.Create()) {
                imgMd5Hash = BitConverter.ToString(md5.ComputeHash(imageData)).Replace("-", "").ToLower();
            }

            {
                logger.Info("n " + uploadUrl);
                var request = (HttpWebRequest)WebRequest.Create(uploadUrl);
                request.KeepAlive = false;

                var creds = new NetworkCredential(username, password);
                request.Credentials = creds;
                request.Headers.Add("x-iq-etag", imgMd5Hash);
                request.Headers.Add("x-iq-etag-orig", inpOrigMd5Hash);
                // The content type is image/jpg even when a .png path was encoded as PNG just
                // above.
                request.ContentType = "image/jpg";
                request.Headers.Add("x-iq-user", username);
                request.Timeout = 60000;
                request.Method = "PUT";
                request.ContentLength = ms.Length;

                Stream requestStream = request.GetRequestStream();
                requestStream.Write(imageData, 0, (int) ms.Length);
                requestStream.Flush();


                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse) request.GetResponse();
                }
                catch (Exception e)
                {
                    throw e;
                }

                StreamReader sr = new StreamReader(response.GetResponseStream());
                sr.ReadToEnd();
                sr.Close();
                var statusCode = response.StatusCode;
                response.Close();
                imageFromPath.Dispose();
                return statusCode;
            }
        }

        /// <summary>
        /// Builds a price sheet with one "Packages" category from the local catalog. It reuses ids,
        /// images and category settings found in existingPSJson. Any exception inside the main
        /// block is logged and turns into a null result, which Begin treats as a build failure.
        /// </summary>
        private JsonObject GenerateGalleryPriceSheetJson(string pricesheetID, int ProductCatID, 
            bool isGreenScreen, JsonArray backgroundSets, string DigitalDownloadBaseRef)
        {
            logger.Info("Begin Generate Pricesheet");
            var totalPriceSheet = new JsonObject();

            totalPriceSheet.Add("backgroundSets", backgroundSets);

            var json_categories = new JsonArray();
            totalPriceSheet.Add("categories", json_categories);

            // An empty id sends 0, which Begin's create path uses. A non-numeric id throws here,
            // outside the try block.
            if (String.IsNullOrEmpty(pricesheetID))
                totalPriceSheet.Add("id", 0);
            else
                totalPriceSheet.Add("id", Convert.ToInt32(pricesheetID));

            totalPriceSheet.Add("name", _flowProject.FlowCatalog.FlowCatalogDesc);
            // lastModified uses the local clock in "yyyy-MM-dd HH:mm:ss" form.
            totalPriceSheet.Add("lastModified", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            totalPriceSheet.Add("version", 2);


            try
            {
                var category = new JsonObject();
                json_categories.Add(category);
                category.Add("name", "Packages");
                category.Add("selectionType", "none");
                category.Add("oID", Guid.NewGuid().ToString());
                var categoriesArray = new JsonArray();

                logger.Info("Pricesheet - Found " + _flowProject.FlowCatalog.ProductPackages.Count() + " Packages");
                // "required" and "minOrderAmount" are copied from every server category whose
                // values are not arrays. Later categories overwrite earlier ones, so the last
                // category carrying a key decides its value.
                if (existingPSJson != null)
                {
                    foreach (JsonObject jobj in ((JsonArray) existingPSJson["categories"]))
                    {
                        if (jobj.ContainsKey("required"))
                        {
                            if (jobj["required"].JsonTypeCode != JsonTypeCode.Array)
                            {
                                category.Remove("required");
                                category.Add("required",jobj["required"]);
                            }
                        }

                        if (jobj.ContainsKey("minOrderAmount"))
                        {
                            if (jobj["minOrderAmount"].JsonTypeCode != JsonTypeCode.Array)
                            {
                                category.Remove("minOrderAmount");
                                category.Add("minOrderAmount", (JsonNumber) jobj["minOrderAmount"]);
                            }
                        }
                    }
                }

                foreach (ProductPackage productPackage in _flowProject.FlowCatalog.ProductPackages)
                {
                    // A package is included only if it has compositions or a non-empty
                    // DigitalDownload, and it also must be shown in the online price sheet.
                    if (productPackage.ProductPackageCompositions.Count != 0 || !string.IsNullOrEmpty(productPackage.DigitalDownload))
                    {
                        logger.Info("Pricesheet - Adding Package: " + productPackage.ProductPackageDesc);
                        if (!productPackage.ShowInOnlinePricesheet)
                        {
                            logger.Info("Pricesheet - Adding Package: " + productPackage.ProductPackageDesc+ "DO NOT SHOW IN PRICESHEET");
                            continue;
                        }
                            
                        JsonObject existingPackageInGallery = null;

                        // A server product matches by refID equal to the local package id or by
                        // equal description. The break only leaves the inner loop, so a match in a
                        // later category replaces an earlier one.
                        if (existingPSJson != null)
                        {
                            foreach (JsonObject p in (JsonArray)existingPSJson["categories"])
                            {
                                foreach (JsonObject product in (JsonArray)p["products"])
                                {
                                    var existingRef = product["refID"] as JsonString;
                                    if (existingRef == productPackage.ProductPackageID.ToString() || (product["description"] as JsonString) == productPackage.ProductPackageDesc)
                                    {
                                        existingPackageInGallery = product;
                                        break;
                                    }
                                }
                            }
                        }

                        var package = new JsonObject();
                        logger.Info("Pricesheet - " + productPackage.ProductPackageDesc + " : starting package");
                        package.Add("description", productPackage.ProductPackageDesc);
                        package.Add("type", "package");

                        // A matched package keeps its server id and productImage. An unmatched one
                        // gets id 0 and a JSON null image.
                        if (existingPackageInGallery != null && existingPackageInGallery["id"] != null)
                        {
                            package.Add("id", existingPackageInGallery["id"]);
                        }
                        else
                        {
                            package.Add("id", 0);
                        }
                        
                        package.Add("price", (double) productPackage.Price);
                        logger.Info("Pricesheet - " + productPackage.ProductPackageDesc + " : look for existing product image");
                        if (existingPackageInGallery != null && existingPackageInGallery.ContainsKey("productImage") && existingPackageInGallery["productImage"] != null)
                        {
                            package.Add("productImage", existingPackageInGallery["productImage"]);
                        }
                        else
                        {
                            package.Add("productImage", JsonNull.Null);
                        }
                        logger.Info("Pricesheet - " + productPackage.ProductPackageDesc + " : setting refID");
                        package.Add("refID", productPackage.ProductPackageID.ToString());


                        package.Add("name", productPackage.ProductPackageDesc);
                        // OneImagePerPackage must have a value. Reading Value on a null throws,
                        // and the surrounding catch then returns null, which stops the publish.
                        if (_projectGallery.OneImagePerPackage.Value == true)
                        {
                            package.Add("allowAdditionalImages", false);
                            package.Add("includedImages", 1);
                        }
                        else
                        {
                            package.Add("allowAdditionalImages", true);
                            package.Add("includedImages", 1);
                        }
                        package.Add("multiImageSurcharge", (double) 0);
                        package.Add("multiImageSurchargeType", "noSurcharge");
                        var opts = new JsonArray();
                        package.Add("optionGroups", opts);

                        // this array will hold all of our products in the order from list
                        var products = new JsonArray();
                        // "None" counts as no download. A package with only a download and no
                        // compositions still gets a package entry holding just the download
                        // product.
                        if (productPackage.DigitalDownload != null && productPackage.DigitalDownload != "None" && productPackage.DigitalDownload.Length > 0)
                        {
                            logger.Info("Pricesheet - " + productPackage.ProductPackageDesc + " : adding digital download");
                            var prodDlImgDownload = new JsonObject();
                            products.Add(prodDlImgDownload);
                            prodDlImgDownload.Add("type", "imageDownload");
                            prodDlImgDownload.Add("id", 0);
                            prodDlImgDownload.Add("price", 0);
                            prodDlImgDownload.Add("productImage", JsonNull.Null);
                            prodDlImgDownload.Add("description",
                                "Image Download (" + productPackage.DigitalDownload + ")");
                            prodDlImgDownload.Add("name",
                                "Image Download (" + productPackage.DigitalDownload + ")");
                            var prodDlImgDownloadOptionGroups = new JsonArray();
                            prodDlImgDownload.Add("optionGroups", prodDlImgDownloadOptionGroups);
                            prodDlImgDownload.Add("packageUnits", 0);
                            prodDlImgDownload.Add("minImages", 1);
                            prodDlImgDownload.Add("maxImages", 1);
                            // Values are tested by prefix in the order 400, 800, 1200. For
                            // example, "800px" gets iqID 102, size "800" and catalogItemRef ending
                            // in "102". A value matching none of the prefixes gets no iqID, size,
                            // refID or catalogItemRef keys.
                            if (productPackage.DigitalDownload.StartsWith("400"))
                            {
                                prodDlImgDownload.Add("iqID", 101);
                                prodDlImgDownload.Add("size", "400");
                                prodDlImgDownload.Add("refID", "101");
                                prodDlImgDownload.Add("catalogItemRef", DigitalDownloadBaseRef + "101");
                            }
                            else if (productPackage.DigitalDownload.StartsWith("800"))
                            {
                                prodDlImgDownload.Add("iqID", 102);
                                prodDlImgDownload.Add("size", "800");
                                prodDlImgDownload.Add("refID", "102");
                                prodDlImgDownload.Add("catalogItemRef", DigitalDownloadBaseRef + "102");
                            }
                            else if (productPackage.DigitalDownload.StartsWith("1200"))
                            {
                                prodDlImgDownload.Add("iqID", 103);
                                prodDlImgDownload.Add("size", "1200");
                                prodDlImgDownload.Add("refID", "103");
                                prodDlImgDownload.Add("catalogItemRef", DigitalDownloadBaseRef + "103");
                            }
                            prodDlImgDownload.Add("iqPrice", 1);
                            prodDlImgDownload.Add("fullResolution", false);
                            prodDlImgDownload.Add("downloadType", "single");
                            prodDlImgDownload.Add("isCustomizable", false);
                        }

                        foreach (ProductPackageComposition composition in productPackage.ProductPackageCompositions)
                        {
                            logger.Info("Pricesheet - " + productPackage.ProductPackageDesc + " : adding product");
                            NordaTiaProduct catalogItem = composition.NordaTiaProduct;

                            logger.Info("Pricesheet - " + composition.NordaTiaProduct.Label + " : checking for existing product images");
                            JsonObject existingProductInCatalog = null;
                            // Exceptions raised while matching are ignored, such as an existing
                            // package without a "products" array. In that case the product is
                            // built without reused images.
                            try
                            {
                                if (existingPackageInGallery != null)
                                {
                                    foreach (
                                        JsonObject prod in (JsonArray) existingPackageInGallery["products"])
                                    {
                                        var existingRef = prod["refID"] as JsonString;

                                        // An existing product is reused only when both its refID
                                        // equals the local primary key and its description equals
                                        // the composition label.
                                        if (existingRef == catalogItem.PrimaryKey.ToString() &&
                                            (prod["description"] as JsonString) ==
                                            composition.DisplayLabel)
                                        {
                                            existingProductInCatalog = prod;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }

                            logger.Info("Pricesheet - " + composition.NordaTiaProduct.Label + " : create actual product object");
                            var prodObj = new JsonObject();
                            products.Add(prodObj);
                            // A null product type is sent as "product". Any other type string is
                            // sent unchanged.
                            if (composition.NordaTiaProduct.Type == null)
                                prodObj.Add("type", "product");
                            else
                            {
                                prodObj.Add("type", composition.NordaTiaProduct.Type);
                            }
                            // PUD and SYDEVEX setups send the service-assigned tempItemID and
                            // catalogItemRef set by UpdateLocalProductsWithIQID. Other setups send
                            // the local primary key and ResourceURL.
                            if (_flowMasterDataContext.IsPUDConfiguration || _flowMasterDataContext.IsSYDEVEXConfiguration)
                            {
                                /* It means we use the IQ Tempassigned ids */
                                prodObj.Add("refID", catalogItem.tempItemID.ToString());
                            }
                            else
                            {
                                prodObj.Add("refID", catalogItem.PrimaryKey.ToString());
                            }

                            prodObj.Add("description", composition.DisplayLabel);
                            // The name adds the quantity to the label. For example, label "8x10"
                            // with quantity 2 gives "8x10 x 2".
                            prodObj.Add("name",
                                composition.DisplayLabel + " x " + composition.Quantity.ToString());
                            prodObj.Add("requiresGroupImage", false);
                            if (existingProductInCatalog != null &&
                                existingProductInCatalog["displayImage"] != null)
                            {
                                prodObj.Add("displayImage", existingProductInCatalog["displayImage"]);
                            }
                            else
                            {
                                prodObj.Add("displayImage", JsonNull.Null);
                            }

                            if (existingProductInCatalog != null &&
                                existingProductInCatalog["displayImageURL"] != null)
                            {
                                prodObj.Add("displayImageURL", existingProductInCatalog["displayImageURL"]);
                            }
                            else
                            {
                                prodObj.Add("displayImageURL", JsonNull.Null);
                            }

                            logger.Info("Pricesheet - " + composition.NordaTiaProduct.Label + " : adding product Options");
                            var prodOpts = new JsonArray();
                            prodObj.Add("optionGroups", prodOpts);

                            if (_flowMasterDataContext.IsPUDConfiguration ||
                                _flowMasterDataContext.IsSYDEVEXConfiguration)
                            {
                                /* It means we use the IQ Tempassigned ids */
                                prodObj.Add("catalogItemRef", catalogItem.catalogItemRef);
                            }
                            else
                            {
                                prodObj.Add("catalogItemRef", catalogItem.ResourceURL);
                            }
                        }

                        logger.Info("Pricesheet - " + productPackage.ProductPackageDesc + " : adding product list to package");
                        package.Add("products", products);

                        //now we have to add the package to the list of packages.
                        logger.Info("Pricesheet - " + productPackage.ProductPackageDesc + " : adding package to the list of packages");
                        categoriesArray.Add(package);
                    }
                }

                logger.Info("Pricesheet - adding list of packages to the main product node");
                category.Add("products", categoriesArray);
            }
            catch (Exception ex)
            {
                // An exception anywhere in package building drops the whole sheet. The logged
                // message is the only record of which package caused it.
                var ser = ex.Message;
                logger.Error("Pricesheet - ERROR - " + ser);
                return null;
            }

            return totalPriceSheet;
        }

        /// <summary>
        /// Builds the gallery JSON from _projectGallery and the given subjects. It copies selected
        /// settings from existingGalleryJson (the parameter, which hides the field of the same
        /// name), sends server subject ids found in GallerySubjectIDs, and lists each subject's
        /// image names that exist on disk.
        /// </summary>
        public JsonObject GenerateGalleryJson(string eventID, JsonObject galleryPricesheet, bool isGreenScreen, bool isNewGallery,
            List<Subject> CurrentSubjectBatch, JsonNumber existingGalleryCode, JsonNumber marketingCampaignId,
            List<KeyValuePair<String, String>> GallerySubjectIDs, JsonObject existingGalleryJson)
        {
            // First throws InvalidOperationException when no organization matches the project's
            // StudioID.
            var OrgName = _flowMasterDataContext.Organizations.First(o => o.OrganizationID == _flowProject.StudioID)
                .OrganizationName;

            var gallery = new JsonObject();
            gallery.Add("numYearbookSelection", this.allowableYearbookSelections);
            gallery.Add("galleryType", "subject");
            gallery.Add("galleryStatus", "active");
            gallery.Add("title", _projectGallery.GalleryName);
            gallery.Add("hidden", false);

			// A missing event date is sent as today's local date in "yyyy-MM-dd" form.
			if (_projectGallery.EventDate == null)
                gallery.Add("eventDate", DateTime.Now.ToString("yyyy-MM-dd"));
            else
                gallery.Add("eventDate", _projectGallery.EventDate.Value.ToString("yyyy-MM-dd"));
                
			// The expiration date only goes to the log. No expiration key is added to the gallery
			// body.
			if(_projectGallery.ExpirationDate == null) {
                logger.Info("would have put null for expiration date");
            } else {
                logger.Info("would have put '" + _projectGallery.ExpirationDate.Value.ToString("yyyy-MM-dd") + "' for expiration date");
            }

            gallery.Add("keyword", _projectGallery.Keyword);
            gallery.Add("password", _projectGallery.GalleryPassword);


            if (existingGalleryCode != null && existingGalleryCode.Value > 0)
            {
                gallery.Add("id", existingGalleryCode);
            }

            if (marketingCampaignId != null && marketingCampaignId.Value > 0)
            {
                gallery.Add("marketingCampaign", marketingCampaignId);
            }

            gallery.Add("isGreenScreen", isGreenScreen);
            gallery.Add("isPreOrder", false);
            gallery.Add("priceSheetID", _projectGallery.PricesheetID);
            // For customer "C1" and price sheet "15", this writes "customer/C1/pricesheet/15".
            // Begin reads the same path form back, taking the last segment as the id.
            gallery.Add("priceSheet",
                "customer/" + _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerID +
                "/pricesheet/" + _projectGallery.PricesheetID);

            if (existingGalleryJson != null && existingGalleryJson.Count > 0)
            {
                if (existingGalleryJson.ContainsKey("welcomeMessage"))
                    gallery.Add("welcomeMessage", existingGalleryJson["welcomeMessage"]);
            }

            if (existingGalleryJson != null && existingGalleryJson.Count > 0)
            {
                if (existingGalleryJson.ContainsKey("welcomeImage"))
                    gallery.Add("welcomeImage", existingGalleryJson["welcomeImage"]);
            }

            // The jobType is copied from the existing gallery when present, otherwise
            // "underclass_fall" is sent.
            if (existingGalleryJson != null && existingGalleryJson.Count > 0 &&
                existingGalleryJson.ContainsKey("jobType"))
                gallery.Add("jobType", existingGalleryJson["jobType"]);
            else
                gallery.Add("jobType", "underclass_fall");

            
            // galleryConfig and discounts are copied only when present and not JSON null.
            // Otherwise the keys are omitted.
            if (existingGalleryJson != null && existingGalleryJson.Count > 0 && existingGalleryJson.ContainsKey("galleryConfig") && existingGalleryJson["galleryConfig"].GetType() != typeof(JsonNull))
                gallery.Add("galleryConfig", existingGalleryJson["galleryConfig"]);
            if (existingGalleryJson != null && existingGalleryJson.Count > 0 && existingGalleryJson.ContainsKey("discounts") && existingGalleryJson["discounts"].GetType() != typeof(JsonNull))
                gallery.Add("discounts", existingGalleryJson["discounts"]);
            
        // groups addition
            gallery.Add("groups", new JsonArray());

            var angeljsonstore4 = new JsonArray();

            foreach (Subject sub in CurrentSubjectBatch)
            {
                SubjectImage yearbookPoseOne = null;
                SubjectImage yearbookPoseTwo = null;
    
                // An image counts as yearbook pose 1 when any of its assigned image types has the
                // description "yearbook pose", compared case-insensitively. The first such image
                // in SubjectImages is used, and pose 2 works the same with "yearbook pose 2".
                if (
                    sub.SubjectImages.Any(
                        si =>
                            si.SubjectImageTypeList.Any(
                                sit => sit.ProjectImageType.ImageTypeDesc.ToLower() == "yearbook pose" && sit.IsAssigned)))
                    yearbookPoseOne =
                        sub.SubjectImages.First(
                            si =>
                                si.SubjectImageTypeList.Any(
                                    sit =>
                                        sit.ProjectImageType.ImageTypeDesc.ToLower() == "yearbook pose" &&
                                        sit.IsAssigned));
                if (
                    sub.SubjectImages.Any(
                        si =>
                            si.SubjectImageTypeList.Any(
                                sit =>
                                    sit.ProjectImageType.ImageTypeDesc.ToLower() == "yearbook pose 2" &&
                                    sit.IsAssigned)))
                    yearbookPoseTwo =
                        sub.SubjectImages.First(
                            si =>
                                si.SubjectImageTypeList.Any(
                                    sit =>
                                        sit.ProjectImageType.ImageTypeDesc.ToLower() == "yearbook pose 2" &&
                                        sit.IsAssigned));

                var jsonSubject = new JsonObject();
                jsonSubject.Add("name", sub.FormalFullName);
                // The subject's data row must have "First Name" and "Last Name" columns, or the
                // indexer throws.
                jsonSubject.Add("firstName", sub.SubjectDataRow["First Name"].ToString());
                jsonSubject.Add("lastName", sub.SubjectDataRow["Last Name"].ToString());
                jsonSubject.Add("subjectID", JsonNull.Null);
                jsonSubject.Add("address", JsonNull.Null);
                jsonSubject.Add("city", JsonNull.Null);
                jsonSubject.Add("state", JsonNull.Null);
                jsonSubject.Add("zip", JsonNull.Null);
                jsonSubject.Add("phone1", JsonNull.Null);
                jsonSubject.Add("phone2", JsonNull.Null);
                jsonSubject.Add("email", JsonNull.Null);
                // Matching is by ticket code. The stored id text must parse as Int32, or
                // Int32.Parse throws and ends the build.
                if (GallerySubjectIDs.Any(kvp => kvp.Key == sub.TicketCode))
                {
                    var realCodeAndSubject = GallerySubjectIDs.FirstOrDefault(kvp => kvp.Key == sub.TicketCode);
                    // add the ID to the subject
                    jsonSubject.Add("id", Int32.Parse(realCodeAndSubject.Value));
                }
                else
                {
                    
                    jsonSubject.Add("id", JsonNull.Null);
                }

                jsonSubject.Add("notes", JsonNull.Null);
                jsonSubject.Add("organization", JsonNull.Null);
                jsonSubject.Add("refNo", JsonNull.Null);
                jsonSubject.Add("mother", JsonNull.Null);
                jsonSubject.Add("father", JsonNull.Null);
                jsonSubject.Add("year", JsonNull.Null);
                jsonSubject.Add("grade", JsonNull.Null);
                jsonSubject.Add("teacher", JsonNull.Null);
                jsonSubject.Add("homeroom", JsonNull.Null);


                jsonSubject.Add("personalization", JsonNull.Null);
                jsonSubject.Add("jerseyNumber", JsonNull.Null);
                
                if (yearbookPoseOne == null)
                    jsonSubject.Add("yearbookSelection1", JsonNull.Null);
                else
                    jsonSubject.Add("yearbookSelection1", yearbookPoseOne.ImageFileName);
                if (yearbookPoseTwo == null)
                    jsonSubject.Add("yearbookSelection2", JsonNull.Null);
                else
                    jsonSubject.Add("yearbookSelection2", yearbookPoseTwo.ImageFileName);


                // custom1 takes the Misc1 column when the table has one, otherwise the ticket
                // code, which may be null for a subject without a ticket.
                if (sub.SubjectDataRow.Table.Columns.Contains("Misc1"))
                {
                    jsonSubject.Add("custom1", sub.SubjectDataRow["Misc1"].ToString());
                }
                else
                {
                    jsonSubject.Add("custom1", sub.TicketCode);
                }

                jsonSubject.Add("custom2", JsonNull.Null);
                jsonSubject.Add("custom3", JsonNull.Null);

                // A subject without a ticket gets a new 8-character code and is flagged for merge.
                // This body still omits "code" for it, and the code is first sent on a later
                // publish.
                if (sub.TicketCode == null || sub.TicketCode.Length == 0)
                {
                    sub.TicketCode = TicketGenerator.GenerateTicketString(8);
                    sub.FlagForMerge = true;
                }
                else
                {
                    jsonSubject.Add("code", sub.TicketCode);
                }


                var jsonSubjectImages = new JsonArray();
                // Only images whose full-resolution file exists are listed. Green-screen names
                // with settings swap ".jpg" or ".JPG" for ".png", while a ".jpeg" name stays
                // unchanged.
                foreach (SubjectImage gi in sub.ImageList)
                {
                    if (File.Exists(gi.ImagePathFullRes))
                    {
                        if (isGreenScreen == true && !string.IsNullOrEmpty(gi.GreenScreenSettings))
                        {
                            jsonSubjectImages.Add(gi.ImageFileName.Replace(".jpg", ".png").Replace(".JPG", ".png"));
                        }
                        else
                        {
                            jsonSubjectImages.Add(gi.ImageFileName);
                        }
                    }
                }

                jsonSubject.Add("createDate", JsonNull.Null);
                jsonSubject.Add("lastModifiedDate", JsonNull.Null);
                jsonSubject.Add("images", jsonSubjectImages);

                angeljsonstore4.Add(jsonSubject);
            }
            
            gallery.Add("subjects", angeljsonstore4);
            return gallery;
        }


        /// <summary>
        /// Sends postData as JSON with PUT or POST and an optional x-iq-action header. It returns
        /// the Location header when present, else the request URI, and sets headers only when the
        /// request succeeds.
        /// </summary>
        public string PostPendingEvent(string uri, string username, string password, string postData, bool doPUT, out WebHeaderCollection headers, string actionHeader)
        {
            logger.Info("o " + uri);
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(username, password);
            request.Headers.Add("x-iq-token", "YOUR_IQ_TOKEN");
            request.Headers.Add("x-iq-user", username);
            if (!string.IsNullOrEmpty(actionHeader))
            {
                request.Headers.Add("x-iq-action", actionHeader);
            }
            // The timeout is 600000 ms, or ten minutes, to allow for large gallery and price sheet
            // bodies.
            request.Timeout = 60 * 1000 * 10;
            if (doPUT)
            {
                request.Method = "PUT";
            }
            else
            {
                request.Method = "POST";
            }
            request.ContentType = "application/json";
            // The length uses the character count. The ASCII writer emits one byte per character,
            // so the two stay equal.
            request.ContentLength = postData.Length;

            var streamWriter = new StreamWriter(request.GetRequestStream(), Encoding.ASCII);
            streamWriter.Write(postData);
            streamWriter.Close();
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception ex)
            {
                // A WebException becomes a plain Exception whose message is the HTTP status
                // description, then "\n\nDetails: ", then the trimmed response body.
                // checkAndRepairMissingImages searches that combined text for the missing-image
                // phrase.
                if (ex.GetType() == typeof(WebException))
                {
                    WebException we = (WebException)ex;
                    var responseBody = "";
                    if (we.Response != null)
                    {
                        using (Stream stream = we.Response.GetResponseStream())
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            responseBody = reader.ReadToEnd().Trim();
                        }
                    }
                    var statusDescription = we.Response != null ? ((HttpWebResponse)we.Response).StatusDescription : we.Message;
                    throw new Exception(statusDescription + "\n\nDetails: " + responseBody);
                }
                else if (ex.GetType() == typeof(TimeoutException))
                {

                    TimeoutException te = (TimeoutException) ex;
                    logger.Info("Hit Timeout Exception");
                   
                    throw te;
                }
                else
                {
                    throw ex;
                }
            }

            // headers is assigned only after a response arrives, so a failed call leaves the
            // caller's variable as it was.
            headers = response.Headers;

            StreamReader sr = new StreamReader(response.GetResponseStream());
            sr.ReadToEnd();
            sr.Close();
            response.Close();


            if (headers.AllKeys.Any(k => k == "Location"))
            {
                return headers["Location"];
            }

            return uri;
        }

        /// <summary>
        /// Sends a GET and returns the response body as text. Any WebException, including timeouts
        /// after 10 seconds, yields an empty string.
        /// </summary>
        public string GetInstallID(string installCodeUri, string custId, string custPw)
        {
            logger.Info("p " + installCodeUri);
            var request = (HttpWebRequest)WebRequest.Create(installCodeUri);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(custId, custPw);
            request.Headers.Add("x-iq-token", "YOUR_IQ_TOKEN");
            request.Headers.Add("x-iq-user", custId);
            request.Timeout = 10000;
            request.Method = "GET";

            HttpWebResponse response = null;

            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException)
            {
                return "";
            }

            StreamReader sr = new StreamReader(response.GetResponseStream());
            string html = sr.ReadToEnd();
            sr.Close();
            response.Close();

            return html;
        }

        /// <summary>
        /// Sends a bodiless PUT and returns the status. A WebException whose message contains "304"
        /// gives NotModified; every other WebException, a 404 included, is reported as
        /// Unauthorized.
        /// </summary>
        public HttpStatusCode PutToUri(string uri, string un, string pw)
        {
            logger.Info("q " + uri);
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(un, pw);
            request.Headers.Add("x-iq-token", "YOUR_IQ_TOKEN");
            request.Headers.Add("x-iq-user", un);
            request.Timeout = 30000;
            request.Method = "PUT";

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException we)
            {
                if (we.Message.Contains("304"))
                {
                    return HttpStatusCode.NotModified;
                }

                return HttpStatusCode.Unauthorized;
            }
            var statusCode = response.StatusCode;
            response.Close();
            return statusCode;
        }

        /// <summary>
        /// Despite its name this sends a GET. Begin treats anything but 200 as a failed sign-in,
        /// and error statuses map as in PutToUri.
        /// </summary>
        public HttpStatusCode PostToUri(string loginUri, string un, string pw)
        {
            logger.Info("r " + loginUri);
            var request = (HttpWebRequest)WebRequest.Create(loginUri);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(un, pw);
            request.Headers.Add("x-iq-token", "YOUR_IQ_TOKEN");
            request.Headers.Add("x-iq-user", un);
            request.Timeout = 30000;
            request.Method = "GET";

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException we)
            {
                if (we.Message.Contains("304"))
                {
                    return HttpStatusCode.NotModified;
                }

                return HttpStatusCode.Unauthorized;
            }
            var statusCode = response.StatusCode;
            response.Close();
            return statusCode;
        }

        /// <summary>
        /// Scales an image so its longer side equals iSize while keeping its aspect ratio. For
        /// example, 4000x3000 with iSize 1200 gives a factor of 0.3 and an output of 1200x900, and
        /// a 2000x2000 square gives 1200x1200.
        /// </summary>
        private static Image resizeImage(Image imgToResize, int iSize)
        {
            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;

            //Consider vertical pics
            Size newSize = new Size(iSize, iSize);
            // For landscape images, width is fixed at iSize and height scales by the same ratio.
            // The portrait branch below mirrors this, and a square keeps the initial iSize by
            // iSize.
            if (sourceWidth > sourceHeight)
            {
                float PercentWidth;
                PercentWidth = ((float)iSize / (float)sourceWidth);
                newSize.Width = iSize;
                newSize.Height = Convert.ToInt32(sourceHeight * PercentWidth);
            }
            if (sourceWidth < sourceHeight)
            {
                float PercentHeight;
                PercentHeight = ((float)iSize / (float)sourceHeight);
                newSize.Height = iSize;
                newSize.Width = Convert.ToInt32(sourceWidth * PercentHeight);
            }

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;
            nPercentW = ((float)newSize.Width / (float)sourceWidth);
            nPercentH = ((float)newSize.Height / (float)sourceHeight);
            // Because newSize already keeps the aspect ratio, both percentages are nearly equal,
            // and taking the smaller one keeps the output within newSize.
            if (nPercentH < nPercentW)
            {
                nPercent = nPercentH;
            }
            else
            {
                nPercent = nPercentW;
            }

            // The int casts truncate, so a scaled height of 899.9 becomes 899.
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            Bitmap b = new Bitmap(destWidth, destHeight);
            Graphics g = Graphics.FromImage((Image)b);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;

            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            g.Dispose();

            return (Image)b;
        }

        /// <summary>
        /// Converts a crop given as fractions of the image into pixels, for an image shown rotated
        /// by 90 or 270 degrees. For example, 1000x800 with crop 0.1, 0.2, 0.5, 0.5 gives start
        /// 100,160 and size 500x400.
        /// </summary>
        private static System.Windows.Int32Rect getCropArea(Bitmap iSrc, int rotation, double CropL, double CropT, double CropW, double CropH)
        {
            double sourceWidth = (double)iSrc.Width;
            double sourceHeight = (double)iSrc.Height;
            int GetCropStartX = (int)(CropL * sourceWidth);
            int GetCropStartY = (int)(CropT * sourceHeight);
            int GetCropWidth = (int)(CropW * sourceWidth);
            int GetCropHeight = (int)(CropH * sourceHeight);

            // A crop running past the right or bottom edge is shortened to fit. For example, a
            // start of 800 with width 500 on a 1000-pixel image becomes width 200.
            if ((GetCropStartX + GetCropWidth) > sourceWidth)
            {
                GetCropWidth = (int)sourceWidth - GetCropStartX;
            }
            if ((GetCropStartY + GetCropHeight) > sourceHeight)
            {
                GetCropHeight = (int)sourceHeight - GetCropStartY;
            }
            // Continuing the 1000x800 example, 90 degrees gives x 160, y 1000-100-500=400, size
            // 400x500. 270 degrees gives x 800-160-400=240, y 100, size 400x500, and any other
            // rotation returns the unrotated rectangle.
            if (rotation == 90)
            {
                return new System.Windows.Int32Rect(GetCropStartY, (int)sourceWidth - GetCropStartX - GetCropWidth, GetCropHeight, GetCropWidth);
            }
            else if (rotation == 270)
            {
                return new System.Windows.Int32Rect((int)sourceHeight - GetCropStartY - GetCropHeight, GetCropStartX, GetCropHeight, GetCropWidth);
            }
            else
            {
                return new System.Windows.Int32Rect(GetCropStartX, GetCropStartY, GetCropWidth, GetCropHeight);
            }
        }

        /// <summary>
        /// Copies a whole seekable stream, from the start, into an exactly sized byte array and
        /// restores the caller's position afterwards, even when reading throws.
        /// </summary>
        public static byte[] ReadToEnd(Stream stream)
        {
            long originalPosition = stream.Position;
            stream.Position = 0;

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                // Each Read fills the remaining space in the buffer, and the loop ends when Read
                // returns 0 at end of stream.
                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // When the buffer is exactly full, one extra byte is read to tell end of
                    // stream from more data. If more data follows, the buffer doubles, for example
                    // from 4096 to 8192 bytes, and the probed byte is stored.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // The result is trimmed to the bytes actually read. A 5000-byte stream returns
                // 5000 bytes from an 8192-byte buffer.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                // Restoring the position lets callers keep using the stream where they left it.
                // UploadImage relies on this only for the returned bytes.
                stream.Position = originalPosition;
            }
        }
        #endregion
    }
}
