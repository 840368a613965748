/*
 * Publishes a project's price sheet, green-screen backgrounds, welcome image and subject images to
 * an online gallery service over HTTP, then posts or replaces the gallery definition that ties
 * them together. Begin drives the run: it checks package prices, obtains an install ID and event
 * ID when missing, logs in, and reads any existing event, price sheet and subject gallery codes.
 * It then loops over subjects in batches of at most twenty with new images until none remain. The
 * Generate methods build the JSON bodies, and small helpers wrap each HttpWebRequest call; local
 * entity changes go through the project's MainDispatcher.
 */
using NetServ.Net.Json;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.LinqModel.DataContext.FlowMaster;
using Flow.View.Dialogs;
using NLog;
namespace Flow.Controller.Project {
    /// <summary>
    /// One instance handles one upload run for one project gallery. The caller sets
    /// NotificationInfo and the public options, then calls Begin, which returns false on
    /// validation, login or upload failure. The two existing-JSON fields are the only state shared
    /// between Begin and the generator methods; the helpers take their URIs and credentials per
    /// call.
    /// </summary>
    class SubmitOnlineOrderData {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Supplies the catalog packages, the local data context with subject images, the gallery
        /// counters and MainDispatcher, which every entity change in Begin goes through.
        /// </summary>
        private FlowProject _flowProject { get; set; }
        /// <summary>
        /// Holds the preferences (base URL, customer ID and password, application ID, event
        /// counter), the green-screen backgrounds and the organizations; preference changes made
        /// here are persisted with SavePreferences.
        /// </summary>
        private FlowMasterDataContext _flowMasterDataContext { get; set; }
        /// <summary>
        /// Gallery record that Begin reads settings from and writes EventID, PricesheetID,
        /// GalleryCode, GalleryBackgroundList and LastModifyDate back to; it is saved through the
        /// master context at the end of each pass.
        /// </summary>
        private ProjectGallery _projectGallery { get; set; }
        /// <summary>
        /// Candidate subjects; each batch in Begin considers only those with assigned images.
        /// </summary>
        private List<Subject> _applicableSubjects { get; set; }

        /// <summary>
        /// Event JSON read from the server for an existing gallery; null for a new gallery or when
        /// the read failed. Its gallery code and campaign ID are carried into the replacement
        /// definition.
        /// </summary>
        private JsonObject existingGalleryJson { get; set; }
        /// <summary>
        /// Price sheet JSON read from the server. Begin sets it before calling
        /// GenerateGalleryPriceSheetJson, which copies category requirements and product images
        /// from it; null means no server sheet was found.
        /// </summary>
        private JsonObject existingPSJson { get; set; }

        /// <summary>
        /// Receives status text, progress, counts and completion. Many calls in Begin and in the
        /// bitmap UploadImage use it without a null check, so it has to be assigned before Begin
        /// runs.
        /// </summary>
        public NotificationProgressInfo NotificationInfo { get; set; }
        /// <summary>
        /// When true, GenerateGalleryJson reads SwitchShippingDate.Value for shipStartDate, so the
        /// gallery must then have that date set.
        /// </summary>
        public bool SwitchShippingEnabled { get; set; }
        /// <summary>
        /// When true, images with any non-zero crop value are cropped before upload, after the JPEG
        /// orientation has been applied.
        /// </summary>
        public bool doCrop { get; set; }
        /// <summary>
        /// Sent unchanged as num-yearbook-selection in the gallery definition.
        /// </summary>
        public int allowableYearbookSelections { get; set; }

        /// <summary>
        /// Only stores its collaborators; no network or database work happens until Begin is
        /// called.
        /// </summary>
        public SubmitOnlineOrderData(FlowProject fp, FlowMasterDataContext fmdc, ProjectGallery fpg, List<Subject> applicableSubjects) {
            _flowProject = fp;
            _flowMasterDataContext = fmdc;
            _projectGallery = fpg;
            _applicableSubjects = applicableSubjects;
        }

