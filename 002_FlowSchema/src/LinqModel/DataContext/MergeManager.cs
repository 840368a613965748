/*
 * Merges the contents of one saved project into an open root project. Merge copies or unpacks the
 * source into a temporary folder named after the root project's GUID, then raises
 * MergeProjectReady, which is wired to Merge_ImportProjectReady. That handler reconnects the root
 * project, copies side folders (layouts, graphics, hot-folder archive) and opens the temporary
 * database as MergeProject; once that project's subject data is loaded, Merge_MergeSubjects runs
 * on a background worker. It applies catalog tables, project settings and galleries, deletions,
 * images, group images, deliveries, subjects and groups, in that order. Merge_Complete then
 * reports success or failure and raises MergeCompleted.
 */
namespace Flow.Schema.LinqModel.DataContext
{
    using Flow.Lib;
    using Flow.Lib.Helpers;
    using ICSharpCode.SharpZipLib.Zip;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.ExceptionServices;
    using System.Threading;
    using System.Windows;

    public class MergeManager
    {
        /// <summary>
        /// Reset to false on every path through Merge and passed to RootProject.MergeSubject for
        /// each subject; nothing in this class sets it to true.
        /// </summary>
        private bool forceImageMerge;
        /// <summary>
        /// Passed unchanged to RootProject.MergeSubject for every subject; this class only reads
        /// it, so callers set it before Merge if they want it honoured.
        /// </summary>
        public bool forceBlankUpdating;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both events start with an empty handler, so raising them with no subscribers never hits
        /// a null delegate.
        /// </summary>
        public event EventHandler MergeCompleted = delegate { };

        /// <summary>
        /// Merge subscribes Merge_ImportProjectReady to this event and raises it with null
        /// arguments once the temporary folder holds the project files, which starts the rest of
        /// the merge.
        /// </summary>
        public event EventHandler MergeProjectReady = delegate { };

        /// <summary>
        /// When set, selects the source: a name ending in ".sdf" (case-sensitive) is copied as a
        /// bare database, and any other name is unpacked as an archive. When null, SourceDirectory
        /// is copied instead.
        /// </summary>
        public string ArchiveFilePath { get; set; }

        /// <summary>
        /// Copied onto MergeProject before the subject list is read, so it affects which subjects
        /// SubjectListMerge yields for the merge.
        /// </summary>
        public bool AllowFlaggedSubjectMerge { get; set; }

        public NotificationProgressInfo ProgressInfo { get; set; }

        public string SourceDirectory { get; set; }

        /// <summary>
        /// When true, failures while applying catalog tables or project settings are logged and
        /// ignored instead of aborting the merge, and no image files are copied into the root image
        /// folder.
        /// </summary>
        public bool DataOnlyMerge { get; set; }

        public FlowProject RootProject { get; set; }

        public FlowMasterDataContext FlowMasterDataContext { get; set; }

        /// <summary>
        /// Temporary folder named after the root project's GUID. Every source path must leave the
        /// merge database there as "&lt;guid&gt;.sdf", because Merge_RootProjectLoaded opens
        /// exactly that name.
        /// </summary>
        private string MergeTempDirPath { get; set; }

        /// <summary>
        /// The "Image" subfolder of the temporary folder; image files are copied from here into the
        /// root project's image folder.
        /// </summary>
        private string MergeTempImageDirPath { get; set; }

        private string ProjectGuidString { get; set; }

        /// <summary>
        /// The incoming project opened from the temporary .sdf; every merge step reads from it and
        /// writes into RootProject.
        /// </summary>
        private FlowProject MergeProject { get; set; }

        /// <summary>
        /// Entry point that stages the source into the temporary folder. It returns before the
        /// merge finishes whenever a background copy or unpack is needed; callers learn of the end
        /// only through MergeCompleted.
        /// </summary>
        public void Merge()
        {
            ProgressInfo.Display(true);

            // The root project is brought up to the current schema before its GUID is read and the
            // temporary folder is named after it.
            DbVersionManager.SynchFlowProject(RootProject);
            ProjectGuidString = this.RootProject.FlowProjectGuid.ToString();
            MergeTempDirPath = FlowContext.MakeTempSubDirectory(ProjectGuidString);
            // The handler is attached before any staging path can raise MergeProjectReady,
            // including the synchronous .sdf path just below.
            MergeProjectReady += Merge_ImportProjectReady;
            if (this.ArchiveFilePath != null)
            {
                // A bare database needs no unpacking, so it is copied synchronously. An older copy
                // with the same name is deleted first, because File.Copy without the overwrite
                // flag throws when the target exists.
                if (this.ArchiveFilePath.EndsWith(".sdf"))
                {
                    logger.Info("Merging SDF file: fileName='{0}'", ArchiveFilePath);
                    if (!Directory.Exists(MergeTempDirPath))
                    {
                        Directory.CreateDirectory(MergeTempDirPath);
                    }
                    if (File.Exists(Path.Combine(MergeTempDirPath, ProjectGuidString + ".sdf")))
                        File.Delete(Path.Combine(MergeTempDirPath, ProjectGuidString + ".sdf"));
                    File.Copy(ArchiveFilePath, Path.Combine(MergeTempDirPath, ProjectGuidString + ".sdf"));
                    forceImageMerge = false;
                    // Raised on the calling thread, so for an .sdf source the import steps up to
                    // the start of the subject worker run before Merge returns.
                    MergeProjectReady(null, null);
                    return;
                }
                logger.Info("Unpacking PAF file for merge: fileName='{0}'", ArchiveFilePath);
                forceImageMerge = false;
                ProgressInfo.Update("Unpacking project file.... (This could take a few minutes)");
                // Shared between the two workers through the closure: the unpack worker's
                // completion clears it, and the progress worker polls it to know when to stop.
                bool unpacking = true;
                FlowBackgroundWorkerManager.RunWorker(
                    (o, a) =>
                    {
                        // Extracts every entry into the temporary folder, overwriting existing
                        // files, using the application's configured archive password.
                        ZipUtility.ExtractArchive(ArchiveFilePath, MergeTempDirPath
                            , FastZip.Overwrite.Always, null, FlowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword);
                    }
                    , (o, a) =>
                    {
                        unpacking = false;
                    }
                );

                // Grows by one dot per second and is reset to a single dot when it reaches the
                // fixed length checked below, so the message appears to animate.
                string dots = ".";
                FlowBackgroundWorkerManager.RunWorker(
                    (o, a) =>
                    {
                        // Runs on a worker thread, so each message update is marshalled through
                        // the root project's dispatcher with Invoke, which waits until the update
                        // has run before the loop sleeps one second.
                        while (unpacking)
                        {
                            if (dots == ".............")
                            {
                                dots = ".";
                            }
                            this.RootProject.MainDispatcher.Invoke(
                                System.Windows.Threading.DispatcherPriority.Normal,
                                new Action(() =>
                                {
                                    ProgressInfo.Update("Unpacking project file (This could take a few minutes) " + dots);
                                })
                            );
                            dots += ".";
                            System.Threading.Thread.Sleep(1000);
                        }

                    }
                    , (o, a) =>
                    {
                        // The merge continues only from this completion callback, after the poll
                        // loop has seen the flag cleared. Unpacking that ends between polls
                        // therefore adds up to about one second before the import starts.
                        ProgressInfo.Update("Done unpacking project file");
                        MergeProjectReady(null, null);
                    }
                );
            }
            else
            {
                // Without an archive path, SourceDirectory is treated as an already unpacked
                // project folder and copied whole into the temporary folder.
                logger.Info("Merging an uncompressed project folder: sourceDirectory='{0}'", SourceDirectory);
                forceImageMerge = false;
                ProgressInfo.Update("Copying project files.... (This could take a few minutes)");
                bool copying = true;
                FlowBackgroundWorkerManager.RunWorker(
                    (o, a) =>
                    {
                        // An empty list is passed as the last argument, so the call gets no names
                        // to act on through it.
                        IOUtil.CopyDirectoryRecursive(SourceDirectory, MergeTempDirPath, new List<string>());
                    }
                    , (o, a) =>
                    {
                        copying = false;
                    }
                );

                // Same polling scheme as the archive branch: the copy worker clears copying, and
                // this loop refreshes the message once a second until it does.
                string dots = ".";
                FlowBackgroundWorkerManager.RunWorker(
                    (o, a) =>
                    {
                        while (copying)
                        {
                            if (dots == ".............")
                            {
                                dots = ".";
                            }
                            this.RootProject.MainDispatcher.Invoke(
                                System.Windows.Threading.DispatcherPriority.Normal,
                                new Action(() =>
                                {
                                    ProgressInfo.Update("Copying project files (This could take a few minutes) " + dots);
                                })
                            );
                            dots += ".";
                            System.Threading.Thread.Sleep(1000);
                        }

                    }
                    , (o, a) =>
                    {
                        ProgressInfo.Update("Done copying project files");
                        // As with unpacking, MergeProjectReady is raised only after the poll loop
                        // ends, so the import never starts while files are still being copied.
                        MergeProjectReady(null, null);
                    }
                );
            }

        }

