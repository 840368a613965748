/*
 * Runs a polling loop on a background worker that, while the project's auto-sync flag is on,
 * pushes the current project's subjects and images to SYDEVEX and uploads hot folder archive files
 * into a project album. Begin starts the worker once, and Stop clears keepRunning so the loop ends
 * at its next check. On the first pass after sync is switched on, each pass makes sure the project
 * exists remotely and offers to create it, along with its sub-organization. It then syncs
 * deletions, subjects, images and archive files in that order, and saves the project data context.
 * Dialogs, count refreshes and SubmitChanges run on the UI thread through a dispatcher, while
 * network calls stay on the worker thread.
 */
using Flow.Controller.Project;
using Flow.Lib;
using Flow.Lib.AsyncWorker;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Windows.Threading;

namespace Flow.Controller
{
    /// <summary>
    /// Background sync loop that keeps the current project matched with SYDEVEX. It runs on a worker
    /// thread and goes to the UI thread through dispatcher.Invoke for dialogs, counts and
    /// SubmitChanges calls.
    /// </summary>
    public class AutoSYDEVEXSync
    {
        /// <summary>
        /// Holds the worker that RunWorker returns each time Begin starts the loop.
        /// </summary>
        private FlowBackgroundWorker bWorker;
        private FlowController FlowController { get; set; }
        /// <summary>
        /// Loop condition for StartSYDEVEXEngine. Begin sets it; Stop clears it, and so does the
        /// idle branch once the application panel is no longer loaded.
        /// </summary>
        private bool keepRunning;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Dispatcher given at construction. It carries the deletion sync, count refreshes and
        /// final save, while dialogs go through the project's MainDispatcher.
        /// </summary>
        private Dispatcher dispatcher { get; set; }

        /// <summary>
        /// Only stores the controller and dispatcher; nothing runs until Begin is called.
        /// </summary>
        public AutoSYDEVEXSync(FlowController flowController, Dispatcher disp)
        {
            this.FlowController = flowController;
            dispatcher = disp;
        }

        #region Engine Methods

        public void Begin()
        {
            // A second Begin while the loop is running returns here, so only one worker is
            // started.
            if (keepRunning == true) return;
            keepRunning = true;
            bWorker = new FlowBackgroundWorker();
            bWorker = FlowBackgroundWorkerManager.RunWorker(SYDEVEXEngine, SYDEVEXEngine_Stopped);
        }

