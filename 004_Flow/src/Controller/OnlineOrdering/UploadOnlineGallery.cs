/*
 * Publishes a project to an online ordering gallery through a JSON web API and stages its images
 * for upload. Begin checks package prices, makes sure the gallery exists remotely (creating it by
 * GUID if needed), uploads green screen backgrounds, and builds an XML pricesheet with
 * GeneratePricesheet that it assigns to the gallery. It then walks the subjects, creates any that
 * are missing remotely, and resizes, rotates and crops each pending image into a job folder. Each
 * staged image is recorded in an ImageUploadJob, which is written as XML into the lab order queue
 * directory. Progress goes through NotificationInfo, changes are saved through the project and
 * master data contexts, and dialogs, history inserts and pricesheet generation run through the
 * project's MainDispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using NetServ.Net.Json;
using System.Security.Cryptography;
using System.Windows.Threading;
using ExifLib;

namespace Flow.Controller.OnlineOrdering
{
    /// <summary>
    /// Holds one publish operation for a single project and gallery; all state comes in through the
    /// constructor and is used by one call to Begin.
    /// </summary>
    public class UploadOnlineGallery
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        FlowProject flowProject { get; set; }
        FlowMasterDataContext flowMasterDataContext { get; set; }
        OnlineGallery onlineGallery { get; set; }
        List<Subject> applicableSubjects { get; set; }
        bool ForceHighRes { get; set; }
        OnlineApiHelpers OnlineApiHelpers { get; set; }
        /// <summary>
        /// Base address of the online API; each endpoint name, such as GetGalleryByGuid or
        /// CreateImage, is appended to it with Path.Combine.
        /// </summary>
        string apiurl { get; set; }
        /// <summary>
        /// Sent as the JCart-Api-Key header on each queued CreateImage item, and also handed to
        /// OnlineApiHelpers for the direct JSON calls.
        /// </summary>
        string apikey { get; set; }
        /// <summary>
        /// Supplied by the caller before Begin; Begin sets its title, status text and step counter
        /// as the work moves from phase to phase.
        /// </summary>
        public Flow.Lib.NotificationProgressInfo NotificationInfo { get; set; }

        public bool SwitchShippingEnabled { get; set; }
        public int allowableYearbookSelections { get; set; }

        /// <summary>
        /// Stores the collaborators and builds the OnlineApiHelpers instance with the key, so every
        /// later GetJson call in Begin uses that key.
        /// </summary>
        public UploadOnlineGallery(FlowProject fp, FlowMasterDataContext fmdc, OnlineGallery fpg, List<Subject> applicableSubjects, string url, string key, bool _forceHighRes)
        {
            flowProject = fp;
            flowMasterDataContext = fmdc;
            onlineGallery = fpg;
            this.applicableSubjects = applicableSubjects;
            apiurl = url;
            apikey = key;
            OnlineApiHelpers = new OnlineApiHelpers(key);
            ForceHighRes = _forceHighRes;
        }

        /// <summary>
        /// Runs the whole publish and returns true when the gallery, pricesheet and image job were
        /// set up, or false after showing an error dialog for an invalid pricesheet, a gallery that
        /// could not be found or created, or a rejected catalog. Exceptions from file, bitmap or
        /// dispatcher work are not caught here, except inside the retry loops, so they reach the
        /// caller.
        /// </summary>
        public bool Begin()
        {
            // This validation runs before any remote call or folder creation. One package shown
            // online with a price below 1, for example 0.99, stops the whole publish.
            foreach (ProductPackage productPackage in flowProject.FlowCatalog.ProductPackages)
            {
                if (productPackage.Price < 1 && productPackage.ShowInOnlinePricesheet)
                {
                    // The dialog is built and shown through MainDispatcher.Invoke, so it lives on
                    // the dispatcher's thread and the method waits until the user closes it.
                    flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                        string desc = string.Format("Product package '{0}' has a price less than $1.00, which is not allowed.\n\nPlease set the price to $1.00 or greater.", productPackage.ProductPackageDesc);
                        var box = new Flow.View.Dialogs.FlowMessageBox("Invalid Pricesheet", desc) { CancelButtonVisible = false};
                        box.ShowDialog();
                    }));

                    if (NotificationInfo != null)
                    {
                        NotificationInfo.Complete("Invalid Pricesheet");
                    }
                    return false;
                }
            }

            flowProject.FlowProjectDataContext.SubmitChanges();


            NotificationInfo.Title = "Uploading Gallery";
            NotificationInfo.Update();

            bool isGreenScreen = false;
            if (flowProject.IsGreenScreen == true)
                isGreenScreen = true;


            // A gallery without a code gets a new GUID, which is saved at once. Later runs then
            // look up the same remote gallery instead of creating another one.
            if (String.IsNullOrEmpty(onlineGallery.GalleryCode))
            {
                onlineGallery.GalleryCode = Guid.NewGuid().ToString();
                flowProject.FlowProjectDataContext.SubmitChanges();
    
            }

            flowProject.FlowProjectDataContext.SubmitChanges();

            NotificationInfo.Update("Connecting with online gallery");
            JsonObject galleryInfoJobj = null;
            logger.Info("gallery guid: " + onlineGallery.GalleryCode);
            // The lookup body is built by string concatenation. GetJson returning null is treated
            // as "no such gallery".
            galleryInfoJobj = OnlineApiHelpers.GetJson(Path.Combine(apiurl, "GetGalleryByGuid"), "{\"guid\":\"" + onlineGallery.GalleryCode + "\"}");

            if (galleryInfoJobj == null)
            {
                logger.Info("gallery does not exists, publish it!");
                // The create response is discarded. The gallery is fetched again by GUID so that
                // galleryInfoJobj has the same shape as a normal lookup.
                galleryInfoJobj = OnlineApiHelpers.GetJson(Path.Combine(apiurl, "CreateGallery"), "{ \"Guid\": \"" + onlineGallery.GalleryCode + "\", \"Name\": \"" + onlineGallery.GalleryName + "\", \"sydevex_project_id\": \"" + flowProject.SydevexProjectID + "\", \"shipping_option\": \"" + onlineGallery.ShippingOption + "\" }");
                galleryInfoJobj = OnlineApiHelpers.GetJson(Path.Combine(apiurl, "GetGalleryByGuid"), "{\"guid\":\"" + onlineGallery.GalleryCode + "\"}");
            }        

            if (galleryInfoJobj == null)
            {
                flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    var box = new Flow.View.Dialogs.FlowMessageBox(
                        "Error Creating Gallery", 
                        "There was a problem creating a gallery") 
                    { CancelButtonVisible = false};
                    box.ShowDialog();
                }));
                return false;
            }

           
           
            // The remote id must be a JSON number; the cast fails if the service returns it as
            // another JSON type.
            string galleryId = ((JsonNumber)galleryInfoJobj["id"]).ToString();

            onlineGallery.GalleryID = galleryId;
            // The public link is derived from the configured API URL. A base ending in "/Api/" or
            // "/Api" has that part replaced by "/?id=", and the id is appended, so id 42 gives a
            // link ending in "/?id=42".
            onlineGallery.GalleryURL = flowMasterDataContext.PreferenceManager.Upload.OnlineOrder.EcommerceAPIURL.Replace("/Api/", "/?id=").Replace("/Api", "/?id=") + galleryId;
            flowProject.FlowProjectDataContext.SubmitChanges();
            bool process = true;
            // Maps each background's full path to the Base64 MD5 of its resized JPEG.
            // GeneratePricesheet reads it to fill each Background element's BackgroundMd5.
            Dictionary<String, string> bgsMd5 = new Dictionary<string, string>();
            if (isGreenScreen)
            {
                List<String> bgs = new List<string>();
                // The stored list is comma separated. New background paths are merged into it and
                // joined back at the end, so each path appears once.
                if (onlineGallery.GalleryBackgroundList != null)
                { 
                    bgs = onlineGallery.GalleryBackgroundList.Split(',').ToList<String>();
                }

                NotificationInfo.Update("Uploading Green Screen Backgrounds");
                foreach (var bg in flowProject.FlowMasterDataContext.GreenScreenBackgrounds)
                {
                    // Backgrounds are scaled with a 500 limit, or 3200 when ForceHighRes is set.
                    // The image loop below uses the same limits.
                    int maxres = 500;
                    if (ForceHighRes) 
                    {
                        maxres = 3200;
                    }
                    System.Drawing.Bitmap bgimg = new System.Drawing.Bitmap(bg.FullPath);
                    logger.Info("about to resize " + bg.FullPath);
                    System.Drawing.Image newImage = OnlineApiHelpers.resizeImage(bgimg, maxres);
                    System.IO.Stream imgStream = new System.IO.MemoryStream();
                    newImage.Save(imgStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                    byte[] fileBytes = OnlineApiHelpers.ReadToEnd(imgStream);
                    string bgMd5 = null;

                    // The hash is taken over the exact JPEG bytes that would be uploaded, so
                    // identical resized backgrounds give identical hashes on the server.
                    using (var md5 = System.Security.Cryptography.MD5.Create())
                    {
                        bgMd5 = Convert.ToBase64String(md5.ComputeHash(fileBytes));
                    }

                    // Dictionary.Add throws if the same FullPath appears twice in
                    // GreenScreenBackgrounds.
                    bgsMd5.Add(bg.FullPath, bgMd5);

                    imgStream.Close();
                    newImage.Dispose();

                    // Asks the server whether an image with this hash already exists. StoreImage
                    // only runs when the reply is missing, lacks "results", or "results" is not
                    // true, so backgrounds that are already there are not sent again.
                    JsonObject bgJobj = OnlineApiHelpers.GetJson(Path.Combine(apiurl, "ImageExistsWithMd5"), "\"" + bgMd5 + "\"");
                    if (bgJobj == null || !bgJobj.ContainsKey("results") || (JsonBoolean)bgJobj["results"] != true)
                    {
                        // Backslashes in the path are doubled so the Windows path stays valid
                        // inside the hand-built JSON string; the JPEG bytes go inline as Base64.
                        bgJobj = OnlineApiHelpers.GetJson(Path.Combine(apiurl, "StoreImage"), "{ \"GalleryGuid\": \"" + onlineGallery.GalleryCode + "\", \"OriginalImageFilename\": \"" + bg.FullPath.Replace("\\", "\\\\") + "\", \"ThumbnailMd5\": \"" + bgMd5 + "\", \"ThumbnailBase64\": \"" + System.Convert.ToBase64String(fileBytes) + "\"  }"); 
                    }

                    if (!bgs.Contains(bg.FullPath))
                    {
                        bgs.Add(bg.FullPath);
                    }                                       
                }

                onlineGallery.GalleryBackgroundList = string.Join(",", bgs);
            }

            NotificationInfo.Update("Updating online pricesheet");
            XmlDocument doc = null;
            // The pricesheet is built inside MainDispatcher.Invoke, and doc is read only after
            // Invoke returns.
            flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                doc = GeneratePricesheet(isGreenScreen, bgsMd5);
            }));

            Console.WriteLine(doc.OuterXml);
            logger.Info("Pricesheet JSON:{ \"galleryguid\": \"" + onlineGallery.GalleryCode + "\", \"packageProgramXml\": \"" + OnlineApiHelpers.EscapeForJson(doc.OuterXml) + "\" }");
            // Sends the pricesheet XML, escaped for JSON, to AssignCatalog. A null reply aborts
            // with a dialog, after the gallery and backgrounds have already been stored remotely.
            var updatePricesheetJObj = OnlineApiHelpers.GetJson(Path.Combine(apiurl, "AssignCatalog"), "{ \"galleryguid\": \"" + onlineGallery.GalleryCode + "\", \"packageProgramXml\": \"" + OnlineApiHelpers.EscapeForJson(doc.OuterXml) + "\" }");
            if (updatePricesheetJObj == null)
            {
                flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                    var box = new Flow.View.Dialogs.FlowMessageBox(
                        "Error Creating Online Catalog", 
                        "There was an error creating the online catalog.") 
                    { CancelButtonVisible = false};
                    box.ShowDialog();
                }));
                return false;
            }

            // A history row is created with ImageCount 0. The count is raised as images are
            // queued, so the history list shows progress during the loop.
            OrderUploadHistory orderUploadHistory = new OrderUploadHistory();
            orderUploadHistory.FlowVersion = Flow.Lib.FlowContext.GetFlowVersion();
            orderUploadHistory.ProjectName = flowProject.FlowProjectName;
            orderUploadHistory.IsImageUpload = true;
            orderUploadHistory.ImageCount = 0;
            
            // The insert and refresh run through MainDispatcher.Invoke. Later updates to the same
            // row in the loop and at the end are saved directly on the calling thread.
            flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                flowMasterDataContext.OrderUploadHistories.InsertOnSubmit(orderUploadHistory);
                flowMasterDataContext.SubmitChanges();
                flowMasterDataContext.RefreshOrderUploadHistoryList();
            }));

            string pendingWorkQueueDirectory = flowMasterDataContext.PreferenceManager.Application.LabOrderQueueDirectory;

            ImageUploadJob imageUploadJob = new ImageUploadJob();

            // The job folder is named after the new history row's ID under the configured lab
            // order queue directory. It receives the resized images and the job XML files.
            string jobFile = Path.Combine(pendingWorkQueueDirectory, "ImageUpload_" + orderUploadHistory.OrderUploadHistoryID.ToString());
            if (!Directory.Exists(jobFile))
            {
                Directory.CreateDirectory(jobFile);
            }

            // The loop iterates over a copy of SubjectList, and the progress bar is sized to its
            // count with one step per subject.
            List<Subject> subs = new List<Subject>(flowProject.SubjectList);
            NotificationInfo.Update("Processing Subjects and Images", 0, subs.Count, 1, true);
            foreach (var sub in subs)
            {
                NotificationInfo.Step();

                // A subject is looked up by its ticket code, sent as the password, within this
                // gallery. The same reply is also assigned to galleryInfoJobj.
                JsonObject subjectInfoJobj = subjectInfoJobj = galleryInfoJobj = OnlineApiHelpers.GetJson(Path.Combine(apiurl, "GetSubjectByPassword"), "{ \"password\": \"" + sub.TicketCode + "\",  \"galleryguid\": \"" + onlineGallery.GalleryCode + "\" }");

                // A subject is created when the lookup returns nothing or a message of "Not
                // Found". Any other reply is taken to mean the subject already exists.
                if (subjectInfoJobj == null || (subjectInfoJobj.ContainsKey("message") && (JsonString)subjectInfoJobj["message"] == "Not Found"))
                {
                    // The subject data object carries the ticket code as Student ID plus First and
                    // Last Name read from SubjectData. Those two fields must exist on the subject,
                    // or the indexer lookup fails.
                    JsonObject sdata = new JsonObject();
                    string guid = Guid.NewGuid().ToString();
                    if (sdata.ContainsKey("Student ID") && String.IsNullOrEmpty(sdata["Student ID"].ToString()))
                    {
                        sdata["Student ID"] = new JsonString(sub.TicketCode);
                    }

                    if (!sdata.ContainsKey("Student ID"))
                    {
                        sdata.Add("Student ID", sub.TicketCode);
                    }

                    if (!sdata.ContainsKey("First Name"))
                    {
                        sdata.Add("First Name", sub.SubjectData["First Name"].Value.ToString());
                    }

                    if (!sdata.ContainsKey("Last Name"))
                    {
                        sdata.Add("Last Name", sub.SubjectData["Last Name"].Value.ToString());
                    }
                    
                    var writer = new JsonWriter();
                    sdata.Write(writer);

                    // JsonWriter escapes forward slashes as "\/". The replace turns them back into
                    // plain "/" before the object is embedded in the request body.
                    var subjectDataJson = writer.ToString().Replace("\\/", "/");

                    // The subject is created with a fresh GUID and the ticket code as its
                    // password. Images are later tied to the subject through that password.
                    subjectInfoJobj = OnlineApiHelpers.GetJson(Path.Combine(apiurl, "CreateSubject"), "{ \"GalleryGuid\": \"" + onlineGallery.GalleryCode + "\", \"sydevex_subject_id\": \"" + sub.SydevexSubjectID + "\", \"guid\": \"" + guid + "\", \"Name\": \"" + sub.FormalFullName + "\", \"Password\": \"" + sub.TicketCode + "\", \"SubjectData\": " + subjectDataJson + " }");
                }

                OnlineApiHelpers.GetJson(Path.Combine(apiurl, "GetSubjectImages"), "{ \"galleryGuid\": \"" + onlineGallery.GalleryCode + "\", \"password\": \"" + sub.TicketCode+ "\"}");
                // Ordering by the boolean IsPrimary puts false before true, so non-primary images
                // come first, and each group is sorted by file name.
                foreach (var img in sub.SubjectImages.OrderBy(si => si.IsPrimary).ThenBy(si => si.ImageFileName))
                {
                    // Group images are skipped unless the gallery includes them. Images already
                    // marked ExistsInOnlineGallery are never staged again, which makes a rerun
                    // process only new images.
                    if ((onlineGallery.IncludeGroupImages || !img.IsGroupImage))
                    {
                        if (!img.ExistsInOnlineGallery)
                        {
                            string imgFileName = img.ImageFileName;
                            string pathToImage = img.ImagePathFullRes;

                            bool pushPng = false;

                            if (isGreenScreen)
                            {
                                // In a green screen project, an image is sent as PNG when it has
                                // green screen settings or is already a PNG. Settings mean the
                                // composited render is uploaded instead of the raw capture.
                                if (!String.IsNullOrEmpty(img.GreenScreenSettings) || img.IsPng)
                                {
                                    pushPng = true;
                                    string pathToPng = "";
                                    if (img.IsPng)
                                    {
                                        pathToPng = img.ImagePathFullRes;   
                                    }
                                    else
                                    {

                                        // The render runs through the dispatcher and is retried
                                        // until a path comes back. An exception on the third
                                        // attempt is rethrown; earlier failures just loop again.
                                        int attempts = 0;
                                        while (string.IsNullOrEmpty(pathToPng))
                                        {
                                            attempts++;
                                            try
                                            {
                                                flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                                {
                                                    if (img.IsPng)
                                                    {
                                                        pathToImage = img.ImagePathFullRes;
                                                    }
                                                    else
                                                    {
                                                        pathToPng = img.GetRenderedPngImageFilename(null);
                                                    }
                                                }));
                                            }
                                            catch (Exception e)
                                            {
                                                pathToPng = "";
                                                if (attempts == 3)
                                                    throw e;
                                            }
                                        }
                                    }

                                    if (pathToPng != null)
                                    {
                                        pathToImage = pathToPng;
                                        // The upload name comes from the rendered PNG's file name,
                                        // so the staged file keeps the .png extension.
                                        imgFileName = new FileInfo(pathToPng).Name;
                                    }
                                }
                            }
                            var bmpImg = new System.Drawing.Bitmap(pathToImage);
                            // Rotation by the stored Orientation, only 90, 180 or 270, is applied
                            // only when the final path ends in ".jpg". Rendered PNGs and other
                            // files keep their pixel orientation.
                            if (pathToImage.ToLower().EndsWith(".jpg"))
                            {
                                if (img.Orientation == 90)
                                {
                                    bmpImg.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                                }
                                if (img.Orientation == 180)
                                {
                                    bmpImg.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                                }
                                if (img.Orientation == 270)
                                {
                                    bmpImg.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                                }
                            }

                            // Crops apply only when the gallery enables them and at least one crop
                            // value is non-zero; all zeros means the full frame.
                            if (onlineGallery.ApplyCrops == true && (img.CropL + img.CropT + img.CropW + img.CropH > 0.0))
                            {
                                System.Windows.Int32Rect rect = OnlineApiHelpers.getCropArea(bmpImg, 0, img.CropL, img.CropT, img.CropW, img.CropH);
                                // The crop rectangle is cut out, and that cut is cloned again so
                                // the source bitmap and the first clone can both be disposed.
                                // bmpImg then ends up as a standalone bitmap of the cropped area.
                                System.Drawing.Bitmap OldBmp = bmpImg.Clone(new System.Drawing.Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height), bmpImg.PixelFormat);
                                bmpImg.Dispose();
                                bmpImg = OldBmp.Clone() as System.Drawing.Bitmap;
                                OldBmp.Dispose();
                            }

                            
                            // The image GUID is inserted so names stay unique in the shared job
                            // folder. For example, "IMG_01.jpg" becomes "IMG_01_zz_<guid>.jpg".
                            string shortFileName = Path.GetFileNameWithoutExtension(imgFileName) + "_zz_" + img.SubjectImageGuid.ToString() + Path.GetExtension(imgFileName);

                       
                            string texPath = Path.Combine(jobFile, shortFileName);

                            logger.Info("about to resize " + imgFileName);
                            
                            int maxres = 500;
                            if (ForceHighRes) 
                            {
                                maxres = 3200;
                            }
                            System.Drawing.Image newImage = OnlineApiHelpers.resizeImage(bmpImg, maxres);
                            System.IO.Stream imgStream = new System.IO.MemoryStream();
                            // PNG output is saved once with no retry. JPEG output goes through the
                            // retry loop below.
                            if (pushPng)
                            {
                                logger.Info("resizing to png " + maxres);
                                newImage.Save(texPath, System.Drawing.Imaging.ImageFormat.Png);
                            }                            
                            else
                            {
                                logger.Info("resizing to jpg " + maxres);
                                logger.Info("saving to file: " + texPath);            
                                int attempts = 0;
                                // Up to five attempts are made. Each failure is logged and
                                // followed by a 500 ms pause, and the exception is rethrown when
                                // the fifth attempt fails. A successful save sets attempts to 100
                                // to leave the loop.
                                while (attempts++ < 5)
                                {
                                    try
                                    {
                                        logger.Info("creating empty file");
                                        if (!Directory.Exists(Path.GetDirectoryName(texPath)))
                                        {
                                            Directory.CreateDirectory(Path.GetDirectoryName(texPath));
                                        }
                                        // The folder is recreated if missing, and an empty file is
                                        // written first, before the bitmap is saved over it.
                                        File.WriteAllLines(texPath, new string[] { });
                                        logger.Info("save bmp to file");
                                        newImage.Save(texPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                                        attempts = 100;
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Error(attempts.ToString() + " - saving to file ERROR: " + ex.Message);
                                        System.Threading.Thread.Sleep(500);

                                        if(attempts > 4)
                                        {
                                            throw ex;
                                        }
                                    }
                                }                                
                            }
                           
                            newImage.Dispose();
                            logger.Info("done resizing, now figuring the MD5 hash");

                            var fileBytes = "";

                            
                            logger.Info("MD5 hashing");
                            byte[] fileBytes3 = null;
                            // The MD5 is computed from the saved file on disk, so it matches what
                            // the uploader will send. fileBytes3 is then read from the same open
                            // stream.
                            using (var md5 = MD5.Create())
                            {
                                using (var stream = File.OpenRead(texPath))
                                {
                                    fileBytes = Convert.ToBase64String(md5.ComputeHash(stream));
                                    fileBytes3 = OnlineApiHelpers.ReadToEnd(stream);
                                }
                            }

                            JsonObject imgData = new JsonObject();
                         
                            imgData.Add("ImageType", 1);
                            imgData.Add("GalleryGuid", onlineGallery.GalleryCode);
                            imgData.Add("SubjectPassword", sub.TicketCode);
                            imgData.Add("OriginalImageFilename", shortFileName);
                            imgData.Add("sydevex_photo_id", img.SydevexSubjectImageID);
                            imgData.Add("ThumbnailBase64", Convert.ToBase64String(fileBytes3));
                            imgData.Add("ThumbnailMd5", fileBytes);

                            var writer3 = new NetServ.Net.Json.JsonWriter();
                            imgData.Write(writer3);

                            string imgDataJson = writer3.ToString().Replace("\\/", "/");

                            // When process is set, the image is not uploaded here. A queue item is
                            // added to the job, and the image is marked as present online right
                            // away.
                            if (process)
                            {
                                
                                ImageUploadItem iui = new ImageUploadItem();
                                iui.ImageName = shortFileName;
                                iui.Url = Path.Combine(apiurl, "CreateImage");
                                iui.GalleryGuid = onlineGallery.GalleryCode;
                                iui.SubjectPassword = sub.TicketCode;
                                iui.Method = "POST";
                                // Each queued item carries the CreateImage URL, POST, the gallery
                                // GUID, the subject password and the API key header, which is the
                                // request information kept in the serialized job.
                                iui.HttpHeaders.Add(new ImageUploadHeader("JCart-Api-Key", apikey));
                                
                                imageUploadJob.images.Add(iui);
                                logger.Info("seeting ExistsInOnlineGallery Flag for: " + img.ImageFileName);

                                // FlagForMerge is set on the owning subject alongside the image
                                // flag. Both are saved immediately, so an interrupted run does not
                                // restage this image.
                                img.ExistsInOnlineGallery = true;
                                img.Subject.FlagForMerge = true;
                                flowProject.FlowProjectDataContext.SubmitChanges();

                                orderUploadHistory.ImageCount = imageUploadJob.images.Count();
                                flowMasterDataContext.SubmitChanges();
                                flowMasterDataContext.RefreshOrderUploadHistoryList();

                                // JobInfoTemp.xml is rewritten after every queued image, so the
                                // folder always holds a serialized list of everything staged so
                                // far.
                                string masterXmlFile = Path.Combine(jobFile, "JobInfoTemp.xml");
                                if (System.IO.File.Exists(masterXmlFile))
                                {
                                    System.IO.File.Delete(masterXmlFile);
                                }
                                XmlSerializer mastersSerializer = new XmlSerializer(typeof(ImageUploadJob));
                                using (StreamWriter mastersSW = new StreamWriter(masterXmlFile))
                                {
                                    mastersSerializer.Serialize(mastersSW, imageUploadJob);

                                }
                            }
                            else
                            {
                                JsonObject subjectInfoJobj2 = OnlineApiHelpers.GetJson(Path.Combine(apiurl, "CreateImage"), imgDataJson);
                                if (subjectInfoJobj2 != null)
                                {
                                    img.ExistsInOnlineGallery = true;
                                    img.Subject.FlagForMerge = true;
                                    flowProject.FlowProjectDataContext.SubmitChanges();
                                }
                                else
                                {
                                        OnlineApiHelpers.GetJson(Path.Combine(apiurl, "ImageExistsWithMd5"), fileBytes);
                                }
                            }

                            // Gallery counts are refreshed on the dispatcher after each staged
                            // image.
                            flowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                flowProject.UpdateGalleryCounts();
                            }));
                      }
                      
                    }
                }
            }

            
            // After all subjects, the final count is saved and the complete job is written as
            // JobInfo.xml. The temporary snapshot is then deleted, and any failure of that delete
            // is ignored.
            if (process)
            {
                orderUploadHistory.ImageCount = imageUploadJob.images.Count();
                flowMasterDataContext.SubmitChanges();
                flowMasterDataContext.RefreshOrderUploadHistoryList();

                string xmlFile = Path.Combine(jobFile, "JobInfo.xml");
                
                if (!Directory.Exists(jobFile))
                {
                    Directory.CreateDirectory(jobFile);
                }
                XmlSerializer serializer = new XmlSerializer(typeof(ImageUploadJob));
                using (StreamWriter sw = new StreamWriter(xmlFile))
                {
                    serializer.Serialize(sw, imageUploadJob);
                }

                try
                {
                    System.IO.File.Delete(Path.Combine(jobFile, "JobInfoTemp.xml"));
                }
                catch (Exception ex) { }
            }

            // A final save persists the changes still pending on the project context, such as the
            // merged GalleryBackgroundList set during the background upload.
            flowProject.FlowProjectDataContext.SubmitChanges();

            return true;
        }

        /// <summary>
        /// Builds the Program XML sent to AssignCatalog. It holds an optional Tax and ShippingFee,
        /// then AnyXPackages, Packages and Units sections for the three kinds of package, an
        /// optional retouch ProductOptions, and one Background element per green screen background
        /// in a green screen project. Only packages with ShowInOnlinePricesheet are written.
        /// </summary>
        private XmlDocument GeneratePricesheet(bool isGreenScreen, Dictionary<string, string> bgsMd5)
        {
            string prefix = "-";
            // Every Map value gets "-" plus the first five characters of the catalog GUID. For
            // example, a GUID starting "3fa85" and map "8x10" gives "8x10-3fa85", which ties order
            // lines back to this catalog.
            String mapIdOrderSuffix = prefix + flowProject.FlowCatalog.FlowCatalogGuid.ToString().Substring(0, 5);
            XmlDocument doc = new XmlDocument();
            XmlElement Program = (XmlElement)doc.AppendChild(doc.CreateElement("Program"));
            Program.AppendChild(doc.CreateElement("Description")).InnerText = flowProject.FlowCatalog.FlowCatalogDesc + mapIdOrderSuffix;

            // Add the tax
            if (flowProject.FlowCatalog.TaxRate > 0)
            {
                XmlElement tax = doc.CreateElement("Tax");
                tax.AppendChild(doc.CreateElement("Include")).InnerText = "true";
                // The catalog stores tax as a percentage, so it is scaled to a fraction: a TaxRate
                // of 7.5 is written as 0.075. No Tax element is written when the rate is 0 or
                // less.
                tax.AppendChild(doc.CreateElement("Rate")).InnerText = (flowProject.FlowCatalog.TaxRate * 0.01M).ToString();
                Program.AppendChild(tax);
            }


            // The shipping fee is written only when it is set and greater than zero.
            if (onlineGallery.ShippingFee != null && onlineGallery.ShippingFee > 0)
            {
                XmlElement shippingFee = doc.CreateElement("ShippingFee");
                shippingFee.InnerText = onlineGallery.ShippingFee.ToString();
                Program.AppendChild(shippingFee);
            }

            logger.Info("generating pricesheet - AnyXPackages");
            XmlElement anyXpackages = doc.CreateElement("AnyXPackages");
            Program.AppendChild(anyXpackages);
            foreach (var pp in flowProject.FlowCatalog.ProductPackages.Where(pp => pp.IsAnyXPackage))
            {
                if (pp.ShowInOnlinePricesheet)
                {
                    XmlElement xPackage = doc.CreateElement("AnyXPackage");
                    anyXpackages.AppendChild(xPackage);
                    xPackage.AppendChild(doc.CreateElement("Description")).InnerText = pp.ProductPackageDesc;
                    xPackage.AppendChild(doc.CreateElement("Price")).InnerText = pp.Price.ToString();
                    xPackage.AppendChild(doc.CreateElement("Map")).InnerText = pp.Map + mapIdOrderSuffix;

                    if (!String.IsNullOrEmpty(pp.DigitalDownload) && pp.DigitalDownload != "None")
                    {
                        xPackage.AppendChild(doc.CreateElement("IncludeDigitalDownload")).InnerText = "true";
                    }

                    xPackage.AppendChild(doc.CreateElement("CatalogImageURL")).InnerText = pp.ImageURL;
                    // SheetCount carries MaxProductsAllowed, the number of sheets an any-x package
                    // allows.
                    xPackage.AppendChild(doc.CreateElement("SheetCount")).InnerText = pp.MaxProductsAllowed.ToString();
                }
            }

            XmlElement packages = doc.CreateElement("Packages");
            Program.AppendChild(packages);
            // Packages here are the ones that are neither any-x nor a la carte. Their contents are
            // listed as Unit children with quantities, and the package price is on the package.
            foreach (var pp in flowProject.FlowCatalog.ProductPackages.Where(pp => !pp.IsAnyXPackage && !pp.IsALaCarte))
            {
                logger.Info("generating pricesheet - Packages: " + pp.ProductPackageDesc);
                if (pp.ShowInOnlinePricesheet)
                {
                    XmlElement package = doc.CreateElement("Package");
                    packages.AppendChild(package);
                    package.AppendChild(doc.CreateElement("Description")).InnerText = pp.ProductPackageDesc;
                    package.AppendChild(doc.CreateElement("Price")).InnerText = pp.Price.ToString();
                    package.AppendChild(doc.CreateElement("Map")).InnerText = pp.Map + mapIdOrderSuffix;

                    if (!String.IsNullOrEmpty(pp.DigitalDownload) && pp.DigitalDownload != "None")
                    {
                        package.AppendChild(doc.CreateElement("IncludeDigitalDownload")).InnerText = "true";
                    }

                    package.AppendChild(doc.CreateElement("CatalogImageURL")).InnerText = pp.ImageURL;
                    logger.Info("generating pricesheet - Package Units");
                    foreach (var compo in pp.ProductPackageCompositions)
                    {
                        logger.Info("generating pricesheet - Package Unit: " + compo.NordaTiaProduct.Label);
                        XmlElement unit = doc.CreateElement("Unit");
                        package.AppendChild(unit);
                        unit.AppendChild(doc.CreateElement("Description")).InnerText = compo.NordaTiaProduct.Label;
                        // A component's Map uses its ResourceURL when that is non-empty, and
                        // otherwise its SKU, in both cases with the catalog suffix.
                        if (!String.IsNullOrEmpty(compo.NordaTiaProduct.ResourceURL))
                        {
                            unit.AppendChild(doc.CreateElement("Map")).InnerText = compo.NordaTiaProduct.ResourceURL + mapIdOrderSuffix;
                        }
                        else
                        {
                            unit.AppendChild(doc.CreateElement("Map")).InnerText = compo.NordaTiaProduct.SKU + mapIdOrderSuffix;
                        }
                        unit.AppendChild(doc.CreateElement("Quantity")).InnerText = compo.Quantity.ToString();
                        unit.AppendChild(doc.CreateElement("CatalogImageURL")).InnerText = "";
                    }
                }
            }

            logger.Info("generating pricesheet - Units");
            XmlElement units = doc.CreateElement("Units");
            Program.AppendChild(units);
            // A la carte packages become standalone priced Unit entries with UnitType Sheet.
            foreach (var pp in flowProject.FlowCatalog.ProductPackages.Where(pp => pp.IsALaCarte))
            {
                logger.Info("generating pricesheet - Unit: " + pp.ProductPackageDesc);
                if (pp.ShowInOnlinePricesheet)
                {
                    XmlElement unit = doc.CreateElement("Unit");
                    units.AppendChild(unit);
                    unit.AppendChild(doc.CreateElement("Description")).InnerText = pp.ProductPackageDesc;
                    unit.AppendChild(doc.CreateElement("Price")).InnerText = pp.Price.ToString();
                    unit.AppendChild(doc.CreateElement("Map")).InnerText = pp.Map + mapIdOrderSuffix;
                    unit.AppendChild(doc.CreateElement("CatalogImageURL")).InnerText = pp.ImageURL;
                    unit.AppendChild(doc.CreateElement("UnitType")).InnerText = "Sheet";
                }
            }

            logger.Info("generating pricesheet - Retouch");
                if (!String.IsNullOrEmpty(onlineGallery.RetouchOptionID))
                {
                    // int.Parse throws when the stored retouch option is not an integer. If no
                    // catalog image option has that key, no ProductOptions section is written.
                    int retouchID = int.Parse(onlineGallery.RetouchOptionID);

                    var retouch = flowProject.FlowCatalog.FlowCatalogImageOptionList.FirstOrDefault(p => p.IQPrimaryKey == retouchID);
                    if (retouch != null)
                    {
                        XmlElement productOptions = doc.CreateElement("ProductOptions");
                        Program.AppendChild(productOptions);

                        XmlElement productOption = doc.CreateElement("ProductOption");
                        productOptions.AppendChild(productOption);
                        productOption.AppendChild(doc.CreateElement("Description")).InnerText = retouch.NordaTiaCatalogOption.Label;
                        productOption.AppendChild(doc.CreateElement("Price")).InnerText = retouch.Price.ToString();
                        // The retouch option's Map is its numeric key plus the catalog suffix.
                        productOption.AppendChild(doc.CreateElement("Map")).InnerText = retouch.IQPrimaryKey.ToString() + mapIdOrderSuffix;
                        productOption.AppendChild(doc.CreateElement("OptionType")).InnerText = "Retouching";
                    }
                }

            if (isGreenScreen == true)
            {
                logger.Info("generating pricesheet - Backgrounds");
                foreach (var bg in flowProject.FlowMasterDataContext.GreenScreenBackgrounds)
                {
                    logger.Info("generating pricesheet - Background: " + bg.DisplayName);
                    XmlElement bgE = doc.CreateElement("Background");
                    bgE.AppendChild(doc.CreateElement("Description")).InnerText = bg.DisplayName;
                    // Both Description and Map for a background use its display name.
                    bgE.AppendChild(doc.CreateElement("Map")).InnerText = bg.DisplayName;

                    if (bg.IsPremium)
                    {
                        // Premium backgrounds take their price from the editing preferences, and
                        // all others are free at "0".
                        bgE.AppendChild(doc.CreateElement("Price")).InnerText = flowMasterDataContext.PreferenceManager.Edit.PremiumBackgroundPrice;
                    }
                    else
                    {
                        bgE.AppendChild(doc.CreateElement("Price")).InnerText = "0";
                    }                    

                    try
                    {
                        // The hash comes from the dictionary filled during the upload in Begin. A
                        // missing path throws KeyNotFoundException, which is logged, and the
                        // Background element is still appended without a BackgroundMd5.
                        bgE.AppendChild(doc.CreateElement("BackgroundMd5")).InnerText = bgsMd5[bg.FullPath];
                    }
                    catch (Exception ex)
                    {
                        logger.Error("FAILED TO FIND BACKGROUND IN MD5 HASH LIST - " + bg.DisplayName);
                        logger.ErrorException(ex.Message, ex);
                    }

                    // Background elements are appended directly under Program rather than inside a
                    // wrapper section.
                    Program.AppendChild(bgE);
                }
            }
            
            return doc;
        }
    }
}