        /// <summary>
        /// First step after staging. It reconnects and reloads the root project, copies shared side
        /// folders out of the temporary folder, and then calls Merge_RootProjectLoaded directly
        /// rather than through an event.
        /// </summary>
        private void Merge_ImportProjectReady(object sender, EventArgs e)
        {
            this.MergeTempImageDirPath = FlowContext.CombineDir(MergeTempDirPath, "Image");
            // Reconnecting, resynchronising the schema, adding subject columns and reloading the
            // subject list leave the root context fresh before it is compared with the incoming
            // data.
            this.RootProject.Connect(FlowMasterDataContext);
            DbVersionManager.SynchFlowProject(RootProject);
            RootProject.FlowProjectDataContext.addMoreColumnsToSubjectFields();
            RootProject.FlowProjectDataContext.InitSubjectList();
            RootProject.FlowProjectDataContext.SubmitChanges();

            //Move other Archive folders if needed
            string layoutFolder = Path.Combine(MergeTempDirPath, "Layouts");
            string graphicsFolder = Path.Combine(MergeTempDirPath, "Graphics");
            string hotfolderFolder = Path.Combine(MergeTempDirPath, "HotFolderArchive");
            // Layout and graphics files are copied only when no file of the same name exists in
            // the shared folder, so existing files there are never replaced.
            if (Directory.Exists(layoutFolder))
            {
                foreach (string file in Directory.GetFiles(layoutFolder))
                {
                    string newFile = Path.Combine(FlowContext.FlowLayoutsDirPath, new FileInfo(file).Name);
                    if (!File.Exists(newFile))
                    {
                        File.Copy(file, newFile);
                    }
                }
            }
            if (Directory.Exists(graphicsFolder))
            {
                foreach (string file in Directory.GetFiles(graphicsFolder))
                {
                    string newFile = Path.Combine(FlowContext.FlowGraphicsDirPath, new FileInfo(file).Name);
                    if (!File.Exists(newFile))
                    {
                        File.Copy(file, newFile);
                    }
                }
            }
            if (Directory.Exists(hotfolderFolder))
            {
                // The hot-folder archive goes into a "HotFolderArchive" folder beside the root
                // project's image folder, which is created if missing.
                string newArchFolder = Path.Combine(new DirectoryInfo(this.RootProject.ImageDirPath).Parent.FullName, "HotFolderArchive");
                if (!Directory.Exists(newArchFolder))
                {
                    Directory.CreateDirectory(newArchFolder);
                }

                foreach (string file in Directory.GetFiles(hotfolderFolder))
                {
                    string newFile = Path.Combine(newArchFolder, new FileInfo(file).Name);
                    // A name clash is resolved by length. For incoming "a.jpg" when "a.jpg" exists
                    // with a different size, the loop tries "a_0.jpg", then "a_1.jpg", and so on.
                    // It stops at the first free name, or at the first existing candidate of equal
                    // length, which counts as the same file.
                    int i = 0;
                    while (File.Exists(newFile))
                    {
                        if (new FileInfo(file).Length == new FileInfo(newFile).Length)
                            break;
                        string fileName = new FileInfo(file).Name;
                        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
                        newFile = Path.Combine(newArchFolder, fileNameWithoutExtension + "_" + i++.ToString() + Path.GetExtension(fileName));
                    }
                    // Reached with an existing file only when the loop stopped on an equal-length
                    // match; that file is left as it is and nothing is copied.
                    if (!File.Exists(newFile))
                    {
                        File.Copy(file, newFile);
                    }
                }
            }


            this.Merge_RootProjectLoaded(null, null);
        }