        private void SYDEVEXEngine_Stopped(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Worker entry point. Any exception that escapes the loop is logged and then rethrown, so
        /// the worker ends with that error.
        /// </summary>
        private void SYDEVEXEngine(object sender, DoWorkEventArgs e)
        {
            try
            {
                StartSYDEVEXEngine();   
            }
            catch (Exception ex)
            {
                AutoSYDEVEXSync.logger.Error("Error in SYDEVEX Engine Sync Start: " + ex.Message);
                throw ex;
            }
        }

        private void StartSYDEVEXEngine()
        {
            // Starts true, so the first pass with sync on runs the remote project checks.
            Boolean bFirstPass = true;
            // Initial 5 second delay before the loop first reads the sync flag.
            System.Threading.Thread.Sleep(5000);
            while (keepRunning == true)
            {
                try
                {
                    // While sync is off, the loop only idles in 10 second steps and checks whether
                    // the application panel is still loaded.
                    if (this.FlowController.ProjectController.AutoSYDEVEXIsOn == false)
                    {
                        if (FlowController != null && FlowController.ProjectController != null && FlowController.ProjectController.CurrentFlowProject != null && FlowController.ProjectController.CurrentFlowProject.MainDispatcher != null)
                        {
                            FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(delegate()
                            {
                                // This check runs on the UI thread; once the panel is unloaded,
                                // the loop ends after the sleep below.
                                if (FlowController.ApplicationPanel.IsLoaded == false)
                                    keepRunning = false;
                            }));
                        }
                        // Re-arms the first-pass checks, so turning sync back on checks the remote
                        // project again.
                        bFirstPass = true;
                        System.Threading.Thread.Sleep(10000);
                    }
                    else
                    {
                        // Wait before each sync pass, so a pass starts at least 10 seconds after
                        // the previous iteration.
                        System.Threading.Thread.Sleep(10000);

                        // Reference to the current project used for the checks, the subject loop
                        // and the final save of this pass.
                        Flow.Schema.LinqModel.DataContext.FlowProject localFlowProject = this.FlowController.ProjectController.CurrentFlowProject;
                        // With no project or no subject list, the loop waits 15 more seconds (25
                        // in all with the sleep above) and retries, leaving bFirstPass unchanged.
                        if(localFlowProject == null || localFlowProject.SubjectList == null)
                        {
                            System.Threading.Thread.Sleep(15000);
                            continue;
                        }

                        //get settings for api
                        string APIRoot = this.FlowController.ProjectController.CustomSettings.SydevexApiRoot;
                        // The token and user come from application preferences, and the API root
                        // from the project controller's custom settings.
                        string accessToken = this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexToken;
                        string email = this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.SydevexUser;

                        // First-pass work: build the API controller if needed, confirm the remote
                        // project still exists, and offer to create it when there is no SYDEVEX
                        // ID.
                        if (bFirstPass==true)
                        {
                            if(this.FlowController.PLICAPIController==null)
                            {
                                // Built only when none exists, using the token and API root read
                                // on this pass, and kept on the FlowController for later passes.
                                this.FlowController.PLICAPIController = new Flow.Controller.Project.PLICAPIController(accessToken, APIRoot, this.FlowController);
                            }

                            //validate project still exist in SYDEVEX - if not then switch to out of sydevex mode
                            if (this.FlowController.PLICAPIController != null 
                                && !string.IsNullOrEmpty(this.FlowController.ProjectController.CurrentFlowProject.SydevexProjectID)
                                    && this.FlowController.PLICAPIController.GetProjectData(this.FlowController.ProjectController.CurrentFlowProject.SydevexProjectID)==null)
                            {
                                // A stored project ID for which GetProjectData returns null means
                                // the remote project is gone. The user is told, sync is turned
                                // off, and the next iteration goes to the idle branch with
                                // bFirstPass still true.
                                this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal,
                                        new Action(delegate()
                                        {
                                            FlowMessageBox msgBox = new FlowMessageBox("Sync To SYDEVEX", "Sorry, this project is not synced to SYDEVEX.\nThe project may have been deleted from SYDEVEX.");
                                            msgBox.CancelButtonVisible = false;
                                            msgBox.ShowDialog();
                                        }));
                                this.FlowController.ProjectController.AutoSYDEVEXIsOn = false;
                                continue;
                            }

                            // With no remote ID yet, the user is asked on the UI thread. bCreate
                            // is set inside the delegate and read after Invoke returns, because
                            // Invoke blocks until the dialog closes.
                            if (string.IsNullOrEmpty(localFlowProject.SydevexProjectID))
                            {
                                bool bCreate = false;
                                this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal,
                                        new Action(delegate()
                                        {
                                            FlowMessageBox msgBox = new FlowMessageBox("Create Project?", "Would you like to create this project in SYDEVEX now?");
                                            msgBox.buttonOkay.Content = "Yes";
                                            msgBox.buttonCancel.Content = "No";
                                            if (msgBox.ShowDialog() == true)
                                                bCreate = true;
                                        }));
                                // If the user answers No, nothing is created here; bFirstPass then
                                // becomes false, and the empty-ID check further down turns sync
                                // off.
                                if (bCreate == true)
                                {
                                    string suborgID = null;

                                    // Fetches the remote sub-organizations so that an existing one
                                    // with the same name can be reused.
                                    SubOrgs orgs = Project.SydevexController.GetAllSubOrgs(FlowController, null);

                                    #region Create SubOrganization (level 3)

                                    // Matches the local organization by ID. If it is null, the
                                    // user is told and sync is switched off.
                                    Flow.Schema.LinqModel.DataContext.Organization schoolOrg = this.FlowController.ProjectController.FlowMasterDataContext.Organizations.FirstOrDefault(oo => oo.OrganizationID == this.FlowController.ProjectController.CurrentFlowProject.OrganizationID);

                                    if (orgs != null && schoolOrg!=null)
                                    {
                                        // The match is an exact, case-sensitive name comparison: a
                                        // local "North High" matches only a remote "North High",
                                        // not "north high".
                                        SubOrg o = orgs.organizations.FirstOrDefault(oo => oo.name == schoolOrg.OrganizationName);
                                        if (o != null)
                                        {
                                            suborgID = o.id;
                                        }
                                    }

                                    if (schoolOrg == null)
                                    {
                                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal,
                                            new Action(delegate()
                                            {
                                                FlowMessageBox msgBox = new FlowMessageBox("Sync To SYDEVEX", "Sorry, this project's organization could not be found, so the project was not created in SYDEVEX.");
                                                msgBox.CancelButtonVisible = false;
                                                msgBox.ShowDialog();
                                            }));
                                        this.FlowController.ProjectController.AutoSYDEVEXIsOn = false;
                                        continue;
                                    }

                                    // When no remote sub-organization has the name, one is created
                                    // and its returned id is used for the project.
                                    if (suborgID == null)
                                    {
                                        string nameToPush = schoolOrg.OrganizationName;
                                        suborgID = Project.SydevexController.CreateSubOrg(this.FlowController.ProjectController.CurrentFlowProject, FlowController, nameToPush, this.FlowController.ProjectController.CurrentFlowProject.Organization).id;
                                    }

                                    string projectSydevexId = null;
                                    try
                                    {
                                        projectSydevexId = Project.SydevexController.CreateProject(this.FlowController.ProjectController.CurrentFlowProject, FlowController, suborgID, null);

                                        #endregion
                                    }
                                    catch (System.Exception)
                                    {
                                        string originalProjectName = this.FlowController.ProjectController.CurrentFlowProject.FlowProjectName;
                                        try
                                        {
                                            // If the first create throws, the local project is
                                            // renamed with " - " and a 4 character suffix, then
                                            // created once more. If that also fails, the name is
                                            // restored and the user is told.
                                            this.FlowController.ProjectController.CurrentFlowProject.FlowProjectName = this.FlowController.ProjectController.CurrentFlowProject.FlowProjectName + " - " + Flow.Lib.Helpers.TicketGenerator.GenerateTicketString(4);
                                            projectSydevexId = Project.SydevexController.CreateProject(this.FlowController.ProjectController.CurrentFlowProject, FlowController, suborgID, null);
                                        }
                                        catch (System.Exception createEx)
                                        {
                                            this.FlowController.ProjectController.CurrentFlowProject.FlowProjectName = originalProjectName;
                                            AutoSYDEVEXSync.logger.Error("failed to create project in SYDEVEX: " + createEx.Message);
                                        }
                                    }

                                    // An empty ID here covers both failed create attempts: the
                                    // user is told and sync is turned off.
                                    if (string.IsNullOrEmpty(projectSydevexId))
                                    {
                                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal,
                                            new Action(delegate()
                                            {
                                                FlowMessageBox msgBox = new FlowMessageBox("Sync To SYDEVEX", "Sorry, the project could not be created in SYDEVEX.");
                                                msgBox.CancelButtonVisible = false;
                                                msgBox.ShowDialog();
                                            }));
                                        this.FlowController.ProjectController.AutoSYDEVEXIsOn = false;
                                        continue;
                                    }

                                    // All persistence runs on the UI thread. The new ID is written
                                    // to the master record and saved, then PrepareForExport runs,
                                    // then the same ID goes into the project file's control row so
                                    // both stores hold it.
                                    this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal,
                                        new Action(delegate()
                                        {
                                            this.FlowController.ProjectController.CurrentFlowProject.SydevexProjectID = projectSydevexId;
                                            this.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();

                                            //push image counts down
                                            this.FlowController.ProjectController.CurrentFlowProject.PrepareForExport();

                                            //change it in the control settings of the project file as well
                                            this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Control_FlowProjects.FirstOrDefault().SydevexProjectID = projectSydevexId;
                                            this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

                                            // Saves the master context again, so changes made
                                            // after the first save are also stored.
                                            this.FlowController.ProjectController.FlowMasterDataContext.SubmitChanges();
                                        }));
                                }
                            }
                        }