        /// <summary>
        /// Submits the current data in the Gallery tab to the online gallery
        /// </summary>
        /// <returns></returns>
        public bool Begin() {
            // Any package that is shown in the online price sheet and priced below 1 stops the run
            // before a single request is made; hidden packages are not checked. A visible package
            // at 0.99 stops here, a hidden one at 0 does not.
            foreach (ProductPackage pp in _flowProject.FlowCatalog.ProductPackages) {
                if (pp.Price < 1M && pp.ShowInOnlinePricesheet) { //no longer allowed
                    // The dialog is shown on the UI thread through MainDispatcher.Invoke, which
                    // blocks this method until the user closes it.
                    _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                        FlowMessageBox m = new FlowMessageBox("Invalid Pricesheet", String.Format("Product package '{0}' has a price less than $1.00, which is not allowed.\n\nPlease set the price to $1.00 or greater.", pp.ProductPackageDesc));
                        m.CancelButtonVisible = false;
                        m.ShowDialog();
                    }));
                    if (NotificationInfo != null) {
                        NotificationInfo.Complete("Invalid Pricesheet");
                    }
                    // Returning here leaves the gallery record, preferences and server untouched.
                    return false;
                }
            }

            // From here on NotificationInfo is used without the null check above, so a null value
            // throws at this point.
            NotificationInfo.Title = "Uploading Gallery";
            NotificationInfo.Update();
            bool isGreenScreen = false;
            // Only an explicit true turns on green-screen handling for backgrounds, rendering and
            // PNG uploads.
            if (_flowProject.IsGreenScreen == true) {
                isGreenScreen = true;
            }

            //URis
            //master api - publisher/rest/customer/square
            //catalog api - catalog/rest/customer/square
            string iQAppInstallUri = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaBaseURL
                                + "/publisher/rest/customer";
            string iQPricesheetUri = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaBaseURL
                                  + "/catalog/rest/customer";
            // Every request Begin builds starts from this base, followed by the customer ID and a
            // resource path.
            string iQGalleryUri = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaBaseURL
                                  + "/publisher/rest/customer";
            string iQCustomerID = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerID;
            string iQCustomerPassword = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaCustomerPassword;
            string iQApplicationID = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaApplicationID;
            // The event counter persists across runs; it is increased and saved each time a new
            // event ID is created below.
            int iQEventCounter = _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaEventCounter;
            // Becomes true when the gallery has no event ID or no last-modify date. It chooses
            // publish versus replace and whether subjects and images are sent on the first pass.
            bool newGallery = false;

            string htmlInstallGetUri = iQGalleryUri + "/" + iQCustomerID + "/installcode";
            //get application id if we don't have one

            if (iQApplicationID == null || iQApplicationID == "") {
                // The install ID is requested once and stored in preferences so later runs reuse
                // it. GetInstallID returns an empty string on a WebException, which stops the run
                // below.
                if (NotificationInfo != null) {
                    NotificationInfo.Update("Getting NordaTia Install ID");
                }
                iQApplicationID = GetInstallID(htmlInstallGetUri, iQCustomerID, iQCustomerPassword);
                if (iQApplicationID == null || iQApplicationID == "") {
                    NotificationInfo.Update("FAILED TO GET INSTALLID");
                    NotificationInfo.ShowDoneButton();
                    return false;
                } else {
                    _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaApplicationID = iQApplicationID;
                    _flowMasterDataContext.SavePreferences();
                }
            }
            // A missing EventID means a brand-new event. The counter is increased and saved before
            // any upload, so that value stays consumed even if this run fails later.
            if (_projectGallery.EventID == null) {
                newGallery = true;

                _flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.NordaTiaEventCounter = ++iQEventCounter;
                _flowMasterDataContext.SavePreferences();

                // Worked example: an application ID ABCDEFGH and a counter that has become 42 give
                // 00042 and then the event ID ABCD-EFGH0-0042. The application ID needs at least
                // four characters, or Substring throws.
                string eventCounter = iQEventCounter.ToString().PadLeft(5, '0');
                string eventFormatted = iQApplicationID.Substring(0, 4) + "-" + iQApplicationID.Substring(4) + eventCounter.Substring(0, 1) + "-" + eventCounter.Substring(1);
                _projectGallery.EventID = eventFormatted;
            }

            // LastModifyDate is set only after a definition post succeeds, so a gallery whose
            // earlier run stopped before that point is published as new again even though it has
            // an event ID.
            if (_projectGallery.LastModifyDate == null) {
                newGallery = true;
            }
            // Login, first-publish, replace and cache-clean endpoints; the last three embed the
            // event ID, which is set by this point.
            string htmlLoginUri = iQGalleryUri + "/" + iQCustomerID + "/auth";
            string htmlNewGalleryUri = iQGalleryUri + "/" + iQCustomerID + "/event/publish";
            string htmlReplaceGalleryUri = iQGalleryUri + "/" + iQCustomerID + "/event/" + _projectGallery.EventID + "/update";
            string htmlImageCacheCleanUri = iQGalleryUri + "/" + iQCustomerID + "/event/" + _projectGallery.EventID + "/image/cleanCache?filter=IQ";

            // Replaced by the out parameter of whichever gallery post runs last; the gallery code
            // is read from these headers afterwards.
            WebHeaderCollection headers = new WebHeaderCollection();


            if (NotificationInfo != null) {
                NotificationInfo.Update("Checking NordaTia Credentials");
            }
            // The login has to answer 200. PostToUri turns any WebException into Unauthorized or
            // NotModified, and either stops the run here.
            if (PostToUri(htmlLoginUri, iQCustomerID, iQCustomerPassword) != HttpStatusCode.OK) {
                NotificationInfo.Update("FAILED SERVER LOGIN");
                NotificationInfo.ShowDoneButton();
                return false;
            }

            //////////// NEED TO KNOW IF THIS IS AN EXISTING GALLERY OR A NEW ONE
            ///// get list of existing gallery codes for gallery
            List<KeyValuePair<string, string>> GalleryCodes = new List<KeyValuePair<string, string>>();

            // Lists every stored price sheet of the customer; only read for a new gallery, to find
            // one named after the catalog.
            string getPricesheetsUri = iQGalleryUri + "/" + iQCustomerID + "/pricesheetStore";

            // Three reads for an existing event: the event itself, its per-subject data with
            // gallery codes, and its attached price sheet.
            string getExistingGalleryUrl = iQGalleryUri + "/" + iQCustomerID + "/event/" + _projectGallery.EventID + "?filter=IQ";
            string getExistingEventUri = iQGalleryUri + "/" + iQCustomerID + "/event/" + _projectGallery.EventID + "/data/?filter=IQ";
            string getExistingPricesheetUri = iQGalleryUri + "/" + iQCustomerID + "/event/" + _projectGallery.EventID + "/pricesheet?filter=IQ";

            // Both stay 0 for a new gallery. GenerateGalleryJson writes gallery-code as given and
            // leaves out marketing-campaign-id unless it is above 0.
            JsonNumber gcode = 0;
            JsonNumber mktID = 0;
            //if not a new gallery, get existing codes
            if (newGallery) {
                // A new event starts with no server event data. A stored price sheet whose name
                // equals the catalog description is adopted and its ID kept, so it is updated
                // rather than duplicated; with several matches the last one in the list wins.
                existingGalleryJson = null;
                existingPSJson = null;
                string htmlData = GetJson(getPricesheetsUri, iQCustomerID, iQCustomerPassword, "");
                if (htmlData != null) {
                    JsonParser p = new JsonParser(new StringReader(htmlData), true);
                    var pslist = p.ParseArray();
                    foreach (JsonObject j in pslist) {
                        var obj = (JsonObject)((Dictionary<string, IJsonType>)j)["pricesheet"];
                        if (((JsonString)((Dictionary<string, IJsonType>)obj)["name"]) == ((JsonString)_flowProject.FlowCatalog.FlowCatalogDesc)) {
                            existingPSJson = obj;
                            _projectGallery.PricesheetID = (((JsonNumber)((Dictionary<string, IJsonType>)obj)["id"])).ToString();
                        }
                    }
                }
            } else {
                // GetJson returns null after five failed attempts, which is handled as no existing
                // event; the gallery code and campaign ID then stay 0.
                string htmlEventData = GetJson(getExistingGalleryUrl, iQCustomerID, iQCustomerPassword, "");
                if (htmlEventData == null) {
                    existingGalleryJson = null;
                } else {
                    JsonParser p = new JsonParser(new StringReader(htmlEventData), true);
                    existingGalleryJson = p.ParseObject();

                    // The existing gallery code and marketing campaign ID are passed back in the
                    // replacement definition.
                    gcode = ((Dictionary<string, IJsonType>)existingGalleryJson)["gallery-code"] as JsonNumber;
                    mktID = ((Dictionary<string, IJsonType>)existingGalleryJson)["marketing-campaign-id"] as JsonNumber;
                    JsonWriter jw = new JsonWriter();
                    existingGalleryJson.Write(jw);
                    // JsonWriter escapes forward slashes as \/; the Replace turns them back into /
                    // before the event is dumped to EventID_existingGallery.txt in the temp
                    // folder.
                    string postPayload = jw.ToString().Replace("\\/", "/");
                    File.WriteAllText(Path.Combine(FlowContext.FlowTempDirPath, _projectGallery.EventID + "_existingGallery.txt"), postPayload);
                }

                string htmlPSdata = GetJson(getExistingPricesheetUri, iQCustomerID, iQCustomerPassword, "");
                // The endpoint can answer with the literal text null when the event has no price
                // sheet, which is handled like a failed read.
                if (htmlPSdata == null || htmlPSdata == "null") {
                    existingPSJson = null;
                } else {
                    JsonParser p = new JsonParser(new StringReader(htmlPSdata), true);
                    existingPSJson = p.ParseObject();
                }

                // Each entry pairs a subject's code with its gallery code, keyed by code, so
                // GenerateGalleryJson can send each subject's existing gallery code back.
                string htmlGalleryCodes = GetJson(getExistingEventUri, iQCustomerID, iQCustomerPassword, "");
                if (htmlGalleryCodes != null) {
                    JsonParser p = new JsonParser(new StringReader(htmlGalleryCodes), true);
                    var galleryCodesList = p.ParseArray();
                    foreach (JsonObject kvp in galleryCodesList) {
                        var gallerycodes = (Dictionary<string, IJsonType>)kvp;
                        var mygc = gallerycodes["gallery-code"] as JsonString;
                        var mysn = gallerycodes["code"] as JsonString;
                        GalleryCodes.Add(new KeyValuePair<string, string>(mysn.ToString(), mygc.ToString()));
                    }
                }
            }


            //////////// PUBLISH THE GALLERY SETTINGS
            if (NotificationInfo != null) {
                NotificationInfo.Update("Creating Gallery Pricesheet");
            }

            // Generated after existingPSJson is set above, so product images and category
            // requirements from the server copy carry forward. The ID passed in is empty when no
            // price sheet is known yet, which the generator writes as 0.
            JsonObject pricesheetJson = GenerateGalleryPriceSheetJson(_projectGallery.PricesheetID, isGreenScreen);

            //send pricesheet first so we know which key to attach to the gallery json
            JsonWriter jw2 = new JsonWriter();
            pricesheetJson.Write(jw2);
            // The price sheet goes first because its server ID has to be embedded in the gallery
            // definition; the body is also dumped to EventID_galleryPricesheetPost.txt.
            string pricesheetJsonString = jw2.ToString().Replace("\\/", "/");
            File.WriteAllText(Path.Combine(FlowContext.FlowTempDirPath, _projectGallery.EventID + "_galleryPricesheetPost.txt"), pricesheetJsonString);
            WebHeaderCollection psresponseHeaders;

            // With no known ID the sheet is created by POST to the store; with a known ID it is
            // replaced by PUT to that sheet's own URI.
            string getPricesheetsUri2 = iQGalleryUri + "/" + iQCustomerID + "/pricesheetStore?filter=IQ";
            string postPricesheetUri = iQGalleryUri + "/" + iQCustomerID + "/pricesheetStore/" + _projectGallery.PricesheetID + "?filter=IQ";

            // With DoNotUpdateExistingPricesheet and a server copy present nothing is posted: the
            // server copy itself is embedded in the gallery and its ID is taken from it.
            if (existingPSJson != null && _projectGallery.DoNotUpdateExistingPricesheet) {
                pricesheetJson = existingPSJson;
                _projectGallery.PricesheetID = (((Dictionary<string, IJsonType>)existingPSJson)["id"]).ToString();
            } else {
                string jsonResp = "";
                if (String.IsNullOrEmpty(_projectGallery.PricesheetID)) {
                    try {
                        jsonResp = PostPendingEvent(getPricesheetsUri2, iQCustomerID, iQCustomerPassword, pricesheetJsonString, false, out psresponseHeaders);
                    } catch (Exception e) {
                        // On failure the stored PricesheetID is cleared, so a later run creates a
                        // sheet by POST instead of updating this one. The exception text carries
                        // the server status and body from PostPendingEvent.
                        _projectGallery.PricesheetID = null;
                        NotificationInfo.Update("FAILED TO PUBLISH PRICE SHEET");
                        NotificationInfo.ShowDoneButton();
                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                            FlowMessageBox m = new FlowMessageBox("Failed To Upload", "FAILED TO PUBLISH PRICE SHEET.\n\n" + e.Message);
                            m.CancelButtonVisible = false;
                            m.ShowDialog();
                        }));
                        return false;
                    }
                } else {
                    try {
                        jsonResp = PostPendingEvent(postPricesheetUri, iQCustomerID, iQCustomerPassword, pricesheetJsonString, true, out psresponseHeaders);
                    } catch (Exception e) {
                        _projectGallery.PricesheetID = null;
                        NotificationInfo.Update("FAILED TO UPDATE PRICE SHEET");
                        NotificationInfo.ShowDoneButton();
                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                            FlowMessageBox m = new FlowMessageBox("Failed To Upload", "FAILED TO UPDATE PRICESHEET.\n\n" + e.Message);
                            m.CancelButtonVisible = false;
                            m.ShowDialog();
                        }));
                        return false;
                    }
                }
                //We need to determine the price sheet ID
                JsonParser p = new JsonParser(new StringReader(jsonResp), true);
                // This response is advanced one token before ParseObject, as are the image-token
                // responses further down; the GetJson results are parsed without that step.
                p.NextToken();
                JsonObject rootObject = p.ParseObject();
                // The server's id is taken only for a newly created sheet; an update keeps the ID
                // already known.
                if (string.IsNullOrEmpty(_projectGallery.PricesheetID)) {
                    _projectGallery.PricesheetID = ((Dictionary<string, IJsonType>)rootObject)["id"].ToString();
                }
                ((Dictionary<string, IJsonType>)pricesheetJson).Remove("id");
                // The id written by the generator (0 for a new sheet) is replaced by the numeric
                // server ID before the sheet is embedded in the gallery definition.
                pricesheetJson.Add("id", Convert.ToInt32(_projectGallery.PricesheetID));

            }

            // Any listed event whose pricesheet-id equals this sheet's ID gets the new sheet
            // pushed to its event-level copy. The break stops after the first successful push; a
            // failing push is ignored and the next matching event is tried.
            string getGalleriesUri = iQGalleryUri + "/" + iQCustomerID + "/event?filter=IQ";

            string galleryListRaw = GetJson(getGalleriesUri, iQCustomerID, iQCustomerPassword, "");
            // Skipped when the server sheet was kept unchanged, since there is nothing new to
            // push.
            if (galleryListRaw != null && !_projectGallery.DoNotUpdateExistingPricesheet) {
                foreach (JsonObject eventJson in new JsonParser(new StringReader(galleryListRaw), true).ParseArray()) {
                    if (((JsonNumber)((Dictionary<string, IJsonType>)eventJson)["pricesheet-id"]).ToString() == _projectGallery.PricesheetID) {
                        //hit! - look the gallery and update that too
                        string syncUri = iQGalleryUri + "/" + iQCustomerID + "/event/"
                                         + ((JsonString)((Dictionary<string, IJsonType>)eventJson)["eventID"]).ToString()
                                         + "/pricesheet/" + _projectGallery.PricesheetID;
                        try {
                            PostPendingEvent(syncUri, iQCustomerID, iQCustomerPassword, pricesheetJsonString, true, out psresponseHeaders);
                            break;
                        } catch (Exception) {

                        }
                    }
                }
            }


            if (isGreenScreen) {
                List<String> galleryBackgroundList = null;
                // GalleryBackgroundList remembers which background files were already uploaded for
                // this price sheet, so later runs only send new ones.
                if (_projectGallery.GalleryBackgroundList == null) {
                    galleryBackgroundList = new List<String>();
                } else {
                    galleryBackgroundList = ExtensionUtility.Split(_projectGallery.GalleryBackgroundList, ",").ToList<String>();
                }

                // Each background goes to the price sheet's psBackground path under its own file
                // name.
                string postPsBackground = iQGalleryUri + "/" + iQCustomerID + "/pricesheetStore/" + _projectGallery.PricesheetID + "/psBackground/";

                // Progress divides by all backgrounds but counts only uploaded ones, so skipped
                // names keep it below 100: with 10 backgrounds of which 4 are already listed, the
                // last upload shows 60.
                var totalGreenScreenBackgrounds = _flowMasterDataContext.GreenScreenBackgrounds.Count();
                int uploadedGreenScreenBackgrounds = 0;
                foreach (GreenScreenBackground gsb in _flowMasterDataContext.GreenScreenBackgrounds) {
                    // Both names are trimmed before comparing, which absorbs the space left by the
                    // ", " separator written below.
                    if (galleryBackgroundList.Any(w => w.Trim() == gsb.FileName.Trim())) { continue; }
                    uploadedGreenScreenBackgrounds++;
                    if (NotificationInfo != null) {
                        NotificationInfo.Progress = (int)(((float)uploadedGreenScreenBackgrounds / (float)totalGreenScreenBackgrounds) * 100F);
                        NotificationInfo.Update("Uploading Green Screen Image " + gsb.FileName);
                    }
                    string response = "";
                    try {
                        // A failed token request is retried up to ten more times, and each
                        // RequestImageToken call already makes up to 21 attempts itself; the tenth
                        // outer failure stops the whole run.
                        response = RequestImageToken(postPsBackground + gsb.FileName, iQCustomerID, iQCustomerPassword, "");
                    } catch {
                        for (int i = 1; i <= 10; i++) {
                            try {
                                NotificationInfo.Update("FAILED TO GET IMAGE TOKEN, Trying Again.... " + i + " ....");
                                response = RequestImageToken(postPsBackground + gsb.FileName, iQCustomerID, iQCustomerPassword, "");
                                break;
                            } catch {
                                if (i == 10) {
                                    NotificationInfo.Update("FAILED TO GET IMAGE TOKEN, ABORTING....");
                                    NotificationInfo.ShowDoneButton();
                                    return false;
                                }
                            }
                        }
                    }
                    // The token response supplies the upload URL, target size and signed headers
                    // that UploadImage needs; a non-200 upload is reported without stopping the
                    // run.
                    var p = new JsonParser(new StringReader(response), true);
                    p.NextToken();
                    var rootObject = p.ParseObject();
                    if (UploadImage(rootObject, gsb.FullPath, iQCustomerID, iQCustomerPassword, 0) != HttpStatusCode.OK) {
                        NotificationInfo.Update("FAILED TO UPLOAD IMAGE");
                    }
                    galleryBackgroundList.Add(gsb.FileName);
                }
                // Stored as each name followed by ", ", so names a and b give "a, b, " with a
                // trailing separator.
                String bgListString = "";
                foreach (string s in galleryBackgroundList) {
                    bgListString += s + ", ";
                }
                _projectGallery.GalleryBackgroundList = bgListString;
            }

            //loop until we don't get any more new images to upload
            List<string> missingFiles = new List<string>();
            // first forces one pass even when nothing new is found, so an existing event's
            // definition is reposted and a new event gets published. The loop ends only through
            // the break below or a return.
            bool first = true;
            bool again = true;
            while (again) {
                logger.Info("getting list of subjects to process");
                // A batch holds every applicable subject that already has an image online, so the
                // replace call keeps them, plus up to 20 subjects with an image not yet online
                // whose full-resolution file exists.
                List<Subject> CurrentSubjectBatch = new List<Subject>();
                int newSubCount = 0;
                foreach (Subject s in _applicableSubjects.Where(s => s.HasAssignedImages)) {
                    foreach (SubjectImage si in s.SubjectImages) {
                        if (si.ExistsInOnlineGallery) {
                            CurrentSubjectBatch.Add(s);
                            break;
                        }
                    }

                    // newSubCount is checked before each subject, so at most 20 new subjects join
                    // a batch. Worked example: 45 subjects to send on an existing event give
                    // passes with 20, 20 and 5 new subjects, and a fourth pass finds 0 and breaks.
                    if (newSubCount < 20) {
                        foreach (SubjectImage si in s.SubjectImages) {
                            // Missing files are remembered so later passes skip them; a subject
                            // with one missing and one present new image still joins, because the
                            // loop moves on to the next image.
                            if (!missingFiles.Contains(si.ImageFileName) && !si.ExistsInOnlineGallery) {
                                if (!File.Exists(si.ImagePathFullRes)) {
                                    missingFiles.Add(si.ImageFileName);
                                    continue;
                                } else {
                                    if (!CurrentSubjectBatch.Contains(s)) { CurrentSubjectBatch.Add(s); }
                                    ++newSubCount;
                                    logger.Info("new subject image needs uploading: " + si.ImageFileName);
                                    break;
                                }
                            }
                        }
                    }
                }
                logger.Info("Subject Count: " + CurrentSubjectBatch.Count);
                logger.Info("NEW Subject Count: " + newSubCount);
                // For a new event the first pass publishes the definition with no subjects. The
                // next pass either breaks with newGallery still true, or clears newGallery so the
                // images are uploaded and the event is then replaced.
                if (!first && newSubCount == 0) {
                    logger.Info("break - not first time && newsubcount is 0");
                    break;
                }
                if (!first) { newGallery = false; }
                first = false;

                if (NotificationInfo != null) {
                    NotificationInfo.Update("Creating Gallery Template");
                }
                // Built before this pass's uploads; it lists every existing file of each batch
                // subject, while the definition itself is posted only after the uploads finish.
                JsonObject galleryJson = GenerateGalleryJson(_projectGallery.EventID, pricesheetJson, isGreenScreen, newGallery, CurrentSubjectBatch, gcode, mktID, GalleryCodes);

                JsonWriter jw = new JsonWriter();
                galleryJson.Write(jw);
                // Dumped to EventID_GalleryPost.txt; the same string is the body of the publish or
                // replace call below.
                string postPayload = jw.ToString().Replace("\\/", "/");
                File.WriteAllText(Path.Combine(FlowContext.FlowTempDirPath, _projectGallery.EventID + "_GalleryPost.txt"), postPayload);

                NotificationInfo.Update("Sending Welcome Image");
                /////////// WELCOME IMAGE
                if (!String.IsNullOrEmpty(_projectGallery.WelcomeImage) && File.Exists(_projectGallery.WelcomeImage)) {
                    //upload welcome image
                    string welcomeImageUri = iQGalleryUri + "/" + iQCustomerID + "/event/" + _projectGallery.EventID + "/image/" + new FileInfo(_projectGallery.WelcomeImage).Name + "?type=welcome";
                    // The welcome image is sent on every pass while its file exists, with the same
                    // layered token retries as the backgrounds.
                    string response = "";
                    try {
                        response = RequestImageToken(welcomeImageUri, iQCustomerID, iQCustomerPassword, "");
                    } catch {
                        for (int i = 1; i <= 10; i++) {
                            try {
                                NotificationInfo.Update("FAILED TO GET WELCOME IMAGE TOKEN, Trying Again.... " + i + " ....");
                                response = RequestImageToken(welcomeImageUri, iQCustomerID, iQCustomerPassword, "");
                                break;
                            } catch {
                                if (i == 10) {
                                    NotificationInfo.Update("FAILED TO GET WELCOME IMAGE TOKEN, ABORTING....");
                                    NotificationInfo.ShowDoneButton();
                                    return false;
                                }
                            }
                        }
                    }
                    var p = new JsonParser(new StringReader(response), true);
                    p.NextToken();
                    var rootObject = p.ParseObject();
                    if (NotificationInfo != null) {
                        NotificationInfo.Update("Uploading Welcome File");
                    }
                    // Goes through the path-based UploadImage, which encodes PNG for .png paths
                    // and JPEG otherwise; a non-200 result is only reported.
                    if (File.Exists(_projectGallery.WelcomeImage) && UploadImage(rootObject, _projectGallery.WelcomeImage, iQCustomerID, iQCustomerPassword, 0) != HttpStatusCode.OK) {
                        NotificationInfo.Update("FAILED TO UPLOAD WELCOME IMAGE");
                    }
                }


                NotificationInfo.Update("Sending Images");
                /////////// NOW UPLOAD IMAGES
                // iterate through subjects and upload their images
                logger.Info("About to send images");
                // Each image's token is requested at this prefix plus the name being uploaded,
                // which for green-screen images is the rendered PNG's name.
                string imageBaseUri = iQGalleryUri + "/" + iQCustomerID + "/event/" + _projectGallery.EventID + "/image/";
                int imgCount = 0;
                int prgCount = 0;
                // Read on the UI thread: imgCount is every subject image in the project and
                // prgCount starts at the number already live, so the shown progress counts up from
                // what is online already.
                _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    imgCount = _flowProject.FlowProjectDataContext.SubjectImages.Count();
                    prgCount = _flowProject.GalleryLiveImageCount;
                    _flowProject.UpdateGalleryCounts();
                }));
                if (NotificationInfo != null) {
                    NotificationInfo.Count = imgCount;
                }

                // Names of files uploaded in this pass; posted to the cache-clean endpoint before
                // the definition is replaced.
                JsonArray imagesThatShouldBeInFolder = new JsonArray();
                // Images are uploaded only for an existing event; a new event first gets its
                // definition published on an earlier pass.
                if (!newGallery) {
                    // A group image is one file shared by several subjects; within a pass the
                    // first subject uploads it and later subjects only mark it online.
                    List<String> groupImagesUploaded = new List<string>();
                    int subCounter = 1;
                    foreach (Subject sub in CurrentSubjectBatch) {
                        logger.Info("existing Gallery - upload subject images - " + sub.FormalFullName);
                        bool uploaded = false;
                        NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Uploading Images for: " + sub.FormalFullName);
                        // Only images not yet online are handled. uploaded becomes true for any
                        // such image, even one whose file vanished, and drives the batch counter
                        // shown as n/20.
                        foreach (SubjectImage si in sub.SubjectImages.Where(si => !si.ExistsInOnlineGallery)) {
                            logger.Info("uploading image - " + si.ImageFileName);
                            uploaded = true;
                            //image may no longer exist - so
                            bool originalFileExists = File.Exists(si.ImagePathFullRes);

                            if (originalFileExists) {
                                NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Uploading Image: " + si.ImageFileName);
                                if (si.IsGroupImage) {
                                    NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Group Image, Check if already uploaded: " + si.ImageFileName);
                                    if (groupImagesUploaded.Any(gi => gi == si.ImageFileName.Trim())) {
                                        //sync in the Local DB
                                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                            si.ExistsInOnlineGallery = true;
                                            sub.FlagForMerge = true;
                                            _flowProject.UpdateGalleryCounts();
                                        }));
                                        continue;
                                    }
                                    groupImagesUploaded.Add(si.ImageFileName.Trim());
                                }

                                NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Make sure its not already uploaded: " + si.ImageFileName);
                                if (!si.ExistsInOnlineGallery) {
                                    NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) make sure the original file exists: " + si.ImageFileName);
                                    // A file removed after batch selection is added to
                                    // missingFiles here and skipped.
                                    if (!File.Exists(si.ImagePathFullRes)) {
                                        missingFiles.Add(si.ImageFileName);
                                        continue;
                                    }
                                    // prgCount is increased before the upload, so the text names
                                    // the image now being sent.
                                    prgCount++;
                                    string availableName = si.ImageFileName;
                                    string availablePath = si.ImagePathFullRes;

                                    // An image with green-screen settings is rendered to a PNG
                                    // first, and that PNG under its own file name is uploaded
                                    // instead of the original.
                                    if (isGreenScreen && !String.IsNullOrEmpty(si.GreenScreenSettings)) {
                                        NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Rendering GreenScreen Image: " + availableName);
                                        //we're going to render our own image and update in the DB
                                        string pathToPng = "";
                                        int tries = 0;
                                        while (String.IsNullOrEmpty(pathToPng)) {
                                            tries++;
                                            try {
                                                // Rendering runs on a new single-threaded-apartment
                                                // thread that is joined at once. Up to three
                                                // attempts are made; the third exception is rethrown
                                                // and leaves Begin.
                                                Thread thread = new Thread(() => {
                                                    pathToPng = si.GetRenderedPngImageFilename(null);
                                                });
                                                thread.SetApartmentState(ApartmentState.STA);
                                                thread.Start();
                                                thread.Join();
                                                thread.Abort();
                                            } catch (Exception ex) {
                                                pathToPng = "";
                                                logger.Info(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Rendering GreenScreen Image (Take" + tries + "): " + availableName);
                                                if (tries == 3) { 
                                                    NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Rendering GreenScreen Image (Take" + tries + "): " + availableName);
                                                    throw ex;
                                                }
                                            }
                                        }

                                        if (pathToPng != null) {
                                            availablePath = pathToPng;
                                            availableName = new FileInfo(pathToPng).Name;
                                        }
                                    }

                                    NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Creating Image Object: " + availableName);
                                    // The bitmap is loaded once and shared by the thumbnail and
                                    // the primary upload; it is disposed after the upload loop or
                                    // before returning on the last failure.
                                    System.Drawing.Image origBmp = new Bitmap(availablePath);
                                    imagesThatShouldBeInFolder.Add(availableName); //add it to our image list that should be in the folder

                                    // Orientation is applied only when the uploaded file ends in
                                    // .jpg, so rendered PNGs are not rotated here; values other
                                    // than 90, 180 and 270 leave the image as loaded.
                                    if (availablePath.ToLower().EndsWith(".jpg")) {
                                        NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) rotating image: " + si.ImageFileName);
                                        if (si.Orientation == 90) {
                                            origBmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        }
                                        if (si.Orientation == 180) {
                                            origBmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                        }
                                        if (si.Orientation == 270) {
                                            origBmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                        }
                                    }
                                    if (doCrop) {
                                        NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Cropping Image: " + availableName);
                                        // All four crop values at zero means no crop. Because
                                        // getCropArea gets rotation 0, the fractions are measured
                                        // on the already rotated bitmap. The crop is cloned a
                                        // second time so the intermediate bitmap can be disposed.
                                        if (si.CropL + si.CropT + si.CropW + si.CropH > 0) {
                                            // Worked example: a 4000x3000 bitmap with CropL 0.1,
                                            // CropT 0.2, CropW 0.5 and CropH 0.9 gives x 400, y
                                            // 600, width 2000 and height 2400, the height clamped
                                            // from 2700 to end inside the image.
                                            Int32Rect r = getCropArea((Bitmap)origBmp, 0, si.CropL, si.CropT, si.CropW, si.CropH);
                                            Bitmap posterCrop = ((Bitmap)origBmp).Clone(new System.Drawing.Rectangle(r.X, r.Y, r.Width, r.Height), origBmp.PixelFormat);
                                            origBmp.Dispose();
                                            origBmp = posterCrop.Clone() as Bitmap;
                                            posterCrop.Dispose();
                                        }
                                    }
                                    if (NotificationInfo != null) {
                                        // Percentage of all project images: 130 sent out of 200
                                        // gives 65.
                                        NotificationInfo.Progress = (int)(((float)prgCount / (float)imgCount) * 100F);
                                        NotificationInfo.Title = prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) ";
                                        NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Requesting Image Token for " + availableName);
                                    }
                                    //get image upload url
                                    string imageUploadJson = "";
                                    // Same layering as for backgrounds: up to eleven
                                    // RequestImageToken calls, each making up to 21 attempts five
                                    // seconds apart, before Begin gives up.
                                    try {
                                        imageUploadJson = RequestImageToken(imageBaseUri + availableName, iQCustomerID, iQCustomerPassword, "");
                                        logger.Info("ImageTokenResponse received for " + availableName);
                                    } catch {
                                        logger.Info("failed to get ImageTokenResponse - trying 10 times");
                                        for (int i = 1; i <= 10; i++) {
                                            try {
                                                NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) FAILED TO GET IMAGE TOKEN, Trying Again.... " + i + " ....");
                                                imageUploadJson = RequestImageToken(imageBaseUri + availableName, iQCustomerID, iQCustomerPassword, "");
                                                break;
                                            } catch {
                                                if (i == 10) {
                                                    NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) FAILED TO GET IMAGE TOKEN, ABORTING....");
                                                    NotificationInfo.ShowDoneButton();
                                                    return false;
                                                }
                                            }
                                        }
                                    }

                                    // The token response holds the primary upload target at its
                                    // root and a thumb-data object with its own URL, headers and
                                    // size for the thumbnail.
                                    JsonParser p = new JsonParser(new StringReader(imageUploadJson), true);
                                    p.NextToken();
                                    var rootObject = p.ParseObject();
                                    bool imageUploadFailed = false;
                                    NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Uploading Thumbnail Image: " + availableName);

                                    // The thumbnail and primary uploads are retried together up to
                                    // five times with three-second pauses; a non-200 result is
                                    // turned into an exception so it takes the same retry path.
                                    int tries2 = 0;
                                    int maxTries = 5;
                                    while (tries2 < maxTries) {
                                        tries2++;
                                        try {
                                            imageUploadFailed = false;
                                            if (UploadImage((JsonObject)((Dictionary<string, IJsonType>)rootObject)["thumb-data"], iQCustomerID, iQCustomerPassword, si.Orientation, origBmp, isGreenScreen && !String.IsNullOrEmpty(si.GreenScreenSettings)) != HttpStatusCode.OK) {
                                                imageUploadFailed = true;
                                                throw new Exception("FAILED TO UPLOAD IMAGE Thumbnail");
                                            }

                                            NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Uploading Primary Image: " + availableName);
                                            if (UploadImage(rootObject, iQCustomerID, iQCustomerPassword, si.Orientation, origBmp, isGreenScreen && !String.IsNullOrEmpty(si.GreenScreenSettings)) != HttpStatusCode.OK) {
                                                imageUploadFailed = true;
                                                throw new Exception("FAILED TO UPLOAD IMAGE full size");
                                            }
                                            // The online and merge flags are changed on the UI
                                            // thread because the entities belong to the project's
                                            // data context.
                                            if (!imageUploadFailed) {
                                                _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                                    si.ExistsInOnlineGallery = true;
                                                    sub.FlagForMerge = true;
                                                    _flowProject.UpdateGalleryCounts();
                                                }));
                                            }
                                            // Pushing tries2 past maxTries ends the loop after a
                                            // successful pair of uploads.
                                            tries2 = maxTries + 1;
                                        } catch(Exception ex) {
                                            logger.ErrorException("Exception occured while trying to upload image.", ex);
                                            // On the fifth failure the bitmap is disposed and
                                            // Begin returns false; images already flagged online
                                            // in this pass stay flagged in memory.
                                            if (tries2 == maxTries) {
                                                origBmp.Dispose();
                                                NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) FAILED TO UPLOAD IMAGE");
                                                logger.Error("Failed to upload image, giving up after " + tries2 + " trys : " + availableName);
                                                NotificationInfo.ShowDoneButton();
                                                return false;
                                            }
                                            System.Threading.Thread.Sleep(3000);
                                            NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Failed to upload image, trying again (" + tries2 + "): " + availableName);
                                            logger.Info("Failed to upload image, trying again (" + tries2 + "): " + availableName);
                                        }
                                    }
                                    NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Dispose of Image from memory: " + availableName);
                                    
                                    origBmp.Dispose();
                                    NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Update Gallery Counts: " + availableName);

                                }
                            }
                        }
                        // subCounter counts subjects that had images to handle and is shown
                        // against the batch size of 20.
                        if (uploaded) {
                            subCounter++;
                        }
                        // Changes are submitted after each subject, so finished uploads stay
                        // recorded if a later subject fails.
                        NotificationInfo.Update(prgCount + " out of " + imgCount + " (Current Batch: " + subCounter + "/20) Submit Changes: ");
                        _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                            _flowProject.FlowProjectDataContext.SubmitChanges();
                        }));
                    }
                }

                //now post the gallery data
                if (NotificationInfo != null) {
                    NotificationInfo.Update("Submitting Gallery Definition");
                }
                bool postFailed = false;
                // For an existing event a cache-clean call with this pass's file names comes
                // first, with its errors ignored, and then a PUT that replaces the definition.
                if (!newGallery) {
                    try {
                        try {
                            JsonWriter jw2w = new JsonWriter();
                            imagesThatShouldBeInFolder.Write(jw2w);
                            string postPayload2 = jw2w.ToString().Replace("\\/", "/");

                            WebHeaderCollection psresponseHeaders2 = new WebHeaderCollection();
                            logger.Info("about to post gallery json");
                            PostPendingEvent(htmlImageCacheCleanUri, iQCustomerID, iQCustomerPassword, postPayload2, true, out psresponseHeaders2);
                        } catch (Exception) {
                        }
                        PostPendingEvent(htmlReplaceGalleryUri, iQCustomerID, iQCustomerPassword, postPayload, true, out headers);
                    } catch (Exception e) {
                        NotificationInfo.Update("FAILED TO UPDATE GALLERY");
                        NotificationInfo.ShowDoneButton();
                        // PostPendingEvent puts the server body in the exception message;
                        // checkAndRepairMissingImages looks there for the missing-images reply
                        // and, when it finds it, shows its own dialog instead of this one.
                        if (!checkAndRepairMissingImages(e.Message)) {
                            logger.Info(e.Message);
                            _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                FlowMessageBox m = new FlowMessageBox("Failed To Upload", "FAILED TO UPDATE THIS GALLERY.\n\n" + e.Message);
                                m.CancelButtonVisible = false;
                                m.ShowDialog();
                            }));
                        }
                        return false;
                    }
                }
                // A new event is published by POST; on the first pass its definition carries no
                // subjects.
                if (newGallery || postFailed) {
                    try {
                        PostPendingEvent(htmlNewGalleryUri, iQCustomerID, iQCustomerPassword, postPayload, false, out headers);
                    } catch (Exception e) {
                        NotificationInfo.Update("FAILED TO UPDATE GALLERY");
                        NotificationInfo.ShowDoneButton();
                        if (!checkAndRepairMissingImages(e.Message)) {
                            _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                FlowMessageBox m = new FlowMessageBox("Failed To Upload", "FAILED TO PUBLISH THIS GALLERY.\n\n" + e.Message);
                                m.CancelButtonVisible = false;
                                m.ShowDialog();
                            }));
                        }
                        return false;
                    }
                }

                // The gallery code is taken once, from the x-iq-gallery-code header of the last
                // post, and the gallery list is refreshed so the new entry shows.
                if (String.IsNullOrEmpty(_projectGallery.GalleryCode)) {
                    if (headers.AllKeys.Contains("x-iq-gallery-code")) {
                        _projectGallery.GalleryCode = headers["x-iq-gallery-code"];
                        _projectGallery.GalleryURL = "https://vando.nordatia.com/g" + _projectGallery.GalleryCode;
                        _flowMasterDataContext.RefreshGalleryList();
                    }
                }
                // Setting LastModifyDate marks the gallery as existing for later passes and runs;
                // both contexts are saved at the end of every pass.
                _projectGallery.LastModifyDate = DateTime.Now;
                _flowMasterDataContext.SubmitChanges();
                _flowProject.FlowProjectDataContext.SubmitChanges();

            }
            // An existing event reports completion here; an event that is still new after the loop
            // returns true below without calling Complete.
            if (!newGallery) {
                if (NotificationInfo != null) {
                    NotificationInfo.Update("Done Publishing Gallery");
                    NotificationInfo.Complete("Done Publishing Gallery");
                }
            }

            _flowProject.UpdateGalleryCounts();
            if (newGallery) {
                NotificationInfo.Update("Done Creating Gallery");
                return true;
            }

            // Files missing on disk are listed once after the loop, and only on the existing-event
            // path.
            if (missingFiles.Count > 0) {
                string missing = "";
                foreach (string missingFile in missingFiles) {
                    missing += missingFile + "\n";
                }
                _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    FlowMessageBox m = new FlowMessageBox("Missing Images", "This Gallery Has Missing Images: .\n\n" + missing);
                    m.CancelButtonVisible = false;
                    m.ShowDialog();
                }));
            }
            if (NotificationInfo != null) {
                NotificationInfo.Complete("Done Publishing Gallery");
            }

            return false;
        }

        /// <summary>
        /// Recognises the server's missing-images error text. The part after customMessage is
        /// stripped of angle brackets, quotes, slashes and square brackets and split on commas;
        /// each name is matched exactly or, ignoring case, with .png swapped for .JPG, so pose.png
        /// finds POSE.JPG. Matches are flagged as not online and their subjects for merge, then the
        /// user is asked to re-upload. Any other message returns false.
        /// </summary>
        private bool checkAndRepairMissingImages(string p) {
            if (p.Contains("Some of the images that should be included as part of the gallery are missing")) {
                //fix this by flagging images as not existing online.
                String missing = ExtensionUtility.Split(p, "customMessage")[1].Replace("<", "").Replace(">", "").Replace("\"", "").Replace("\\", "").Replace("/", "").Replace("[", "").Replace("]", "");
                logger.Error("Missing Image: " + missing);
                int countFound = 0;
                int countFlagged = 0;
                // countFound counts names taken from the message and countFlagged only those
                // matched locally; both numbers appear in the dialog.
                foreach (string fileName in ExtensionUtility.Split(missing, ",")) {
                    logger.Info("fixing a file: " + fileName);
                    countFound++;
                    _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                        // The lookup runs on the UI thread because it queries the project's data
                        // context.
                        SubjectImage si = _flowProject.FlowProjectDataContext.SubjectImages.FirstOrDefault(w => w.ImageFileName == fileName || w.ImageFileName.ToLower() == fileName.Replace(".png", ".JPG").ToLower());
                        if (si != null) {
                            countFlagged++;
                            si.ExistsInOnlineGallery = false;
                            si.Subject.FlagForMerge = true;
                        }
                    }));
                    logger.Info("fixed a file: " + fileName);
                }
                _flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    _flowProject.UpdateGalleryCounts();
                    _flowProject.FlowProjectDataContext.SubmitChanges();
                    FlowMessageBox m = new FlowMessageBox("Failed To Upload", "This Gallery contained missing images.\n" + countFlagged + " out of " + countFound + " Images have been flagged for upload again\n\nPlease re-upload this gallery");
                    m.CancelButtonVisible = false;
                    m.ShowDialog();
                }));
                return true;
            }

            return false;
        }

        /// <summary>
        /// GET with basic credentials plus the token and user headers and a 15-second timeout. A
        /// WebException is retried up to five attempts in total; after the fifth the method returns
        /// null, which callers handle as no data. postData is not sent.
        /// </summary>
        private string GetJson(string uri, string custId, string custPw, string postData) {
            logger.Info("e " + uri);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(custId, custPw);
            request.Headers.Add("IQ-TOKEN", "Flow");
            request.Headers.Add("x-iq-token", "IQ_TOKEN_PLACEHOLDER");
            request.Headers.Add("x-iq-user", custId);
            request.Timeout = 15000;
            request.Method = "GET";

            int tries = 0;
            while (tries < 5) {
                try {
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    string resp = reader.ReadToEnd();
                    reader.Close();

                    return resp;
                } catch (WebException) {
                    tries++;
                }

            }
            return null;
        }

        /// <summary>
        /// Requests upload details for one image by POST and returns the raw JSON. Callers pass an
        /// empty string, so the body is empty. GetResponse is tried up to 21 times with five-second
        /// pauses, and the 21st WebException is rethrown.
        /// </summary>
        private string RequestImageToken(string uri, string custId, string custPw, string postData) {
            logger.Info("f " + uri);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(custId, custPw);
            request.Headers.Add("IQ-TOKEN", "Flow");
            request.Headers.Add("x-iq-token", "IQ_TOKEN_PLACEHOLDER");
            request.Headers.Add("x-iq-user", custId);
            request.Timeout = 300000;
            request.Method = "POST";
            request.ContentType = "application/json";
            // The character count equals the byte count because the body is written as ASCII, one
            // byte per character.
            request.ContentLength = postData.Length;
            StreamWriter writer = new StreamWriter(request.GetRequestStream(), Encoding.ASCII);
            writer.Write(postData);
            writer.Close();
            HttpWebResponse response = null;
            int tries = 0;
            while (tries < 21) {
                try {
                    response = (HttpWebResponse)request.GetResponse();
                    break;
                } catch (WebException e) {
                    tries++;
                    if (tries == 21) {
                        throw e;
                    } else {
                        System.Threading.Thread.Sleep(5000);
                        continue;
                    }
                }
            }
            StreamReader reader = new StreamReader(response.GetResponseStream());
            string resp = reader.ReadToEnd();
            reader.Close();
            return resp;
        }

        /// <summary>
        /// Code to upload an image from the client to the server from sample code
        /// </summary>
        /// <param name="rootObject"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        private HttpStatusCode UploadImage(JsonObject rootObject, string username, string password, int rotation, System.Drawing.Image origBmp, bool isGreenScreen) {
            //make sure we have enough info to upload our image
            String postUrl = ((Dictionary<string, IJsonType>)rootObject)["upload-url"].ToString();
            // Uploads an in-memory bitmap to the signed URL from a token response by PUT with a
            // 180-second timeout. The copy is resized so its longer side equals the token's size
            // (1200 when absent) and encoded as PNG for green-screen images, JPEG otherwise. The
            // rotation argument is not applied; Begin rotates the bitmap first. origBmp stays
            // owned by the caller.
            logger.Info("uploading to this url: " + postUrl);
            int imageSize = 1200;
            if (((Dictionary<string, IJsonType>)rootObject).ContainsKey("size")) {
                imageSize = (int)((JsonNumber)((Dictionary<string, IJsonType>)rootObject)["size"]);
            }
            // Authorization, x-amz-storage-class, Date and Content-Type have to be present in
            // http-headers or the dictionary lookup throws; x-amz-acl is optional.
            JsonObject headersJO = (JsonObject)((Dictionary<string, IJsonType>)rootObject)["http-headers"];
            Dictionary<string, string> headersD = new Dictionary<string, string>();
            if (((Dictionary<string, IJsonType>)headersJO).Keys.Contains("x-amz-acl")) {
                headersD.Add("x-amz-acl", ((Dictionary<string, IJsonType>)headersJO)["x-amz-acl"].ToString());
            }
            headersD.Add("Authorization", ((Dictionary<string, IJsonType>)headersJO)["Authorization"].ToString());
            headersD.Add("x-amz-storage-class", ((Dictionary<string, IJsonType>)headersJO)["x-amz-storage-class"].ToString());
            headersD.Add("Date", ((Dictionary<string, IJsonType>)headersJO)["Date"].ToString());
            headersD.Add("Content-Type", ((Dictionary<string, IJsonType>)headersJO)["Content-Type"].ToString());
            logger.Info("about to make upload call");
            logger.Info("g " + postUrl);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(postUrl);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(username, password);
            request.Headers.Add("IQ-TOKEN", "Flow");
            request.Headers.Add("x-iq-token", "IQ_TOKEN_PLACEHOLDER");
            request.Headers.Add("x-iq-user", username);
            request.Timeout = 180000;
            request.Method = "PUT";
            //special handling for some headers
            //Authorization
            var mi = request.Headers.GetType().GetMethod("AddWithoutValidate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Date is a restricted header for HttpWebRequest, so it is added through the
            // non-public AddWithoutValidate method by reflection. The loop below skips Date, sets
            // Content-Type through its property and swallows errors from any other header.
            mi.Invoke(request.Headers, new[] { "Date", headersD["Date"] });
            request.ContentType = headersD["Content-Type"];
            foreach (String s in headersD.Keys) {
                try {
                    if (s == "Date") {
                        continue;
                    } else if (s == "Content-Type") {
                        request.ContentType = headersD["Content-Type"];
                    } else {
                        request.Headers.Add(s, headersD[s]);
                    }
                } catch (Exception) {
                }
            }
            _ = NotificationInfo.Message;

            //get image file
            System.Drawing.Image bmp = resizeImage(origBmp, imageSize);
            // Save leaves the stream at its end; ReadToEnd rewinds it to 0 before copying, and the
            // number of bytes written matches ContentLength.
            Stream fs = new MemoryStream();
            if (isGreenScreen) {
                bmp.Save(fs, ImageFormat.Png);
            } else {
                bmp.Save(fs, ImageFormat.Jpeg);
            }

            request.ContentLength = fs.Length;
            Stream getRequestStream = request.GetRequestStream();
            var bytes = ReadToEnd(fs);
            getRequestStream.Write(bytes, 0, (int)fs.Length);
            getRequestStream.Flush();
            HttpWebResponse response = null;
            try {
                // GetResponse throws WebException for error statuses such as 4xx and 5xx, so a
                // status returned here is one it did not treat as an error.
                response = (HttpWebResponse)request.GetResponse();
            } catch (Exception ex) {
                throw ex; //just re-throw this exception.
            }
            var responseCode = response.StatusCode;
            logger.Info("image upload response status: " + response.StatusCode.ToString() + " - " + response.StatusDescription);
            StreamReader reader = new StreamReader(response.GetResponseStream());
            String responseString = reader.ReadToEnd();
            logger.Info("image upload response text: " + responseString);
            reader.Close();
            // Only the resized copy is disposed here.
            bmp.Dispose();
            return responseCode;
        }

        /// <summary>
        /// Path-based variant used for backgrounds and the welcome image: it loads the file,
        /// resizes it as the other overload does, rotates by rotation (callers pass 0) and encodes
        /// PNG only for paths ending in .png. The timeout is 60 seconds.
        /// </summary>
        private HttpStatusCode UploadImage(JsonObject rootObject, string pathToImage, string username, string password, int rotation) {
            //make sure we have enough info to upload our image
            String postUrl = ((Dictionary<string, IJsonType>)rootObject)["upload-url"].ToString();
            int imageSize = 1200;
            if (((Dictionary<string, IJsonType>)rootObject).ContainsKey("size")) {
                imageSize = (int)((JsonNumber)((Dictionary<string, IJsonType>)rootObject)["size"]);
            }
            JsonObject headersJO = (JsonObject)((Dictionary<string, IJsonType>)rootObject)["http-headers"];
            Dictionary<string, string> headersD = new Dictionary<string, string>();
            if (((Dictionary<string, IJsonType>)headersJO).Keys.Contains("x-amz-acl")) {
                headersD.Add("x-amz-acl", ((Dictionary<string, IJsonType>)headersJO)["x-amz-acl"].ToString());
            }
            headersD.Add("Authorization", ((Dictionary<string, IJsonType>)headersJO)["Authorization"].ToString());
            headersD.Add("x-amz-storage-class", ((Dictionary<string, IJsonType>)headersJO)["x-amz-storage-class"].ToString());
            headersD.Add("Date", ((Dictionary<string, IJsonType>)headersJO)["Date"].ToString());
            headersD.Add("Content-Type", ((Dictionary<string, IJsonType>)headersJO)["Content-Type"].ToString());
            logger.Info("h " + postUrl);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(postUrl);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(username, password);
            request.Headers.Add("IQ-TOKEN", "Flow");
            request.Headers.Add("x-iq-token", "IQ_TOKEN_PLACEHOLDER");
            request.Headers.Add("x-iq-user", username);
            request.Timeout = 60000;
            request.Method = "PUT";
            //special handling for some headers
            //Authorization
            var mi = request.Headers.GetType().GetMethod("AddWithoutValidate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            mi.Invoke(request.Headers, new[] { "Date", headersD["Date"] });
            request.ContentType = headersD["Content-Type"];
            foreach (String s in headersD.Keys) {
                try {
                    if (s == "Date") {
                        continue;
                    } else if (s == "Content-Type") {
                        request.ContentType = headersD["Content-Type"];
                    } else {
                        request.Headers.Add(s, headersD[s]);
                    }
                } catch (Exception) {
                }
            }

            //get image file
            System.Drawing.Image bmp = resizeImage(new Bitmap(pathToImage), imageSize);
            if (rotation == 90) {
                bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
            } else if (rotation == 180) {
                bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
            } else if (rotation == 270) {
                bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
            }
            Stream fs = new MemoryStream();
            if (pathToImage.ToLower().EndsWith(".png")) {
                bmp.Save(fs, ImageFormat.Png);
            } else {
                bmp.Save(fs, ImageFormat.Jpeg);
            }


            request.ContentLength = fs.Length;
            Stream getRequestStream = request.GetRequestStream();
            var bytes = ReadToEnd(fs);
            getRequestStream.Write(bytes, 0, (int)fs.Length);
            getRequestStream.Flush();

            HttpWebResponse response = null;
            try {
                response = (HttpWebResponse)request.GetResponse();
            } catch (Exception ex) {
                throw ex; //just re-throw this exception.
            }
            StreamReader reader = new StreamReader(response.GetResponseStream());
            reader.ReadToEnd();
            reader.Close();
            bmp.Dispose();

            return response.StatusCode;
        }

        /// <summary>
        /// Builds the price sheet: a Packages category with one entry per package shown online,
        /// each listing an optional download product and one product per composition, plus a
        /// background category for green screen. Product images and category requirements come from
        /// existingPSJson when present. An error while building packages is logged and shown, and
        /// the sheet is returned without the rest.
        /// </summary>
        private JsonObject GenerateGalleryPriceSheetJson(string pricesheetID, bool isGreenScreen) {
            logger.Info("Begin Generate Pricesheet");
            JsonObject psJson = new JsonObject();
            JsonArray catsArray = new JsonArray();
            ((Dictionary<string, IJsonType>)psJson).Add("categories", catsArray);
            // ID 0 stands for a sheet not yet on the server; otherwise the stored ID text has to
            // parse as an integer.
            if (String.IsNullOrEmpty(pricesheetID)) {
                psJson.Add("id", 0);
            } else {
                psJson.Add("id", Convert.ToInt32(pricesheetID));
            }
            psJson.Add("name", _flowProject.FlowCatalog.FlowCatalogDesc);
            psJson.Add("lab-id", 1);
            // Local time, written as year-month-day hour:minute:second.
            psJson.Add("last-modified", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            psJson.Add("orderfulfillment-type", "full-control");
            psJson.Add("type", "standard");
            psJson.Add("version", 2);
            //do package

            try {
                JsonObject packageCatJson = new JsonObject();
                catsArray.Add(packageCatJson);
                packageCatJson.Add("name", "Packages");
                packageCatJson.Add("required", "none");

                JsonArray packagesArray = new JsonArray(); //[]

                //go through every package
                logger.Info("Pricesheet - Found " + _flowProject.FlowCatalog.ProductPackages.Count() + " Packages");

                // Non-null required and min-order-amount values of each existing category
                // overwrite the Packages defaults; with several categories the last one that has a
                // value wins.
                if (existingPSJson != null) {
                    foreach (JsonObject existingCatJson in (JsonArray)((Dictionary<string, IJsonType>)existingPSJson)["categories"]) {
                        if (((Dictionary<string, IJsonType>)existingCatJson).ContainsKey("required")) {
                            if (((Dictionary<string, IJsonType>)existingCatJson)["required"].JsonTypeCode != JsonTypeCode.Null) {
                                ((Dictionary<string, IJsonType>)packageCatJson).Remove("required"); //never set this to null
                                ((Dictionary<string, IJsonType>)packageCatJson).Add("required", ((Dictionary<string, IJsonType>)existingCatJson)["required"]);
                            }
                        }
                        if (((Dictionary<string, IJsonType>)existingCatJson).ContainsKey("min-order-amount")) {
                            if (((Dictionary<string, IJsonType>)existingCatJson)["min-order-amount"].JsonTypeCode != JsonTypeCode.Null) {
                                ((Dictionary<string, IJsonType>)packageCatJson).Remove("min-order-amount"); //never set this to null
                                ((Dictionary<string, IJsonType>)packageCatJson).Add("min-order-amount", (JsonNumber)((Dictionary<string, IJsonType>)existingCatJson)["min-order-amount"]);
                            }
                        }
                    }
                }
                foreach (ProductPackage p in _flowProject.FlowCatalog.ProductPackages) {
                    logger.Info("Pricesheet - Adding Package: " + p.ProductPackageDesc);
                    // Hidden packages are left out entirely, the same ones the price check in
                    // Begin skips.
                    if (!p.ShowInOnlinePricesheet) {
                        logger.Info("Pricesheet - Adding Package: " + p.ProductPackageDesc + "DO NOT SHOW IN PRICESHEET");
                        continue;
                    }

                    // The existing package is found by package ID across all existing categories;
                    // the break ends only the current category's scan, so a later category's match
                    // replaces an earlier one.
                    JsonObject existingPackageJson = null;
                    if (existingPSJson != null) {
                        foreach (JsonObject existingCatJson in (JsonArray)((Dictionary<string, IJsonType>)existingPSJson)["categories"]) {
                            foreach (JsonObject existingPackageCandidate in (JsonArray)((Dictionary<string, IJsonType>)existingCatJson)["products"]) {
                                if (((Dictionary<string, IJsonType>)existingPackageCandidate)["id"] as JsonNumber == p.ProductPackageID) {
                                    existingPackageJson = existingPackageCandidate;
                                    break;
                                }
                            }
                        }
                    }
                    //package json
                    JsonObject packageProductJson = new JsonObject();
                    logger.Info("Pricesheet - " + p.ProductPackageDesc + " : starting package");
                    packageProductJson.Add("description", p.ProductPackageDesc);
                    packageProductJson.Add("type", "package");
                    // The package ID serves as id, lab-product-id and ref-id, which is how the
                    // next run finds this package in the server copy.
                    packageProductJson.Add("lab-product-id", p.ProductPackageID);
                    packageProductJson.Add("id", p.ProductPackageID);
                    packageProductJson.Add("price", Convert.ToDouble(p.Price));
                    logger.Info("Pricesheet - " + p.ProductPackageDesc + " : look for existing product image");
                    if (existingPackageJson != null && ((Dictionary<string, IJsonType>)existingPackageJson)["product-image"] != null) {
                        ((Dictionary<string, IJsonType>)packageProductJson).Add("product-image", ((Dictionary<string, IJsonType>)existingPackageJson)["product-image"]);
                    } else {
                        ((Dictionary<string, IJsonType>)packageProductJson).Add("product-image", JsonNull.Null);
                    }
                    packageProductJson.Add("ref-id", p.ProductPackageID);
                    packageProductJson.Add("name", p.ProductPackageDesc);
                    // OneImagePerPackage needs a value, since Value on a null nullable throws.
                    // Both branches include one image; only additional images are switched.
                    if (_projectGallery.OneImagePerPackage.Value) {
                        packageProductJson.Add("allow-additional-images", false);
                        packageProductJson.Add("included-images", 1);
                    } else {
                        packageProductJson.Add("allow-additional-images", true);
                        packageProductJson.Add("included-images", 1);
                    }
                    packageProductJson.Add("multi-image-surcharge", 0d);
                    packageProductJson.Add("multi-image-surcharge-type", "noSurcharge");
                    JsonArray pOptionGroupsJson = new JsonArray();
                    packageProductJson.Add("option-groups", pOptionGroupsJson);
                    JsonArray productsArray = new JsonArray();


                    //add product - digital download
                    if (p.DigitalDownload != null && p.DigitalDownload != "None" && p.DigitalDownload.Length > 0) {
                        // Added when DigitalDownload is set, non-empty and not None. The size
                        // prefix picks the codes: 400 gives iq-id 501, 800 gives 502, 1200 gives
                        // 503; any other text gets neither iq-id nor size.
                        logger.Info("Pricesheet - " + p.ProductPackageDesc + " : adding digital download");
                        JsonObject productJson = new JsonObject();
                        productsArray.Add(productJson);
                        //Product definition
                        productJson.Add("type", "image-download");
                        productJson.Add("lab-product-id", 1);
                        // Fresh 5-digit ticket strings are drawn on every generation, so product
                        // IDs differ between runs; existing products are therefore matched by
                        // ref-id and description.
                        productJson.Add("id", TicketGenerator.GenerateNumericTicketString(5));
                        productJson.Add("price", 0);
                        productJson.Add("product-image", JsonNull.Null);
                        productJson.Add("ref-id", JsonNull.Null);
                        productJson.Add("description", "Image Download (" + p.DigitalDownload + ")");
                        productJson.Add("name", "Image Download (" + p.DigitalDownload + ")");
                        JsonArray pOptionGroupsposterJson = new JsonArray();
                        productJson.Add("option-groups", pOptionGroupsposterJson);
                        productJson.Add("package-units", 0);
                        productJson.Add("min-images", 0);
                        productJson.Add("max-images", 0);
                        if (p.DigitalDownload.StartsWith("400")) {
                            productJson.Add("iq-id", 501);
                            productJson.Add("size", "400");
                        } else if (p.DigitalDownload.StartsWith("800")) {
                            productJson.Add("iq-id", 502);
                            productJson.Add("size", "800");
                        } else if (p.DigitalDownload.StartsWith("1200")) {
                            productJson.Add("iq-id", 503);
                            productJson.Add("size", "1200");
                        }
                        productJson.Add("iq-price", 1);
                        productJson.Add("full-resolution", false);
                        productJson.Add("download-type", "single");
                        productJson.Add("is-customizable", false);
                    }

                    //go through compositions
                    foreach (ProductPackageComposition c in p.ProductPackageCompositions) {
                        logger.Info("Pricesheet - " + p.ProductPackageDesc + " : adding product");
                        NordaTiaProduct iq = c.NordaTiaProduct;
                        logger.Info("Pricesheet - " + c.NordaTiaProduct.Label + " : checking for existing product images");
                        JsonObject existingProduct = null;
                        // An existing product matches when its ref-id equals the product key and
                        // its description equals the composition label; lookup errors are ignored
                        // and leave no match.
                        try {
                            if (existingPackageJson != null) {
                                foreach (JsonObject existingProductCandidate in (JsonArray)((Dictionary<string, IJsonType>)existingPackageJson)["products"]) {

                                    if ((((Dictionary<string, IJsonType>)existingProductCandidate)["ref-id"] as JsonString) == (iq.PrimaryKey.ToString())
                                        && (((Dictionary<string, IJsonType>)existingProductCandidate)["description"] as JsonString) == (c.DisplayLabel)) {
                                        existingProduct = existingProductCandidate;
                                        break;
                                    }
                                }
                            }
                        } catch (Exception) {

                        }

                        logger.Info("Pricesheet - " + c.NordaTiaProduct.Label + " : create actual product object");
                        JsonObject productJson = new JsonObject();

                        productsArray.Add(productJson);
                        //Product definition
                        //productType = .print or non print
                        if (iq.NordaTiaProductNodes.Any(n => n.NodeType == NordaTiaProductNodeType.Product)) {
                            // Products with any node of type Product are sent as product, all
                            // others as non-print-product.
                            productJson.Add("type", "product");
                        } else {
                            productJson.Add("type", "non-print-product");
                        }
                        productJson.Add("lab-product-id", iq.PrimaryKey);
                        productJson.Add("id", TicketGenerator.GenerateNumericTicketString(5));
                        // Height and Width both need values; Value on a null nullable throws.
                        productJson.Add("height", Convert.ToDouble(iq.Height.Value));
                        productJson.Add("price", 0);

                        logger.Info("Pricesheet - " + c.NordaTiaProduct.Label + " : apply existing product images (if exist)");
                        if (existingProduct != null && ((Dictionary<string, IJsonType>)existingProduct)["product-image"] != null) {
                            ((Dictionary<string, IJsonType>)productJson).Add("product-image", ((Dictionary<string, IJsonType>)existingProduct)["product-image"]);
                        } else {
                            ((Dictionary<string, IJsonType>)productJson).Add("product-image", JsonNull.Null);
                        }
                        logger.Info("Pricesheet - " + c.NordaTiaProduct.Label + " : adding ref-id");
                        productJson.Add("ref-id", iq.PrimaryKey);
                        productJson.Add("description", c.DisplayLabel);
                        productJson.Add("width", Convert.ToDouble(iq.Width.Value));
                        // The quantity is appended to the name, so label 5x7 with quantity 2
                        // becomes "5x7 x 2".
                        productJson.Add("name", c.DisplayLabel + " x " + c.Quantity);

                        logger.Info("Pricesheet - " + c.NordaTiaProduct.Label + " : adding product Options");
                        JsonArray pOptionGroupsposterJson = new JsonArray();
                        productJson.Add("option-groups", pOptionGroupsposterJson);
                        productJson.Add("is-customizable", true);

                    }

                    logger.Info("Pricesheet - " + p.ProductPackageDesc + " : adding product list to package");
                    ((Dictionary<string, IJsonType>)packageProductJson).Add("products", productsArray);
                    // Packages themselves are not customizable; their print products are marked
                    // customizable above.
                    packageProductJson.Add("is-customizable", false);

                    logger.Info("Pricesheet - " + p.ProductPackageDesc + " : adding package to the list of packages");
                    packagesArray.Add(packageProductJson);

                }
                logger.Info("Pricesheet - adding list of packages to the main product node");
                ((Dictionary<string, IJsonType>)packageCatJson).Add("products", packagesArray);
            } catch (Exception ex) {
                // An exception leaves the Packages category as built so far, possibly without its
                // products array; the sheet is still returned and posted.
                string mes = ex.Message;
                logger.Error("Pricesheet - ERROR - " + mes);
                new FlowMessageBox("Problem With PriceSheet", mes) { CancelButtonVisible = false }.ShowDialog();
            }

            if (isGreenScreen) {
                logger.Info("Pricesheet - Adding Backgrounds now");

                // Background category named iq_background_category with two products: free
                // backgrounds (id 31, price 0) and premium ones (id 32, priced by the
                // PremiumBackgroundPrice preference). Each background is listed by file name and
                // placed by IsPremium.
                JsonObject pSJson = new JsonObject();
                catsArray.Add(pSJson);
                pSJson.Add("name", "iq_background_category");
                JsonArray psCatJson = new JsonArray();
                pSJson.Add("products", psCatJson);
                JsonObject freeBackgroundJson = new JsonObject();
                psCatJson.Add(freeBackgroundJson);
                JsonArray backgroundsArray = new JsonArray();
                freeBackgroundJson.Add("backgrounds", backgroundsArray);
                foreach (GreenScreenBackground bg in _flowMasterDataContext.GreenScreenBackgrounds) {
                    if (!bg.IsPremium) { //separate free backgrounds from premium ones
                        backgroundsArray.Add(bg.FileName);
                    }
                }

                freeBackgroundJson.Add("description", JsonNull.Null);
                freeBackgroundJson.Add("id", 31);
                freeBackgroundJson.Add("is-customizable", false);
                freeBackgroundJson.Add("lab-product-id", 0);
                freeBackgroundJson.Add("name", "Choose Your Background");
                freeBackgroundJson.Add("option-groups", new JsonArray());
                freeBackgroundJson.Add("price", 0);
                freeBackgroundJson.Add("product-image", JsonNull.Null);
                freeBackgroundJson.Add("ref-id", JsonNull.Null);
                freeBackgroundJson.Add("type", "backgrounds");
                pSJson.Add("required", "none");

                logger.Info("Pricesheet - Adding Premium Backgrounds now");
                JsonObject premBackgroundJson = new JsonObject();
                psCatJson.Add(premBackgroundJson);
                JsonArray premBackgroundsArray = new JsonArray();
                premBackgroundJson.Add("backgrounds", premBackgroundsArray);
                foreach (GreenScreenBackground bg in _flowMasterDataContext.GreenScreenBackgrounds) {
                    if (bg.IsPremium) { //separate free backgrounds from premium ones
                        premBackgroundsArray.Add(bg.FileName);
                    }
                }

                premBackgroundJson.Add("description", JsonNull.Null);
                premBackgroundJson.Add("id", 32);
                premBackgroundJson.Add("is-customizable", false);
                premBackgroundJson.Add("lab-product-id", 0);
                premBackgroundJson.Add("name", "Choose Your Background");
                premBackgroundJson.Add("option-groups", new JsonArray());
                premBackgroundJson.Add("price", _flowMasterDataContext.PreferenceManager.Edit.PremiumBackgroundPrice);
                premBackgroundJson.Add("product-image", JsonNull.Null);
                premBackgroundJson.Add("ref-id", JsonNull.Null);
                premBackgroundJson.Add("type", "backgrounds");
            }
            return psJson;
        }

        /// <summary>
        /// Builds the event definition: identity and dates, welcome text and image, watermark, a
        /// galleryConfig with shipping, handling, tax and display settings, the embedded price
        /// sheet and, except for a new event, one entry per batch subject with its images and
        /// yearbook picks. Subjects without a ticket code get one generated here.
        /// </summary>
        public JsonObject GenerateGalleryJson(string eventID, JsonObject galleryPricesheet, bool isGreenScreen, bool isNewGallery, List<Subject> CurrentSubjectBatch, JsonNumber existingGalleryCode, JsonNumber marketingCampaignId, List<KeyValuePair<string, string>> GalleryCodes) {
            string studioName = _flowMasterDataContext.Organizations.First(o => o.OrganizationID == _flowProject.StudioID).OrganizationName; //no longer using this

            JsonObject galleryJson = new JsonObject();
            galleryJson.Add("num-yearbook-selection", allowableYearbookSelections);

            ((Dictionary<string, IJsonType>)galleryJson).Add("creationDate", JsonNull.Null);
            ((Dictionary<string, IJsonType>)galleryJson).Add("customDataSpec", JsonNull.Null);
            galleryJson.Add("eventType", "subject");
            galleryJson.Add("eventID", eventID);
            galleryJson.Add("title", _projectGallery.GalleryName);
            // Dates are sent as yyyyMMdd text, or JSON null when unset.
            if (_projectGallery.EventDate == null) {
                ((Dictionary<string, IJsonType>)galleryJson).Add("eventDate", JsonNull.Null);
            } else {
                galleryJson.Add("eventDate", _projectGallery.EventDate.Value.ToString("yyyyMMdd"));
            }
            if(_projectGallery.ExpirationDate == null) {
                ((Dictionary<string, IJsonType>)galleryJson).Add("expirationDate", JsonNull.Null);
            } else {
                galleryJson.Add("expirationDate", _projectGallery.ExpirationDate.Value.ToString("yyyyMMdd"));
            }
            galleryJson.Add("keyword", _projectGallery.Keyword);
            galleryJson.Add("eventPassword", _projectGallery.GalleryPassword);
            ((Dictionary<string, IJsonType>)galleryJson).Add("gallery-code", existingGalleryCode);
            // marketingCampaignId is 0 for a new event or an event without a campaign, and then
            // the field is left out.
            if (marketingCampaignId.Value > 0) {
                ((Dictionary<string, IJsonType>)galleryJson).Add("marketing-campaign-id", marketingCampaignId);
            }
            galleryJson.Add("order-fulfillment", "full-control");

            galleryJson.Add("welcomeMessage", _projectGallery.WelcomeText);

            galleryJson.Add("isGreenScreen", isGreenScreen);
            ((Dictionary<string, IJsonType>)galleryJson).Add("hiResImageLocationType", JsonNull.Null);
            galleryJson.Add("pricesheet-id", _projectGallery.PricesheetID);
            galleryJson.Add("requiresPasswordChange", false);
            // A missing welcome file is sent as welcome.jpg; spaces in a real file name are sent
            // as %20.
            if (File.Exists(_projectGallery.WelcomeImage)) {
                galleryJson.Add("welcomeImage", new FileInfo(_projectGallery.WelcomeImage).Name.Replace(" ", "%20"));
            } else {
                galleryJson.Add("welcomeImage", "welcome.jpg");
            }
            galleryJson.Add("eventStatus", "draft");
            galleryJson.Add("folder", eventID);

            //GalleryConfig
            galleryJson.Add("useGalleryConfig", true);
            // A watermark not ending in a space gets one appended, so Proof is sent as "Proof ".
            string watermarktxt = _projectGallery.WatermarkText;
            if (watermarktxt.EndsWith(" ")) {
                watermarktxt.TrimEnd();
            } else {
                watermarktxt += " "; 
            }
            galleryJson.Add("watermark", watermarktxt);
            galleryJson.Add("watermark-position", _projectGallery.WatermarkLocation);
            
            JsonObject galleryConfigJson = new JsonObject();
            // Checked in order direct, pickup, customer choice; when none is set the type falls
            // back to pickup.
            if (_projectGallery.DirectShip == true) {
                galleryConfigJson.Add("shipmentType", "direct");
            } else if (_projectGallery.PickupShip == true) {
                galleryConfigJson.Add("shipmentType", "pickup");
            } else if (_projectGallery.CustomerChoiceShip == true) {
                galleryConfigJson.Add("shipmentType", "choice");
            } else {
                galleryConfigJson.Add("shipmentType", "pickup");
            }
            // shipStartDate is a yyyyMMdd date when switch shipping is on, JSON null otherwise.
            if (SwitchShippingEnabled) {
                string switchShipDate = _projectGallery.SwitchShippingDate.Value.ToString("yyyyMMdd");
                galleryConfigJson.Add("shipStartDate", switchShipDate);
            } else {
                galleryConfigJson.Add("shipStartDate", (string)null);
            }
            // ShippingCost, HandlingCost and TaxRate need values, since each is read through
            // Value.
            galleryConfigJson.Add("shipping", Convert.ToDouble(_projectGallery.ShippingCost.Value));
            // Percent handling is sent as a fraction, so 5 becomes 0.05; a flat amount is sent
            // unchanged. Tax is always converted this way, so 7.5 becomes 0.075.
            if (_projectGallery.HandlingRateType == "percent") {
                galleryConfigJson.Add("handling", Convert.ToDouble(_projectGallery.HandlingCost.Value) / 100d);
            } else {
                galleryConfigJson.Add("handling", Convert.ToDouble(_projectGallery.HandlingCost.Value));
            }
            galleryConfigJson.Add("tax", Convert.ToDouble(_projectGallery.TaxRate.Value) / 100d);
            galleryConfigJson.Add("tax-shipping", _projectGallery.TaxShipping);
            galleryConfigJson.Add("show-bw-sepia", _projectGallery.ShowBWSepia);
            galleryConfigJson.Add("pickupLabel", _projectGallery.PickupText);
            galleryConfigJson.Add("default-show-image-names", _projectGallery.DefaultShowImageName);
            galleryConfigJson.Add("disable-croping", _projectGallery.DisableCropping);
            galleryConfigJson.Add("handling-label", _projectGallery.HandlingLabel);
            galleryConfigJson.Add("handling-rate-type", _projectGallery.HandlingRateType);
            // Unset minimum order amount is sent as 1.
            if (_projectGallery.MinOrderAmount == null) {
                galleryConfigJson.Add("min-order-amount", 1d);
            } else {
                galleryConfigJson.Add("min-order-amount", Convert.ToDouble(_projectGallery.MinOrderAmount.Value)); //needs to accept decimal
            }
            galleryConfigJson.Add("order-thankyou-message", _projectGallery.OrderThankyouMessage);
            galleryConfigJson.Add("shipping-label", _projectGallery.ShippingLabel);
            galleryConfigJson.Add("tax-all-orders", _projectGallery.TaxAllOrders);
            galleryConfigJson.Add("tax-label", _projectGallery.TaxLabel);
            galleryConfigJson.Add("theme", _projectGallery.Theme);
            galleryConfigJson.Add("wallpaper", _projectGallery.Wallpaper);

            galleryJson.Add("galleryConfig", galleryConfigJson);

            galleryJson.Add("groups", new JsonArray());
            // The price sheet is embedded whole, with the server ID already set by Begin.
            galleryJson.Add("pricesheet", galleryPricesheet);
            JsonArray subjectsJson = new JsonArray();

            // A new event is sent with an empty subjects array; subjects follow once the event
            // exists.
            if (!isNewGallery) {
                foreach (Subject sub in CurrentSubjectBatch) {
                    SubjectImage posterImage = null;
                    SubjectImage spareImage = null;
                    // Each yearbook selection is the first image assigned the type yearbook pose
                    // or yearbook pose 2, compared ignoring case; without one the field is null.
                    if (sub.SubjectImages.Any(si => si.SubjectImageTypeList.Any(sit => (sit.ProjectImageType.ImageTypeDesc.ToLower() == "yearbook pose") && sit.IsAssigned))) {
                        posterImage = sub.SubjectImages.First(si => si.SubjectImageTypeList.Any(sit => (sit.ProjectImageType.ImageTypeDesc.ToLower() == "yearbook pose") && sit.IsAssigned));
                    }
                    if (sub.SubjectImages.Any(si => si.SubjectImageTypeList.Any(sit => (sit.ProjectImageType.ImageTypeDesc.ToLower() == "yearbook pose 2") && sit.IsAssigned))) {
                        spareImage = sub.SubjectImages.First(si => si.SubjectImageTypeList.Any(sit => (sit.ProjectImageType.ImageTypeDesc.ToLower() == "yearbook pose 2") && sit.IsAssigned));
                    }

                    JsonObject subjectJson = new JsonObject();
                    subjectJson.Add("name", sub.FormalFullName);
                    subjectJson.Add("custom1", sub.TicketCode);
                    ((Dictionary<string, IJsonType>)subjectJson).Add("address", JsonNull.Null);
                    ((Dictionary<string, IJsonType>)subjectJson).Add("city", JsonNull.Null);
                    ((Dictionary<string, IJsonType>)subjectJson).Add("custom2", JsonNull.Null);

                    ((Dictionary<string, IJsonType>)subjectJson).Add("email", JsonNull.Null);


                    JsonArray imageArray;
                    // The gallery code the server holds for this ticket code is sent back; without
                    // one the field is null.
                    if (GalleryCodes.Any(kvp => kvp.Key == sub.TicketCode)) {
                        var kvpair = GalleryCodes.FirstOrDefault(kvp => kvp.Key == sub.TicketCode);
                        subjectJson.Add("gallery-code", kvpair.Value);
                    } else {
                        ((Dictionary<string, IJsonType>)subjectJson).Add("gallery-code", JsonNull.Null);
                    }

                    ((Dictionary<string, IJsonType>)subjectJson).Add("group-name", JsonNull.Null);
                    ((Dictionary<string, IJsonType>)subjectJson).Add("id", JsonNull.Null);


                    ((Dictionary<string, IJsonType>)subjectJson).Add("phone", JsonNull.Null);
                    ((Dictionary<string, IJsonType>)subjectJson).Add("photo-safe-id", JsonNull.Null);
                    ((Dictionary<string, IJsonType>)subjectJson).Add("refNo", JsonNull.Null);
                    ((Dictionary<string, IJsonType>)subjectJson).Add("state", JsonNull.Null);
                    ((Dictionary<string, IJsonType>)subjectJson).Add("year", JsonNull.Null);

                    if (posterImage == null) {
                        ((Dictionary<string, IJsonType>)subjectJson).Add("yearbook-selection-1", JsonNull.Null);
                    } else {
                        subjectJson.Add("yearbook-selection-1", posterImage.ImageFileName);
                    }
                    if (spareImage == null) {
                        ((Dictionary<string, IJsonType>)subjectJson).Add("yearbook-selection-2", JsonNull.Null);
                    } else {
                        subjectJson.Add("yearbook-selection-2", spareImage.ImageFileName);
                    }
                    ((Dictionary<string, IJsonType>)subjectJson).Add("zip", JsonNull.Null);

                    // A subject without a ticket code gets an 8-character one and is flagged for
                    // merge, but this payload contains no code field for it.
                    if (sub.TicketCode == null || sub.TicketCode.Length == 0) {
                        sub.TicketCode = TicketGenerator.GenerateTicketString(8);
                        sub.FlagForMerge = true;
                    } else {
                        subjectJson.Add("code", sub.TicketCode);
                    }


                    imageArray = new JsonArray();
                    foreach (SubjectImage si in sub.ImageList) {
                        // Only images whose full-resolution file exists are listed. For images
                        // with green-screen settings, .jpg or .JPG in the name is replaced with
                        // .png.
                        if (File.Exists(si.ImagePathFullRes)) {
                            if (isGreenScreen && !String.IsNullOrEmpty(si.GreenScreenSettings)) {
                                imageArray.Add(si.ImageFileName.Replace(".jpg", ".png").Replace(".JPG", ".png"));
                            } else {
                                imageArray.Add(si.ImageFileName);
                            }
                        }
                    }
                    ((Dictionary<string, IJsonType>)subjectJson).Add("images", imageArray);
                    subjectsJson.Add(subjectJson);

                }
            }
            ((Dictionary<string, IJsonType>)galleryJson).Add("subjects", subjectsJson);
            return galleryJson;
        }

        /// <summary>
        /// Sends a JSON body by PUT or POST with a ten-minute timeout and returns the response text
        /// and headers. A WebException becomes a plain Exception whose message is the HTTP status
        /// description, or the exception message without an HTTP response, then a blank line,
        /// Details: and the trimmed body. Begin and checkAndRepairMissingImages read that text.
        /// </summary>
        public string PostPendingEvent(string uri, string username, string password, string postData, bool doPUT, out WebHeaderCollection headers) {
            logger.Info("i " + uri);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(username, password);
            request.Headers.Add("IQ-TOKEN", "Flow");
            request.Headers.Add("x-iq-token", "IQ_TOKEN_PLACEHOLDER");
            request.Headers.Add("x-iq-user", username);
            request.Timeout = 600000;
            if (doPUT) {
                request.Method = "PUT";
            } else {
                request.Method = "POST";
            }
            request.ContentType = "application/json";
            // As in RequestImageToken, the ASCII writer keeps one byte per character, so the
            // length matches.
            request.ContentLength = postData.Length;
            StreamWriter writer = new StreamWriter(request.GetRequestStream(), Encoding.ASCII);
            writer.Write(postData);
            writer.Close();
            HttpWebResponse response;
            try {
                response = (HttpWebResponse)request.GetResponse();
            } catch (Exception ex) {
                if (ex.GetType() == typeof(WebException)) {
                    WebException we = (WebException)ex;
                    String resp = "";
                    if (we.Response != null) {
                        using (var stream = we.Response.GetResponseStream())
                        using (var reader = new StreamReader(stream)) {
                            resp = reader.ReadToEnd().Trim();
                        }
                    }
                    string status = we.Response is HttpWebResponse ? ((HttpWebResponse)we.Response).StatusDescription : we.Message;
                    throw new Exception(status + "\n\nDetails: " + resp);
                } else if (ex.GetType() == typeof(TimeoutException)) {
                    TimeoutException te = (TimeoutException)ex;
                    logger.Info("Hit Timeout Exception");

                    throw te;
                }

                throw ex;
            }
            headers = response.Headers;
            StreamReader reader2 = new StreamReader(response.GetResponseStream());
            string resp2 = reader2.ReadToEnd();
            reader2.Close();
            return resp2;
        }

        /// <summary>
        /// GETs the install code with a ten-second timeout and returns the raw body; a WebException
        /// yields an empty string, which Begin handles as failure.
        /// </summary>
        public string GetInstallID(string installCodeUri, string custId, string custPw) {
            logger.Info("j " + installCodeUri);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(installCodeUri);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(custId, custPw);
            request.Headers.Add("IQ-TOKEN", "Flow");
            request.Headers.Add("x-iq-token", "IQ_TOKEN_PLACEHOLDER");
            request.Headers.Add("x-iq-user", custId);
            request.Method = "GET";
            request.Timeout = 10000;
            HttpWebResponse response;
            try {
                response = (HttpWebResponse)request.GetResponse();
            } catch (WebException) {
                return "";
            }
            StreamReader reader = new StreamReader(response.GetResponseStream());
            string resp = reader.ReadToEnd();
            reader.Close();
            return resp;
        }

        /// <summary>
        /// This is the function that post the users login before submitting a new gallery
        /// </summary>
        /// <param name="loginUri"></param>
        /// <param name="un"></param>
        /// <param name="pw"></param>
        public HttpStatusCode PostToUri(string loginUri, string un, string pw) {
            // Credential check with an empty PUT to the auth endpoint and a 30-second timeout. A
            // WebException whose message contains 304 maps to NotModified, any other WebException
            // to Unauthorized; otherwise the real status is returned.
            logger.Info("k " + loginUri);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(loginUri);
            request.KeepAlive = false;
            request.Credentials = new NetworkCredential(un, pw);
            request.Headers.Add("IQ-TOKEN", "Flow");
            request.Headers.Add("x-iq-token", "IQ_TOKEN_PLACEHOLDER");
            request.Headers.Add("x-iq-user", un);
            request.Timeout = 30000;
            request.Method = "PUT";
            HttpWebResponse response;
            try {
                response = (HttpWebResponse)request.GetResponse();
            } catch (WebException ex) {
                if (ex.Message.Contains("304")) {
                    return HttpStatusCode.NotModified;
                }
                return HttpStatusCode.Unauthorized;
            }
            return response.StatusCode;
        }

        /// <summary>
        /// Scales so the longer side becomes iSize while keeping the aspect ratio, enlarging small
        /// images too. 3000x2000 at 1200 gives ratio 0.4 and 1200x800; 600x400 also gives 1200x800;
        /// a square 2000x2000 matches neither branch and becomes 1200x1200. The result is a new
        /// bitmap for the caller to dispose; the source is not modified.
        /// </summary>
        private static System.Drawing.Image resizeImage(System.Drawing.Image imgToResize, int iSize) {
            //Get the image current width
            int sourceWidth = imgToResize.Width;
            //Get the image current height
            int sourceHeight = imgToResize.Height;

            System.Drawing.Size newSize = new System.Drawing.Size(iSize, iSize);
            if (sourceWidth > sourceHeight) {
                float ratio = (float)iSize / (float)sourceWidth;
                newSize.Width = iSize;
                newSize.Height = Convert.ToInt32(sourceHeight * ratio);
            }

            if (sourceWidth < sourceHeight) {
                float ratio = (float)iSize / (float)sourceHeight;
                newSize.Height = iSize;
                newSize.Width = Convert.ToInt32(sourceWidth * ratio);
            }

            // The smaller of the two ratios is applied to both sides and the result is truncated:
            // 2999x2000 at 1200 gives 1200x800 above, ratios 0.40013 and 0.4, and ends as
            // 1199x800.
            float differenceRatio = 0;
            float differenceRatioHeight = 0;
            float differenceRatioWidth = 0;
            differenceRatioWidth = (float)newSize.Width / (float)sourceWidth;
            differenceRatioHeight = (float)newSize.Height / (float)sourceHeight;
            if (differenceRatioHeight < differenceRatioWidth) {
                differenceRatio = differenceRatioHeight;
            } else {
                differenceRatio = differenceRatioWidth;
            }
            //New Width
            int destWidth = (int)(sourceWidth * differenceRatio);
            //New Height
            int destHeight = (int)(sourceHeight * differenceRatio);


            Bitmap b = new Bitmap(destWidth, destHeight);
            Graphics g = Graphics.FromImage(b);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            //Draw image with new width and heigth
            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            g.Dispose();
            return b;
        }

        /// <summary>
        /// Turns fractional crop values into a pixel rectangle, trimming width and height so it
        /// ends inside the image. For rotation 90 or 270 the rectangle is mapped into the other
        /// orientation with width and height swapped; Begin passes 0 and gets the plain rectangle.
        /// </summary>
        private static Int32Rect getCropArea(Bitmap iSrc, int rotation, double CropL, double CropT, double CropW, double CropH) {
            double w = iSrc.Width;
            double h = iSrc.Height;
            int rotatedX = (int)(CropL * w);
            int rotatedY = (int)(CropT * h);
            int rotatedWidth = (int)(CropW * w);
            int rotatedHeight = (int)(CropH * h);
            if (rotatedX + rotatedWidth > w) {
                rotatedWidth = (int)w - rotatedX;
            }
            if (rotatedY + rotatedHeight > h) {
                rotatedHeight = (int)h - rotatedY;
            }

            // With image width 4000, x 400, width 2000, y 600 and height 2400, rotation 90 gives x
            // 600, y 1600, width 2400, height 2000.
            if (rotation == 90) {
                return new Int32Rect(rotatedY, (int)w - rotatedX - rotatedWidth, rotatedHeight, rotatedWidth);
            }
            if (rotation == 270) {
                return new Int32Rect((int)h - rotatedY - rotatedHeight, rotatedX, rotatedHeight, rotatedWidth);
            }
            return new Int32Rect(rotatedX, rotatedY, rotatedWidth, rotatedHeight);
        }

        /// <summary>
        /// Copies a whole stream into an array of exact length, starting at position 0 and
        /// restoring the original position afterwards, so the stream has to be seekable. A
        /// 5000-byte stream reads 4096 bytes, probes one more and grows the buffer to 8192, reads
        /// the remaining 903, then trims to 5000.
        /// </summary>
        public static byte[] ReadToEnd(System.IO.Stream stream) {
            long originalPosition = stream.Position;
            stream.Position = 0;

            try {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0) {
                    totalBytesRead += bytesRead;

                    // A full buffer is grown only when a probe byte shows more data, so a stream
                    // of exactly 4096 bytes returns the buffer without copying.
                    if (totalBytesRead == readBuffer.Length) {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1) {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                if (readBuffer.Length != totalBytesRead) {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;

            } finally {
                stream.Position = originalPosition;
            }
        }

    }
}