        /// <summary>
        /// Opens the staged database as MergeProject, brings it to the current schema and adds the
        /// extra subject columns. The SubjectDataLoaded handler is attached before InitSubjectList,
        /// so the load notification reaches Merge_MergeProjectLoaded and starts the subject worker.
        /// </summary>
        private void Merge_RootProjectLoaded(object sender, EventArgs e)
        {
            string projectFilePath = FlowContext.Combine(
                MergeTempDirPath, ProjectGuidString + ".sdf");
            this.MergeProject = new FlowProject(projectFilePath, this.FlowMasterDataContext);
            DbVersionManager.SynchFlowProject(MergeProject);
            MergeProject.FlowProjectDataContext.addMoreColumnsToSubjectFields();
            MergeProject.FlowProjectDataContext.SubjectDataLoaded += Merge_MergeProjectLoaded;
            MergeProject.FlowProjectDataContext.InitSubjectList();
            MergeProject.FlowProjectDataContext.SubmitChanges();
            logger.Info("Merge root project loaded");
        }

        /// <summary>
        /// Runs when the incoming subject data is loaded. The flag is copied onto MergeProject
        /// first, so SubjectListMerge.Count, used here as the progress total, already reflects
        /// partial-merge filtering.
        /// </summary>
        private void Merge_MergeProjectLoaded(object sender, EventArgs e)
        {
            logger.Info("Allow for partial merge (subjects flagged for merge) : " + this.AllowFlaggedSubjectMerge.ToString());
            this.MergeProject.AllowFlaggedSubjectMerge = AllowFlaggedSubjectMerge;
            
            ProgressInfo.Update("Processing subject {0} of {1}", 0, this.MergeProject.SubjectListMerge.Count, 1, true);
            // The long part of the merge runs on a worker, and Merge_Complete gets its outcome; an
            // exception that escapes Merge_MergeSubjects arrives there as e.Error.
            FlowBackgroundWorkerManager.RunWorker(
                this.Merge_MergeSubjects,
                this.Merge_Complete);
        }


        /// <summary>
        /// On the .NET Framework this attribute lets the catch blocks in this method also receive
        /// corrupted-state exceptions, such as access violations, which would otherwise bypass
        /// them.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void Merge_MergeSubjects(object sender, DoWorkEventArgs e)
        {
            // Maps original image file names to the names used after copying into the root image
            // folder, so group images and subject images can be repointed before they are merged.
            Dictionary<string, string> renamedFiles;

            try
            {
                #region Merging Flow Catalog Stuff
                try
                {
                    // Invoke blocks this worker until the catalog tables are applied, and an
                    // exception thrown inside it reaches the catch block around this call.
                    RootProject.MainDispatcher.Invoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            try
                            {
                                logger.Debug("Apply Control Tables");
                                // Applies the incoming project's catalog control tables, read from
                                // its local database file, against the master context for the root
                                // project.
                                this.FlowMasterDataContext.ApplyControlTables(MergeProject.LocalDBPath, false, RootProject);
                                logger.Debug("Done Apply Control Tables");
                            }
                            catch (Exception f)
                            {
                                // In a data-only merge a catalog failure is dropped here.
                                // Otherwise it is rethrown, passes out of Invoke to the catch
                                // below, is logged, and ends the worker with an error.
                                if (!this.DataOnlyMerge)
                                {
                                    throw f;
                                }
                            }
                        }
                       )
                     );
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error in Merge Flow Catalog", ex);
                    if (!this.DataOnlyMerge)
                    {
                        throw ex;
                    }
                }
                #endregion

                #region Galleries and stuff