                        // From here on, the first-pass checks are skipped until sync is found off
                        // again.
                        bFirstPass = false;


                        //if you createa  new project, it needs the sydevex project id
                        if( string.IsNullOrEmpty(localFlowProject.SydevexProjectID))
                        {
                            // Still no remote ID (the user declined, or creation did not store
                            // one): sync is turned off, which sends the next iteration to the idle
                            // branch and re-arms the first-pass checks.
                            this.FlowController.ProjectController.AutoSYDEVEXIsOn = false;
                            continue;
                        }

                        // Deletions made remotely are applied locally before any uploads, on the
                        // UI thread.
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate() { this.FlowController.PLICAPIController.SyncDeletedSubsAndImgs(localFlowProject); }));

                        //make sure counts are right (if they delete in SYDEVEX they are wrong)
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate() { this.FlowController.ApplicationPanel.UpdateSYDEVEXImageNumbersInCapture(false); }));


                        // Subjects are walked in list order. Turning sync off stops the walk at
                        // the next subject or image check.
                        foreach (Subject s in localFlowProject.SubjectList)
                        {
                            /*foreach stop when auto sydevex gets turned off*/
                            if(this.FlowController.ProjectController.AutoSYDEVEXIsOn == false)
                            {
                                break;
                            }

                            try
                            {
                                // New subjects, or ones flagged ReSydevex, are created or updated
                                // before their images. The images need the subject to exist
                                // remotely.
                                if (string.IsNullOrEmpty(s.SydevexSubjectID) || s.ReSydevex == true)
                                {
                                    this.FlowController.PLICAPIController.CreateOrUpdateSYDEVEXSubject(this.FlowController.ProjectController.CurrentFlowProject, s);
                                }

                                foreach (SubjectImage img in s.ImageList)
                                {
                                    /*foreach stop when auto sydevex gets turned off*/
                                    if (this.FlowController.ProjectController.AutoSYDEVEXIsOn == false)
                                    {
                                        break;
                                    }

                                    // Only images without a remote ID, or flagged ReSydevex, are
                                    // sent; all others count as already synced.
                                    if (string.IsNullOrEmpty(img.SydevexSubjectImageID) || img.ReSydevex == true)
                                    {
                                        ImageUploadJob job = null;
                                        // A null job, or one with no images, skips the upload, but
                                        // the count refresh after it still runs.
                                        job = this.FlowController.PLICAPIController.CreateOrUpdateSYDEVEXImage(this.FlowController.ProjectController.CurrentFlowProject, s, img);

                                        if (job != null && job.images.Count > 0)
                                        {
                                            foreach (ImageUploadItem imgJob in job.images)
                                            {
                                                logger.Info("about to upload image to SYDEVEX : " + imgJob.ImageName);
                                                // NotAcceptable is the starting value, so an upload
                                                // that throws ends up in the failure branch below.
                                                HttpStatusCode status = HttpStatusCode.NotAcceptable;

                                                try
                                                {
                                                    // If this throws, status stays NotAcceptable, so the
                                                    // else branch also runs: it clears the ID and flag
                                                    // again and logs the failure.
                                                    status = Project.SydevexController.HttpUploadFile(imgJob.Url, imgJob.ImageName, "file", imgJob.ContentType, imgJob.HttpHeaders);
                                                }
                                                catch (Exception)
                                                {
                                                    /*needed for bug : WST-79*/
                                                    img.SydevexSubjectImageID = null;
                                                    // With the ID cleared, the image matches the
                                                    // empty-ID test above and is sent again on a later
                                                    // pass.
                                                    img.ReSydevex = false;
                                                }

                                                // Both 200 and 204 count as a successful upload.
                                                if (status == HttpStatusCode.OK || status == HttpStatusCode.NoContent)
                                                {
                                                    int tryCount = 0;
                                                    // Up to 3 attempts at verify plus photo assignment.
                                                    // Success sets tryCount to 100 to leave the loop; if
                                                    // all 3 fail, only the errors are logged and the
                                                    // image's ID and flag are left as they are.
                                                    while (tryCount < 3)
                                                    {
                                                        tryCount++;
                                                        //here is the verify for upload that needs to be done
                                                        try
                                                        {
                                                        Project.SydevexController.VerifyUploadedFile(imgJob.VerifyAccessToken, imgJob.VerifyApiRoot, imgJob.VerifyPhotoId);
                                                        status = HttpStatusCode.OK;
                                                        // The assignment is made only after verify returns
                                                        // without throwing; a throw from either one retries
                                                        // both.
                                                        Project.SydevexController.MakePhotoAssignment(imgJob.VerifyApiRoot, imgJob.VerifyAccessToken, imgJob.SYDEVEXSubjectID, imgJob.SYDEVEXPhotoID, imgJob.IsPrimary);
                                                        tryCount = 100;
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            AutoSYDEVEXSync.logger.Error("failed to verify upload or make photo assignment : " + imgJob.ImageName + " -- " + e.Message );
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    /*needed for bug : WST-79*/
                                                    img.SydevexSubjectImageID = null;
                                                    img.ReSydevex = false;

                                                    logger.Error("Something did not go right on the image upload : " + status.ToString());
                                                }

                                                logger.Info("done upload image to SYDEVEX : " + status.ToString());
                                            }
                                        }

                                        // Refreshes the capture counts after each image that was
                                        // due for upload, whatever the result.
                                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate() { this.FlowController.ApplicationPanel.UpdateSYDEVEXImageNumbersInCapture(true); }));
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                // Errors are caught per subject: a failure skips that subject's
                                // remaining images but not the other subjects.
                                logger.Error("Error happened in Auto Sync: " + s.TicketCode + " - " + ex.Message);
                            }
                        }

                        // The archive upload runs after the subject pass, only when the preference
                        // is on and the project's HotFolderArchive folder holds files.
                        if( this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.UploadHotFolderArchive==true)
                        {
                            string archiveDir = Path.Combine(this.FlowController.ProjectController.CurrentFlowProject.DirPath, "HotFolderArchive");
                            if (Directory.Exists(archiveDir))
                            {
                                List<string> archiveFiles = Directory.GetFiles(archiveDir).ToList();
                                if (archiveFiles.Count > 0)
                                {
                                    //made sure album by this name has been created
                                    string albumName = "HotFolderArchive";
                                    string albumId = "";
                                    // Looks for an album named HotFolderArchive among the
                                    // project's albums; the first exact name match wins.
                                    foreach (PostAlbumResultAlbum album in Project.SydevexController.GetAlbums(accessToken, APIRoot, localFlowProject.SydevexProjectID).albums)
                                    {
                                        if (album.name == albumName)
                                        {
                                            albumId = album.id;
                                            break;
                                        }
                                    }
                                    if (string.IsNullOrEmpty(albumId))
                                    {
                                        // Form-encoded body that attaches the new album to the
                                        // project and tags it with its own name.
                                        string postParams = "album[name]=" + HttpUtility.UrlEncode(albumName);
                                        postParams = postParams + "&parent_resource_type=project";
                                        postParams = postParams + "&parent_resource_id=" + HttpUtility.UrlEncode(localFlowProject.SydevexProjectID);
                                        postParams = postParams + "&album[tags][]=" + HttpUtility.UrlEncode(albumName);

                                        //CREATE an album with given tags (type of album)
                                        albumId = Project.SydevexController.CreateAlbum(accessToken, postParams, APIRoot);
                                    }

                                    // An empty albumId here means the album was neither found nor
                                    // created, so the archive step is skipped for this pass.
                                    if (!string.IsNullOrEmpty(albumId))
                                    {
                                        // Photos already in the album, fetched once per pass and
                                        // compared to local files by upload file name.
                                        SYDEVEXAlbumPhotos albumPhotos = Project.SydevexController.GetAlbumImages(APIRoot, accessToken, localFlowProject, albumName);

                                        foreach (string file in archiveFiles)
                                        {
                                        // The test is on the lower-cased path ending, without a
                                        // dot: "a.JPG" and "a.png" pass, while "a.jpeg" does not.
                                        if (file.ToLower().EndsWith("jpg") || file.ToLower().EndsWith("png"))
                                            {
                                                string archiveFolderPath = Path.GetFileName(file);
                                                // A file already present remotely is added to the
                                                // local upload log if it is missing there, then
                                                // skipped.
                                                if (albumPhotos.photos.Any(photo => photo.upload_file_name == Path.GetFileName(file)))
                                                {
                                                    if (!this.FlowController.ProjectController.getFilesUploaded(archiveDir).Contains(archiveFolderPath))
                                                    {
                                                        this.FlowController.ProjectController.logArchiveFileUploaded(archiveDir, Path.GetFileName(file));
                                                    }
                                                    continue;
                                                }

                                                //check for disconnection since uploads can take a long time
                                                if (this.FlowController.ProjectController.AutoSYDEVEXIsOn == false)
                                                    break;

                                                //setup params to tell it about the file we need to upload  photo[upload_content_type] and photo[upload_file_name] and photo[upload_file_size] and photo[width] and photo[height]
                                                Image img;
                                                try
                                                {
                                                    // The image is loaded only to read its width and
                                                    // height for the request; unreadable files are
                                                    // logged and skipped.
                                                    img = Image.FromFile(file);
                                                }
                                                catch (Exception imgEx)
                                                {
                                                    logger.Error("could not read archive image: " + archiveFolderPath + " -- " + imgEx.Message);
                                                    continue;
                                                }
                                                // The content type starts as JPEG and switches to
                                                // PNG for .png names; the same value goes into the
                                                // request and the upload.
                                                string contentType = "image/jpeg";
                                                string postParams = "album_id=" + HttpUtility.UrlEncode(albumId);
                                                postParams = postParams + "&merge_duplicate=" + HttpUtility.UrlEncode("true");
                                                postParams = postParams + "&photo[upload_file_name]=" + HttpUtility.UrlEncode(archiveFolderPath);
                                                if (file.ToLower().EndsWith("png"))
                                                {
                                                    postParams = postParams + "&photo[upload_content_type]=" + HttpUtility.UrlEncode("image/png");
                                                    contentType = "image/png";
                                                }
                                                else
                                                {
                                                    postParams = postParams + "&photo[upload_content_type]=" + HttpUtility.UrlEncode("image/jpeg");
                                                }
                                                postParams = postParams + "&photo[upload_file_size]=" + new FileInfo(file).Length.ToString();
                                                postParams = postParams + "&photo[width]=" + HttpUtility.UrlEncode(img.Width.ToString());
                                                postParams = postParams + "&photo[height]=" + HttpUtility.UrlEncode(img.Height.ToString());
                                                // Disposing right after reading the size releases
                                                // the image before the file is uploaded.
                                                img.Dispose();

                                                //POST to acquire upload form
                                                CreateImageResults getImageKeyNums = Project.SydevexController.CreateImage(accessToken, postParams, albumId, APIRoot);

                                                List<ImageUploadHeader> headers = new List<ImageUploadHeader>();
                                                foreach (KeyValuePair<string, string> headerKeyValue in getImageKeyNums.photo.presigned_post.fields)
                                                {
                                                    headers.Add(new ImageUploadHeader(headerKeyValue.Key, headerKeyValue.Value));
                                                }
                                                //upload image via form
                                                HttpStatusCode status = Project.SydevexController.HttpUploadFile(getImageKeyNums.photo.presigned_post.url, file, "file", contentType, headers);// multi-part or post
                                                //verify upload
                                                if (status == HttpStatusCode.OK || status == HttpStatusCode.NoContent)
                                                {
                                                    // Verify is tried up to 3 times. Only a verify that
                                                    // succeeds logs the file as uploaded and refreshes
                                                    // the counts.
                                                    int tryCount = 0;
                                                    while (tryCount < 3)
                                                    {
                                                        tryCount++;
                                                        try
                                                        {
                                                            //verify file made it.
                                                            Project.SydevexController.VerifyUploadedFile(accessToken, APIRoot, getImageKeyNums.photo.id);
                                                            status = HttpStatusCode.OK;
                                                            tryCount = 100;
                                                            this.FlowController.ProjectController.logArchiveFileUploaded(archiveDir, archiveFolderPath);
                                                            //let the UI know how many are left to push
                                                            dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate () { this.FlowController.ApplicationPanel.UpdateSYDEVEXImageNumbersInCapture(true); }));
                                                        }

                                                        catch (Exception e)
                                                        {
                                                            AutoSYDEVEXSync.logger.Error("failed to verify upload: " + archiveFolderPath + " -- " + e.Message);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    logger.Error("Something did not go right on the image upload : " + status.ToString());
                                                }
                                                logger.Info("done upload image to SYDEVEX : " + status.ToString());
                                            }
                                            // After each image-type file, the counts are refreshed
                                            // and the loop stops if sync has been turned off.
                                            dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate () { this.FlowController.ApplicationPanel.UpdateSYDEVEXImageNumbersInCapture(false); }));
                                            if (this.FlowController.ProjectController.AutoSYDEVEXIsOn == false)
                                                break;
                                        }

                                    }
                                }
                            }
                        }
                        
                        // End of pass: saves the project data context on the UI thread, storing
                        // the IDs and flags changed during the pass.
                        dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate() { localFlowProject.FlowProjectDataContext.SubmitChanges(); }));
                    }



                }
                catch (Exception ex)
                {
                    // Any error in a pass is logged and followed by a 10 second pause; the loop
                    // keeps going while keepRunning is true.
                    AutoSYDEVEXSync.logger.Error("Error happened in AutoSYDEVEXSync: " + ex.Message);
                    System.Threading.Thread.Sleep(10000);
                }
            }
        }
        #endregion

        #region stop
        internal void Stop()
        {
            // The loop sees this only at its next while check, so a pass or sleep in progress
            // finishes first.
            keepRunning = false;
        }
        #endregion
    }
}