                try
                {
                    // Project settings, catalog, organization and galleries are changed on the
                    // root dispatcher, and the worker waits until they are done. The catch rules
                    // match the catalog step: data-only merges swallow errors, other merges abort.
                    this.RootProject.MainDispatcher.Invoke(
                           System.Windows.Threading.DispatcherPriority.Normal,
                           new Action(() =>
                           {
                               logger.Info("merge settings");
                               
                               try
                               {
                                   // Only the first row of each incoming control table is read;
                                   // each one describes the incoming project as a whole.
                                   Control_FlowProject merge_proj = MergeProject.FlowProjectDataContext.Control_FlowProjects.FirstOrDefault();
                                   Control_FlowCatalog merge_cat = MergeProject.FlowProjectDataContext.Control_FlowCatalogs.FirstOrDefault();
                                   Control_Organization merge_org = MergeProject.FlowProjectDataContext.Control_Organizations.FirstOrDefault();

                                   // The root project object is found in the master list by the
                                   // incoming project's GUID, so the settings below go to the
                                   // project instance the master context holds.
                                   FlowProject rootproj = this.FlowMasterDataContext.FlowProjectList.FirstOrDefault(p => p.FlowProjectGuid == merge_proj.FlowProjectGuid);

                                   if (merge_proj != null)
                                   {
                                       logger.Info("merge settings - proj gs");
                                       // Incoming values replace root values for green screen,
                                       // default background, name and creation date. The
                                       // description is replaced only when the incoming one is
                                       // non-empty, so a blank description never clears the
                                       // root's.
                                       if (merge_proj.IsGreenScreen != rootproj.IsGreenScreen)
                                       {
                                           rootproj.IsGreenScreen = merge_proj.IsGreenScreen;
                                       }
                                       if (merge_proj.DefaultGreenScreenBackground != rootproj.DefaultGreenScreenBackground)
                                       {
                                           rootproj.DefaultGreenScreenBackground = merge_proj.DefaultGreenScreenBackground;
                                       }
                                       logger.Info("merge settings - proj name and stuff");
                                       if (merge_proj.FlowProjectName != rootproj.FlowProjectName)
                                       {
                                           rootproj.FlowProjectName = merge_proj.FlowProjectName;
                                       }
                                       if (!string.IsNullOrEmpty(merge_proj.FlowProjectDesc) && merge_proj.FlowProjectDesc != rootproj.FlowProjectDesc)
                                       {
                                           rootproj.FlowProjectDesc = merge_proj.FlowProjectDesc;
                                       }
                                       if (merge_proj.DateCreated != rootproj.DateCreated)
                                       {
                                           rootproj.DateCreated = merge_proj.DateCreated;
                                       }
                                   }

                                   logger.Info("merge settings - Cat");
                                   // When the incoming catalog GUID differs from the root's, or
                                   // the root has no catalog, the root is pointed at the master
                                   // catalog with that GUID; if the master list has none,
                                   // FirstOrDefault gives null.
                                   if (merge_cat != null)
                                   {
                                       if (merge_cat.FlowCatalogGuid != null)
                                       {
                                           if (rootproj.FlowCatalog == null)
                                           {
                                               rootproj.FlowCatalog = this.FlowMasterDataContext.FlowCatalogList.FirstOrDefault(fc => fc.FlowCatalogGuid == merge_cat.FlowCatalogGuid);
                                           }
                                           else
                                           {
                                               if (merge_cat.FlowCatalogGuid != null)
                                               {
                                                   if (rootproj.FlowCatalog != null)
                                                   {
                                                       if (merge_cat.FlowCatalogGuid != rootproj.FlowCatalog.FlowCatalogGuid)
                                                       {
                                                           rootproj.FlowCatalog = this.FlowMasterDataContext.FlowCatalogList.FirstOrDefault(fc => fc.FlowCatalogGuid == merge_cat.FlowCatalogGuid);
                                                       }
                                                   }
                                               }
                                           }
                                       }
                                   }
                                   logger.Info("merge settings - Org");
                                   // Organization details are merged only when both projects refer
                                   // to the same organization GUID. Each incoming field overwrites
                                   // the master organization's value only when it is non-empty, so
                                   // blank incoming fields keep existing data.
                                   if (merge_org.OrganizationGuid == rootproj.Organization.OrganizationGuid)
                                   {
                                       Organization root_org = this.FlowMasterDataContext.Organizations.FirstOrDefault(or => or.OrganizationGuid == merge_org.OrganizationGuid);
                                       if (root_org != null)
                                       {
                                           if (!string.IsNullOrEmpty(merge_org.OrganizationAddressLine1))
                                           {
                                               root_org.OrganizationAddressLine1 = merge_org.OrganizationAddressLine1;
                                           }
                                           if (!string.IsNullOrEmpty(merge_org.OrganizationAddressLine2))
                                           {
                                               root_org.OrganizationAddressLine2 = merge_org.OrganizationAddressLine2;
                                           }
                                           if (!string.IsNullOrEmpty(merge_org.OrganizationCity))
                                           {
                                               root_org.OrganizationCity = merge_org.OrganizationCity;
                                           }
                                           if (!string.IsNullOrEmpty(merge_org.OrganizationStateCode))
                                           {
                                               root_org.OrganizationStateCode = merge_org.OrganizationStateCode;
                                           }
                                           if (!string.IsNullOrEmpty(merge_org.OrganizationZipCode))
                                           {
                                               root_org.OrganizationZipCode = merge_org.OrganizationZipCode;
                                           }
                                           if (!string.IsNullOrEmpty(merge_org.OrganizationShippingAddressLine1))
                                           {
                                               root_org.OrganizationShippingAddressLine1 = merge_org.OrganizationShippingAddressLine1;
                                           }
                                           if (!string.IsNullOrEmpty(merge_org.OrganizationShippingAddressLine2))
                                           {
                                               root_org.OrganizationShippingAddressLine2 = merge_org.OrganizationShippingAddressLine2;
                                           }
                                           if (!string.IsNullOrEmpty(merge_org.OrganizationShippingCity))
                                           {
                                               root_org.OrganizationShippingCity = merge_org.OrganizationShippingCity;
                                           }
                                           if (!string.IsNullOrEmpty(merge_org.OrganizationShippingStateCode))
                                           {
                                               root_org.OrganizationShippingStateCode = merge_org.OrganizationShippingStateCode;
                                           }
                                           if (!string.IsNullOrEmpty(merge_org.OrganizationShippingZipCode))
                                           {
                                               root_org.OrganizationShippingZipCode = merge_org.OrganizationShippingZipCode;
                                           }
                                           if (!string.IsNullOrEmpty(merge_org.OrganizationContactEmail))
                                           {
                                               root_org.OrganizationContactEmail = merge_org.OrganizationContactEmail;
                                           }
                                           if (!string.IsNullOrEmpty(merge_org.OrganizationContactName))
                                           {
                                               root_org.OrganizationContactName = merge_org.OrganizationContactName;
                                           }
                                           if (!string.IsNullOrEmpty(merge_org.OrganizationContactPhone))
                                           {
                                               root_org.OrganizationContactPhone = merge_org.OrganizationContactPhone;
                                           }
                                       }
                                   }

                                   // Only the first gallery on each side is compared. The incoming
                                   // one is inserted when the root has none, replaces a root
                                   // gallery that has no code, or replaces one whose modify date
                                   // is missing or older. An incoming gallery without a code never
                                   // replaces an existing one.
                                   if (MergeProject.FlowProjectDataContext.OnlineGalleries.Any())
                                   {
                                       logger.Debug("Merging Online Galleries");
                                       OnlineGallery merge_gal = MergeProject.FlowProjectDataContext.OnlineGalleries.First();
                                       OnlineGallery root_gal = null;
                                       if (RootProject.FlowProjectDataContext.OnlineGalleries.Any())
                                       {
                                           root_gal = RootProject.FlowProjectDataContext.OnlineGalleries.First();
                                       }
                                       if (root_gal == null)
                                       {
                                           RootProject.FlowProjectDataContext.OnlineGalleries.InsertOnSubmit(merge_gal);
                                       }
                                       else if (merge_gal.GalleryCode != null && root_gal.GalleryCode == null)
                                       {
                                           RootProject.FlowProjectDataContext.OnlineGalleries.DeleteOnSubmit(root_gal);
                                           RootProject.FlowProjectDataContext.OnlineGalleries.InsertOnSubmit(merge_gal);
                                       }
                                       else if (merge_gal.GalleryCode != null && (merge_gal.LastModifyDate != null && (root_gal.LastModifyDate == null || (merge_gal.LastModifyDate > root_gal.LastModifyDate))))
                                       {
                                           RootProject.FlowProjectDataContext.OnlineGalleries.DeleteOnSubmit(root_gal);
                                           RootProject.FlowProjectDataContext.OnlineGalleries.InsertOnSubmit(merge_gal);
                                       }
                                   }

                                   // Project galleries follow the same first-row rules as online
                                   // galleries: insert if missing, replace one without a code, or
                                   // replace an older or undated one.
                                   if (MergeProject.FlowProjectDataContext.ProjectGalleries.Any())
                                   {
                                       logger.Debug("Merging IQ Galleries");
                                       ProjectGallery merge_gal = MergeProject.FlowProjectDataContext.ProjectGalleries.First();
                                       ProjectGallery root_gal = null;
                                       if (RootProject.FlowProjectDataContext.ProjectGalleries.Any())
                                       {
                                           root_gal = RootProject.FlowProjectDataContext.ProjectGalleries.First();
                                       }
                                       if (root_gal == null)
                                       {
                                           RootProject.FlowProjectDataContext.ProjectGalleries.InsertOnSubmit(merge_gal);
                                       }
                                       else if (merge_gal.GalleryCode != null && root_gal.GalleryCode == null)
                                       {
                                           RootProject.FlowProjectDataContext.ProjectGalleries.DeleteOnSubmit(root_gal);
                                           RootProject.FlowProjectDataContext.ProjectGalleries.InsertOnSubmit(merge_gal);
                                       }
                                       else if (merge_gal.GalleryCode != null && (merge_gal.LastModifyDate != null && (root_gal.LastModifyDate == null || (merge_gal.LastModifyDate > root_gal.LastModifyDate))))
                                       {
                                           RootProject.FlowProjectDataContext.ProjectGalleries.DeleteOnSubmit(root_gal);
                                           RootProject.FlowProjectDataContext.ProjectGalleries.InsertOnSubmit(merge_gal);
                                       }
                                   }

                               }
                               catch (Exception f)
                               {
                                   if (!this.DataOnlyMerge)
                                   {
                                       throw f;
                                   }
                               }
                           }
                          )
                        );
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error in Merge Galleries", ex);
                    if (!this.DataOnlyMerge)
                    {
                        throw ex;
                    }
                }
                // Deleted packages and options are synced here, before subjects are merged, and
                // again after groups further down.
                this.MergeDeleteOrders();
                renamedFiles = new Dictionary<string, string>();

                if (this.DataOnlyMerge)
                {
                    logger.Info("DATA ONLY MERGE, no image files should be moved or copied");
                }
                else
                {
                    logger.Info("copying image files, looking for renamed images");
                    // Images are copied from the temporary image folder into the root image
                    // folder. The returned map lists the files that were stored under a different
                    // name, and the steps below use it to repoint records.
                    renamedFiles = IOUtil.CopyFiles(MergeTempImageDirPath, RootProject.ImageDirPath, true, "_A");
                }

                try
                {
                    // Incoming group images are repointed to renamed files in MergeProject itself,
                    // before MergeGroupImages reads them, so root records reference the names
                    // actually on disk.
                    if (renamedFiles.Count() > 0)
                    {
                        logger.Debug("Merge: Copy all new files to Images dir");
                        foreach (var gi in MergeProject.FlowProjectDataContext.GroupImageList)
                        {
                            if (renamedFiles.ContainsKey(gi.ImageFileName))
                            {
                                gi.ImageFileName = renamedFiles[gi.ImageFileName];
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error in Renaming files", ex);
                    throw ex;
                }


                #endregion

                logger.Debug("Merging Group Group Images");
                try
                {
                    // Group-to-group-image links and then group images are handed one by one to
                    // the root project, with the temporary folder for any file access; the first
                    // failure aborts the merge.
                    foreach (GroupGroupImage rggi in MergeProject.FlowProjectDataContext.GroupGroupImages)
                    {
                        RootProject.MergeGroupGroupImages(rggi, MergeTempDirPath);
                    }

                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error in Merge Group Images", ex);
                    throw ex;
                }

                #region Group Images
                logger.Debug("Merging Group Images");
                try
                {
                    foreach (GroupImage rggi in MergeProject.FlowProjectDataContext.GroupImageList)
                    {
                        RootProject.MergeGroupImages(rggi, MergeTempDirPath);
                    }

                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error in Merge Group Images", ex);
                    throw ex;
                }
                #endregion

                #region Image Deliveries
                logger.Debug("Merging Digital Deliveries");
                try
                {
                    foreach (var imgd in MergeProject.FlowProjectDataContext.ImageDeliveries)
                    {
                        // Deliveries are matched on the subject image GUID. An unmatched one gets
                        // a new row that is inserted and submitted at once, and then all fields
                        // are copied from the incoming row, with one final submit after the loop.
                        var imgroot = RootProject.FlowProjectDataContext.ImageDeliveries.FirstOrDefault(imd => imd.SubjectImageGuid == imgd.SubjectImageGuid);
                        if (imgroot == null)
                        {
                            imgroot = new ImageDelivery();
                            RootProject.FlowProjectDataContext.ImageDeliveries.InsertOnSubmit(imgroot);
                            RootProject.FlowProjectDataContext.SubmitChanges();
                        }

                        imgroot.SydevexSubjectImageID = imgd.SydevexSubjectImageID;
                        imgroot.SubjectImageGuid = imgd.SubjectImageGuid;
                        imgroot.Email = imgd.Email;
                        imgroot.SentToSydevex = imgd.SentToSydevex;
                        imgroot.SydevexSubjectID = imgd.SydevexSubjectID;
                        imgroot.Phone = imgd.Phone;
                        imgroot.AccessCode = imgd.AccessCode;
                        imgroot.PackageSummary = imgd.PackageSummary;
                        imgroot.IsProof = imgd.IsProof;
                        imgroot.OrderProductID = imgd.OrderProductID;
                    }
                    RootProject.FlowProjectDataContext.SubmitChanges();
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error in Merge Dig Delivs", ex);
                    throw ex;
                }
                #endregion

                logger.Debug("Merging Subjects");
                try
                {
                    try
                    {
                        logger.Debug("Merging Subjects - Init Subject List");
                        // The root subject list is reloaded so the subject merge compares against
                        // the state left by the group and delivery steps.
                        RootProject.FlowProjectDataContext.InitSubjectList();
                        logger.Debug("Merging Subjects - Done with Init Subject List");
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Merge in init subject list\n" + ex.Message);
                        throw ex;
                    }
                    // Each subject is tried up to six times. A failure waits half a second and
                    // retries, and the sixth failure rethrows, which aborts the merge after
                    // roughly three seconds of retries for that subject.
                    foreach (Subject subject in MergeProject.SubjectListMerge)
                    {
                        logger.Info("Mergeing Subject: " + subject.TicketCode);
                        int tryTimes = 0;
                        bool bb = true;
                        while (bb)
                        {
                            try
                            {
                                // Subjects without a ticket code get a generated one, and blank
                                // first or last names become "No Data", so each merged subject has
                                // these values filled.
                                if (string.IsNullOrEmpty(subject.TicketCode))
                                {
                                    subject.TicketCode = TicketGenerator.GenerateTicketString();
                                    logger.Info("Missing TicketCode, created new: " + subject.TicketCode);
                                }
                                if (string.IsNullOrEmpty(subject.SubjectData["First Name"].Value.ToString()))
                                {
                                    subject.SubjectData["First Name"].Value = "No Data";
                                    logger.Info("Missing First Name, created new: No Data");
                                }
                                if (string.IsNullOrEmpty(subject.SubjectData["Last Name"].Value.ToString()))
                                {
                                    subject.SubjectData["Last Name"].Value = "No Data";
                                    logger.Info("Missing Last Name, created new: No Data");
                                }
                                
                                logger.Debug("Merging Subjects - " + subject.FormalFullName + " - " + subject.TicketCode);
                                // Subject images are repointed to renamed files before the subject
                                // is merged, the same way as group images above.
                                if (renamedFiles.Count() > 0)
                                {
                                    logger.Debug("Merging Subjects - Dealing with renamed files");
                                    foreach (var si in subject.ImageList)
                                    {
                                        if (renamedFiles.ContainsKey(si.ImageFileName))
                                        {
                                            si.ImageFileName = renamedFiles[si.ImageFileName];
                                        }
                                    }
                                    logger.Debug("Merging Subjects - Done with renamed files");
                                }

                                logger.Debug("Merging Subjects - The Beef");
                                RootProject.MergeSubject(subject, MergeTempDirPath, forceImageMerge, forceBlankUpdating);
                                logger.Debug("Merging Subjects - Done with The Beef");
                                // The increment is applied once per merged subject, matching the
                                // total of SubjectListMerge.Count given to ProgressInfo when the
                                // worker started.
                                ProgressInfo++;
                                bb = false;
                            }
                            catch (Exception ex)
                            {
                                logger.Info("IGNORING ERROR, TRYING AGAIN: " + ex.Message);
                                System.Threading.Thread.Sleep(500);
                                tryTimes++;
                                if (tryTimes > 5)
                                {
                                    logger.Error("BAD ERROR, Could not merge subject");
                                    throw ex;
                                }
                            }
                        }
                    }
                    RootProject.FlowProjectDataContext.SubmitChanges();
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error in Merge Subjects", ex);
                    throw ex;
                }
                #region Group Stuff
                // Incoming groups are matched by GUID first and then by identical description, but
                // only descriptions longer than three characters. "Band" can match by name and
                // "Art" cannot. Unmatched groups are cloned into the root project.
                if (MergeProject.FlowProjectDataContext.Groups.Any())
                {
                    logger.Debug("Merging Groups");
                    foreach (Group incomingGroup in MergeProject.FlowProjectDataContext.Groups)
                    {
                        // The incoming group is tied to the merge context so its Subjects
                        // collection resolves against the incoming data.
                        incomingGroup.FlowProjectDataContext = MergeProject.FlowProjectDataContext;
                        Group toGroup = null;
                        if (RootProject.FlowProjectDataContext.Groups.Any(g => g.GroupGuid == incomingGroup.GroupGuid))
                        {
                            toGroup = RootProject.FlowProjectDataContext.Groups.First(g => g.GroupGuid == incomingGroup.GroupGuid);
                            toGroup.FlowProjectDataContext = RootProject.FlowProjectDataContext;
                        }
                        if (toGroup == null)
                        {
                            if (RootProject.FlowProjectDataContext.Groups.Any(g => g.GroupDesc != null && g.GroupDesc.Length > 3 && g.GroupDesc == incomingGroup.GroupDesc))
                            {
                                toGroup = RootProject.FlowProjectDataContext.Groups.First(g => g.GroupDesc == incomingGroup.GroupDesc);
                                toGroup.FlowProjectDataContext = RootProject.FlowProjectDataContext;
                            }
                        }
                        bool isNewGroup = false;
                        if (toGroup == null)
                        {
                            toGroup = incomingGroup.Clone();
                            toGroup.FlowProjectDataContext = RootProject.FlowProjectDataContext;
                            RootProject.FlowProjectDataContext.Groups.InsertOnSubmit(toGroup);
                            isNewGroup = true;
                            RootProject.FlowProjectDataContext.SubmitChanges();
                        }
                        else
                        {
                            // For an existing group, each incoming member that is not yet in the
                            // group is looked up among root subjects by GUID and assigned. Members
                            // missing from the root project are skipped.
                            foreach (Subject incomingSubject in incomingGroup.Subjects)
                            {
                                if (!toGroup.Subjects.Any(ss => ss.SubjectGuid == incomingSubject.SubjectGuid))
                                {
                                    Subject addSubject = RootProject.FlowProjectDataContext.Subjects.FirstOrDefault(sss => sss.SubjectGuid == incomingSubject.SubjectGuid);
                                    if (addSubject != null)
                                        toGroup.AssignSubject(addSubject);
                                }
                            }
                            RootProject.FlowProjectDataContext.SubmitChanges();
                        }
                        // For a newly cloned group, the incoming membership rows for its GUID are
                        // inserted into the root context as they are, instead of being assigned
                        // subject by subject.
                        if (isNewGroup)
                        {
                            foreach (GroupSubject gs in MergeProject.FlowProjectDataContext.GroupSubjects.Where(gs => gs.GroupGuid == incomingGroup.GroupGuid))
                            {
                                RootProject.FlowProjectDataContext.GroupSubjects.InsertOnSubmit(gs);
                            }
                            RootProject.FlowProjectDataContext.SubmitChanges();
                        }
                    }
                }
                #endregion


                // Second pass over deleted packages and options, after subjects and groups exist
                // in the root project.
                this.MergeDeleteOrders();

                #region Mega sync

                //Deleted Subject Images
                try
                {
                    // Deletion records are reduced to one per image GUID. Each GUID is removed
                    // from root subject images, together with their order image options, and from
                    // root group images, when either side has it.
                    if (MergeProject.FlowProjectDataContext.DeletedSubjectImages.Count() > 0)
                    {
                        logger.Debug("Merge: Sync Deleted Images");
                        List<DeletedSubjectImage> ddi = MergeProject.FlowProjectDataContext.DeletedSubjectImages.GroupBy(p => p.SubjectImageGuid).Select(g => g.First()).ToList();
                        logger.Info("Merge: found images to delete - " + ddi.Count().ToString());
                        int im = 0;
                        foreach (var dsi in ddi)
                        {                            
                            logger.Info("Merge: deleting image number " + im++);
                            if (RootProject.FlowProjectDataContext.ImageList.Any(si => si.SubjectImageGuid == dsi.SubjectImageGuid))
                            {
                                if (RootProject.MainDispatcher != null)
                                {
                                    // When the root project has a dispatcher, the subject image is
                                    // removed on it and the worker waits. The options are deleted
                                    // and submitted before the image is detached from its subject.
                                    RootProject.MainDispatcher.Invoke(
                                        System.Windows.Threading.DispatcherPriority.Normal,
                                        new Action(() =>
                                        {
                                            SubjectImage deleteSubjectImage = RootProject.FlowProjectDataContext.ImageList.First(si => si.SubjectImageGuid == dsi.SubjectImageGuid);

                                            RootProject.FlowProjectDataContext.OrderImageOptions.DeleteAllOnSubmit(RootProject.FlowProjectDataContext.OrderImageOptions.Where(oio => oio.SubjectImage.SubjectImageGuid == deleteSubjectImage.SubjectImageGuid));
                                            RootProject.FlowProjectDataContext.SubmitChanges();

                                            deleteSubjectImage.Subject.DetachImage(deleteSubjectImage.ImageFileName);
                                        })
                                    );
                                }
                                else
                                {
                                    SubjectImage deleteSubjectImage = RootProject.FlowProjectDataContext.ImageList.First(si => si.SubjectImageGuid == dsi.SubjectImageGuid);
                                    RootProject.FlowProjectDataContext.OrderImageOptions.DeleteAllOnSubmit(RootProject.FlowProjectDataContext.OrderImageOptions.Where(oio => oio.SubjectImage.SubjectImageGuid == deleteSubjectImage.SubjectImageGuid));
                                    RootProject.FlowProjectDataContext.SubmitChanges();
                                    deleteSubjectImage.Subject.DetachImage(deleteSubjectImage.ImageFileName);
                                }
                            }
                            if (RootProject.FlowProjectDataContext.GroupImageList.Any(si => si.GroupImageGuid == dsi.SubjectImageGuid))
                            {

                                // Both branches find the group image and delete it through
                                // DeleteGroupImage on the worker thread.
                                if (RootProject.MainDispatcher != null)
                                {
                                    GroupImage deleteSubjectImage = RootProject.FlowProjectDataContext.GroupImageList.First(si => si.GroupImageGuid == dsi.SubjectImageGuid);
                                    DeleteGroupImage(deleteSubjectImage);
                                }
                                else
                                {
                                    GroupImage deleteSubjectImage = RootProject.FlowProjectDataContext.GroupImageList.First(si => si.GroupImageGuid == dsi.SubjectImageGuid);
                                    DeleteGroupImage(deleteSubjectImage);
                                }


                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error in Merge Sync Deleted Images", ex);
                    throw ex;
                }

                //Deleted Subject
                try
                {
                    // Deleted subjects are reduced to one record per subject GUID, and a root
                    // subject is removed only when it has no assigned images. Any exception inside
                    // this loop is discarded, which stops processing of the remaining deleted
                    // subjects without failing the merge.
                    if (MergeProject.FlowProjectDataContext.DeletedSubjects.Count() > 0)
                    {
                        logger.Debug("Merge: Sync Deleted Subjects");
                        try
                        {
                            foreach (DeletedSubject ds in MergeProject.FlowProjectDataContext.DeletedSubjects.GroupBy(p => p.SubjectGuid).Select(g => g.First()).ToList())
                            {
                                if (RootProject.FlowProjectDataContext.Subjects.Any(si => si.SubjectGuid == ds.SubjectGuid))
                                {
                                    if (RootProject.MainDispatcher != null)
                                    {
                                        RootProject.MainDispatcher.Invoke(
                                            System.Windows.Threading.DispatcherPriority.Normal,
                                            new Action(() =>
                                            {
                                                Subject deleteSubject = RootProject.FlowProjectDataContext.Subjects.First(si => si.SubjectGuid == ds.SubjectGuid);
                                                if (deleteSubject != null)
                                                {
                                                    if (!deleteSubject.HasAssignedImages)
                                                    {
                                                        RootProject.SubjectList.DeleteSubject(deleteSubject);
                                                    }
                                                }

                                            })
                                        );
                                    }
                                    else
                                    {
                                        Subject deleteSubject = RootProject.FlowProjectDataContext.Subjects.First(si => si.SubjectGuid == ds.SubjectGuid);
                                        if (deleteSubject != null)
                                        {
                                            if (!deleteSubject.HasAssignedImages)
                                            {
                                                RootProject.SubjectList.DeleteSubject(deleteSubject);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error in Merge Sync Deleted Sbuject", ex);
                    throw ex;
                }
                #endregion



            }
            catch (Exception ex)
            {
                // Any failure that reaches here is logged with the project name and rethrown, so
                // the worker ends and Merge_Complete receives it as e.Error.
                logger.Error("Error in Merge for {0} \n {1}", RootProject.FlowProjectName, ex.Message);
                throw ex;
            }
            logger.Info("Begin Merge for {0}", RootProject.FlowProjectName);
        }

        #region DeleteOrderStuff

        /// <summary>
        /// Replays the incoming project's deletion records for order packages, order image options
        /// and subject order options against the root project. Each kind is checked only when its
        /// table has rows, and any failure is logged and rethrown.
        /// </summary>
        private void MergeDeleteOrders()
        {
            //Deleted Orders and stuff
            //Order Packages
            try
            {
                if (MergeProject.FlowProjectDataContext.DeletedOrderPackages.Count() > 0)
                {
                    logger.Debug("Merge: Sync Deleted Packages");
                    // Package records are reduced to one per package ID. A root package is removed
                    // only when both its ID and its add date match, so a package with the same ID
                    // but a different add date is kept.
                    foreach (DeletedOrderPackage dop in MergeProject.FlowProjectDataContext.DeletedOrderPackages.GroupBy(p => p.OrderPackageID).Select(g => g.First()).ToList())
                    {
                        if (RootProject.FlowProjectDataContext.OrderPackages.Any(op => op.OrderPackageID == dop.OrderPackageID && op.AddDate == dop.AddDate))
                        {
                            if (RootProject.MainDispatcher != null)
                            {
                                OrderPackage dp = RootProject.FlowProjectDataContext.OrderPackages.First(op => op.OrderPackageID == dop.OrderPackageID && op.AddDate == dop.AddDate);
                                dp.SubjectOrder.RemoveOrderPackage(dp, RootProject.FlowProjectDataContext);
                            }
                            else
                            {
                                OrderPackage dp = RootProject.FlowProjectDataContext.OrderPackages.First(op => op.OrderPackageID == dop.OrderPackageID && op.AddDate == dop.AddDate);
                                dp.SubjectOrder.RemoveOrderPackage(dp, RootProject.FlowProjectDataContext);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error in Merge Sync Deleted Pacakges", ex);
                throw ex;
            }


            //OrderImageOptions
            try
            {
                if (MergeProject.FlowProjectDataContext.DeletedOrderImageOptions.Count() > 0)
                {
                    logger.Debug("Merge: Sync Deleted OrderImageOptions");
                    // Order image option records are not deduplicated. Each one is matched on
                    // subject image GUID and resource URL and removed through its subject with an
                    // immediate submit.
                    foreach (DeletedOrderImageOption dop in MergeProject.FlowProjectDataContext.DeletedOrderImageOptions.ToList())
                    {
                        if (RootProject.FlowProjectDataContext.OrderImageOptions.Any(op => op.SubjectImage.SubjectImageGuid == dop.SubjectImageGuid && op.ResourceURL == dop.ResourceURL))
                        {
                            if (RootProject.MainDispatcher != null)
                            {
                                logger.Debug("Merge: Sync Deleted OrderImageOptions A");
                                logger.Debug("Merge: Sync Deleted OrderImageOptions Begin");
                                OrderImageOption dp = RootProject.FlowProjectDataContext.OrderImageOptions.First(op => op.SubjectImage.SubjectImageGuid == dop.SubjectImageGuid && op.ResourceURL == dop.ResourceURL);
                                logger.Debug("Merge: Sync Deleted OrderImageOptions ImageGuid - " + dp.SubjectImage.SubjectImageGuid.ToString());
                                dp.SubjectImage.Subject.RemoveCatalogOption(dp, false);
                                RootProject.FlowProjectDataContext.SubmitChanges();
                                logger.Debug("Merge: Sync Deleted OrderImageOptions End");
                                logger.Debug("Merge: Sync Deleted OrderImageOptions B");
                                // With a dispatcher present, each removal is followed by a
                                // three-second pause, so three matching records add about nine
                                // seconds to the merge.
                                Thread.Sleep(3000);
                            }
                            else
                            {
                                OrderImageOption dp = RootProject.FlowProjectDataContext.OrderImageOptions.First(op => op.SubjectImage.SubjectImageGuid == dop.SubjectImageGuid && op.ResourceURL == dop.ResourceURL);
                                dp.SubjectImage.Subject.RemoveCatalogOption(dp, false);
                                RootProject.FlowProjectDataContext.SubmitChanges();
                            }
                        }
                    }

                }
                if (MergeProject.FlowProjectDataContext.DeletedSubjectOrderOptions.Count() > 0)
                {
                    logger.Debug("Merge: Sync Deleted SubjectOrderOptions");
                    // Subject order options are matched on subject GUID and resource URL and
                    // removed through the subject. This method submits nothing after these
                    // removals, so they are saved by the next submit on the root context.
                    foreach (DeletedSubjectOrderOption dop in MergeProject.FlowProjectDataContext.DeletedSubjectOrderOptions.ToList())
                    {
                        if (RootProject.FlowProjectDataContext.OrderSubjectOrderOptions.Any(op => op.SubjectOrder.Subject.SubjectGuid == dop.SubjectGuid && op.ResourceURL == dop.ResourceURL))
                        {
                            if (RootProject.MainDispatcher != null)
                            {
                                OrderSubjectOrderOption dp = RootProject.FlowProjectDataContext.OrderSubjectOrderOptions.First(op => op.SubjectOrder.Subject.SubjectGuid == dop.SubjectGuid && op.ResourceURL == dop.ResourceURL);
                                dp.SubjectOrder.Subject.RemoveCatalogOption(dp, false);
                            }
                            else
                            {
                                OrderSubjectOrderOption dp = RootProject.FlowProjectDataContext.OrderSubjectOrderOptions.First(op => op.SubjectOrder.Subject.SubjectGuid == dop.SubjectGuid && op.ResourceURL == dop.ResourceURL);
                                dp.SubjectOrder.Subject.RemoveCatalogOption(dp, false);
                            }

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error in Merge Sync Deleted Order Options", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Removes a group image from the root's in-memory list and its table and submits that. It
        /// then records a deletion entry under the group image's GUID unless one already exists;
        /// that entry is inserted but not submitted here, so it waits for the next submit on the
        /// root context.
        /// </summary>
        private void DeleteGroupImage(GroupImage img)
        {
            RootProject.FlowProjectDataContext.GroupImageList.Remove(img);
            RootProject.FlowProjectDataContext.GroupImages.DeleteOnSubmit(img);
            RootProject.FlowProjectDataContext.SubmitChanges();
            if (!RootProject.FlowProjectDataContext.DeletedSubjectImages.Any(ds => ds.SubjectImageGuid == img.GroupImageGuid))
            {
                DeletedSubjectImage nsi = new DeletedSubjectImage();
                nsi.DeleteDate = DateTime.Now;
                nsi.SubjectImageGuid = img.GroupImageGuid;
                nsi.FileName = img.ImageFileName;
                RootProject.FlowProjectDataContext.DeletedSubjectImages.InsertOnSubmit(nsi);
            }
        }
        #endregion

        /// <summary>
        /// Runs when the subject worker ends. On a server the progress display is completed
        /// directly; otherwise the message is updated and a Done button is shown for the user.
        /// </summary>
        private void Merge_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                logger.ErrorException("Merge failed", e.Error);
                if (this.FlowMasterDataContext.PreferenceManager.Application.IsFlowServer)
                {
                    ProgressInfo.Complete("Merge failed.");
                }
                else
                {
                    ProgressInfo.Update("Merge failed.");
                    ProgressInfo.ShowDoneButton();
                }
                // Raised still, so the caller enables its menus again and reloads the project.
                MergeCompleted(this, new EventArgs());
                return;
            }
            if (this.FlowMasterDataContext.PreferenceManager.Application.IsFlowServer)
            {
                ProgressInfo.Complete("Merge completed.");
            }
            else
            {
                ProgressInfo.Update("Merge completed.");
                ProgressInfo.ShowDoneButton();
            }

            logger.Info("Merge complete");
            // After success the completion message stays visible for one second before
            // MergeCompleted is raised.
            System.Threading.Thread.Sleep(1000);

            MergeCompleted(this, new EventArgs());
            // When capture is set to one image per subject, the merged root subjects are scanned
            // after MergeCompleted is raised. The first subject with more than one image triggers
            // a single warning.
            if (this.FlowMasterDataContext.PreferenceManager.Capture.OneImagePerSubject)
            {
                bool HasMultiImages = false;
                foreach (Subject sub in this.RootProject.SubjectList)
                {
                    if (sub.SubjectImages.Count > 1)
                    {
                        HasMultiImages = true;
                        break;
                    }
                }
                if (HasMultiImages == true)
                {
                    MessageBox.Show("Warning, you have subjects with more than 1 image.\n\nRun a filter for Subjects with more than 1 image.");
                }
            }
        }
    }
}
