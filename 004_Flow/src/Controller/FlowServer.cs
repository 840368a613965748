/*
 * Runs a background loop that drains a list of incoming client project files and merges or imports
 * each one into the master project data. Begin starts the loop on a background worker. Each pass
 * re-checks locked files and takes unlocked entries one at a time, sending .sdf files down a merge
 * path and .paf or extension-less entries down an attach-or-merge path. Merge, attach, list
 * removal and dialogs run on the UI thread through the Dispatcher, while the worker thread polls a
 * shared waitForLoad flag. That flag is cleared by the controller's PropertyChanged events or by a
 * failure. Processed files are deleted or backed up, failed ones go to a qc folder, and the file
 * crawler is stopped for each item and restarted after it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.ComponentModel;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.View.Dialogs;
using StructureMap;
using Flow.Schema.LinqModel;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Lib.AsyncWorker;
using System.Collections.Generic;
using NLog;

namespace Flow.Controller
{
    /// <summary>
    /// Holds the controller whose ProjectController supplies the incoming list, preferences and
    /// merge operations, plus the Dispatcher used for every step that must run on the UI thread.
    /// </summary>
    public class FlowServer
    {
        static Logger logger = LogManager.GetCurrentClassLogger();
        FlowBackgroundWorker bWorker;
        private FlowController FlowController { get; set; }
        /// <summary>
        /// Set true by Begin and tested at the top of every pass of the engine loop.
        /// </summary>
        private bool keepRunning { get; set; }
        /// <summary>
        /// Dispatcher.Invoke is synchronous, so each dispatched block finishes before the worker
        /// thread moves on. Values written inside the block, such as deleteFile or doInit, can
        /// therefore be read right after the call.
        /// </summary>
        private Dispatcher dispatcher { get; set; }

        /// <summary>
        /// Only stores its dependencies. No work starts until Begin is called.
        /// </summary>
        public FlowServer(FlowController flowController, Dispatcher disp)
        {
            FlowController = flowController;
            dispatcher = disp;
            
        }

        /// <summary>
        /// Sets the run flag before the worker starts, so the loop's first check sees it true. The
        /// worker returned by RunWorker replaces the one created on the line before it.
        /// </summary>
        public void Begin()
        {
            keepRunning = true;
            bWorker = new FlowBackgroundWorker();
            bWorker = FlowBackgroundWorkerManager.RunWorker(ServerEngine, ServerEngine_Stopped);
        }

        /// <summary>
        /// Completion callback passed to RunWorker. It takes no action.
        /// </summary>
        private void ServerEngine_Stopped(object sender, RunWorkerCompletedEventArgs e)
        {
          
        }
        /// <summary>
        /// DoWork body for the background worker. An exception that escapes the engine is logged
        /// with its message and then rethrown to the worker.
        /// </summary>
        private void ServerEngine(object sender, DoWorkEventArgs e)
        {
            try
            {
                StartServerEngine();
            }
            catch (Exception ex)
            {
                logger.Error("Error in FlowServer: " + ex.Message);
                throw ex;
            }
        }
        /// <summary>
        /// Main server loop. It runs until keepRunning is false and keeps its state in locals. The
        /// PropertyChanged handler below captures those locals, so the handler and the worker
        /// thread share the same variables.
        /// </summary>
        private void StartServerEngine()
        {
            string incomingDir = Path.Combine(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ProjectsDirectory, "incoming");
            // Records that the previous pass found the server switched off, so the initialization
            // prompt is offered only on the first pass after it comes back on.
            bool wasOff = false;
            // The project whose merge is in progress. The MergeComplete handler finalizes it, and
            // it is set to null for new-project imports, so a MergeComplete during an import does
            // nothing.
            FlowProject IterationFlowProject = null;
            // Set true just before each dispatched merge or import. The polling loops below wait
            // on it until an event or a failure clears it, or until their iteration cap is
            // reached.
            bool waitForLoad = true;
            bool importFailed = false;
            bool errorsFound = false;

            // Subscribed once per engine start and never removed here. It runs on whichever thread
            // raises PropertyChanged and writes the captured flags that the worker thread polls.
            FlowController.ProjectController.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "MergeComplete")
                {
                    if (IterationFlowProject != null)
                    {
                        // A project without a data context is connected to the master context
                        // first, because the sync and export preparation after it work through
                        // that project.
                        if (IterationFlowProject.FlowProjectDataContext == null)
                        {
                            IterationFlowProject.Connect(FlowController.ProjectController.FlowMasterDataContext);
                        }
                        DbVersionManager.SynchFlowProject(IterationFlowProject);
                        IterationFlowProject.PrepareForExport();
                        // Clearing the flag only after sync and export preparation means the
                        // worker does not start the copy-back and backup steps on a half-finished
                        // merge.
                        waitForLoad = false;
                        logger.Info("Flow Server: Merge Complete for {0}", IterationFlowProject.FlowProjectName);
                    }
                }
                if (e.PropertyName == "ProjectImportFailed")
                {
                    // Read only in the .paf path, where it forces the file to go to qc even if the
                    // dispatched attach did not throw.
                    importFailed = true;
                }

                if (e.PropertyName == "ProjectImportComplete")
                {
                    // Ends the wait for a new-project attach, which sets IterationFlowProject to
                    // null and so cannot be ended by MergeComplete.
                    waitForLoad = false;
                }
            };


            // Gives the rest of the application five seconds before the first poll.
            Thread.Sleep(5000);
            // Grows by one dot each pass to animate the waiting status text.
            string irunCounter = string.Empty;
            while (keepRunning)
            {
                //check to see if for some reason it turned off
                if (!FlowController.ProjectController.FlowServerIsOn)
                {
                    // While the server is off, the loop only updates the status and rechecks every
                    // 3 seconds. No files are touched.
                    FlowController.ProjectController.FlowServerStatus = "Server is Off";
                    wasOff = true;
                    Thread.Sleep(3000);
                    continue;
                }
                try
                {
                    // The first pass after the server is turned back on offers initialization, but
                    // only if the preferences flag it. Resetting waitForLoad and importFailed
                    // first keeps stale values out of the next item.
                    if (wasOff)
                    {
                        if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ServerPorjectsNeedInitialized)
                        {
                            waitForLoad = true;
                            importFailed = false;
                            DoInit();
                        }
                    }
                    wasOff = false;

                    Thread.Sleep(1000);

                    // Appends a dot and shows the result in one expression. Once the counter
                    // equals the fixed dot string checked next, it is reset to empty, so the text
                    // cycles.
                    FlowController.ProjectController.FlowServerStatus = "Waiting for projects to merge " + (irunCounter = irunCounter + ".");
                    if (irunCounter == "..........................")
                    {
                        irunCounter = "";
                    }

                    // Re-tests entries flagged as locked, so files that have been released become
                    // eligible for the drain loop below.
                    UpdateLockedFileStatus();

                    // Drains the unlocked entries one at a time. Each iteration removes, locks or
                    // moves the first unlocked entry, which lets the next iteration pick a
                    // different one.
                    while (FlowController.ProjectController.IncomingClientProjects.Where(p => p.IsLocked == false).Count() > 0)
                    {
                        var pFile = FlowController.ProjectController.IncomingClientProjects.Where(p => p.IsLocked == false).FirstOrDefault();

                        if (pFile == null)
                        {
                            continue;
                        }

                        // An entry whose path is neither a file nor a directory is dropped.
                        // Uncompressed projects can be directories, so both checks are needed.
                        // Every removal from IncomingClientProjects in this file goes through the
                        // dispatcher.
                        if (!File.Exists(pFile.FilePath) && !Directory.Exists(pFile.FilePath))
                        {
                            dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate
                                {
                                    FlowController.ProjectController.IncomingClientProjects.Remove(pFile);
                                }
                            ));
                            continue;
                        }

                        importFailed = false;
                        // Stops the crawler while one item is handled. It is started again after
                        // the item, or on the no-match .sdf path.
                        FlowController.FlowServerCrawler.Stop();
                        // Only plain files are tested for being in use. A file held by another
                        // process is flagged and left for a later UpdateLockedFileStatus call to
                        // release.
                        if (File.Exists(pFile.FilePath) && IOUtil.IsFileInUse(pFile.FilePath))
                        {
                            pFile.IsLocked = true;
                            logger.Info("Incoming server file is in use, skipping for now: " + pFile.FilePath);
                            Thread.Sleep(1000);
                            continue;
                        }

                        UpdateLockedFileStatus();


                        /// THIS IS THE HANDLER FOR NEW 
                        /// PROJECTS BEING SENT OVER SDF
                        /// THIS SHOULD ALWAYS BE A MERGE
                        if (pFile.FileType == ".sdf")
                        {
                            // Matches the incoming database to a master project by its
                            // ProjectGuid.
                            FlowProject fp = FlowController.ProjectController.FlowMasterDataContext.FlowProjectList.Where(p => p.FlowProjectGuid == pFile.ProjectGuid).FirstOrDefault();
                            if (fp == null)
                            {
                                logger.Error("No matching project found for incoming file, so QC the file: " + pFile.FilePath);
                                // The qc folder sits beside the incoming folder. For example,
                                // C:\P\incoming\a.sdf gives C:\P\incoming, then C:\P, so the file
                                // moves to C:\P\qc\a.sdf.
                                string noMatchQcFolder = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(pFile.FilePath)), "qc");
                                string noMatchQcFile = Path.Combine(noMatchQcFolder, Path.GetFileName(pFile.FilePath));
                                if (!Directory.Exists(noMatchQcFolder))
                                {
                                    Directory.CreateDirectory(noMatchQcFolder);
                                }
                                // File.Move throws when the target exists, so any older qc copy
                                // with the same name is deleted first.
                                if (File.Exists(noMatchQcFile))
                                {
                                    File.Delete(noMatchQcFile);
                                }
                                File.Move(pFile.FilePath, noMatchQcFile);
                                FlowController.FlowServerCrawler.Begin();
                                continue;
                            }
                            fp.MergeDatabasePath = null;

                            // Working copy of the project's own database in the server temp
                            // directory. MergeDatabasePath points at it during the merge, and
                            // after a successful merge it is copied back over LocalDBPath.
                            string tempDatabaseCopy = Path.Combine(FlowContext.FlowServerTempDirPath, Path.GetFileName(fp.LocalDBPath));

                            if (!Directory.Exists(FlowContext.FlowServerTempDirPath))
                            {
                                Directory.CreateDirectory(FlowContext.FlowServerTempDirPath);
                            }

                            string fileInProj = fp.LocalDBPath;
                            // File.Copy without overwrite throws on an existing target, so a
                            // leftover copy from an earlier run is removed first.
                            if (File.Exists(tempDatabaseCopy))
                            {
                                File.Delete(tempDatabaseCopy);
                            }
                            File.Copy(fileInProj, tempDatabaseCopy);

                            if (File.Exists(tempDatabaseCopy))
                            {
                                fp.MergeDatabasePath = tempDatabaseCopy;
                            }



                            // If the server was switched off meanwhile, break leaves the drain
                            // loop. The next outer pass then reports the server as off.
                            if (!FlowController.ProjectController.FlowServerIsOn)
                            {
                                break;
                            }

                            // Set before the merge is dispatched so the MergeComplete handler
                            // finalizes this project.
                            IterationFlowProject = fp;

                            fp.FlowMasterDataContext = FlowController.ProjectController.FlowMasterDataContext;
                            string projIncoming = Path.Combine(fp.DirPath, "incoming");
                            string inProgressFolder = Path.Combine(FlowContext.FlowServerTempDirPath, "inProgress");
                            string qcFolder = Path.Combine(fp.DirPath, "qc");

                            if (!Directory.Exists(inProgressFolder))
                            {
                                Directory.CreateDirectory(inProgressFolder);
                            }
                            // Marker file created only after MergeProject returns without
                            // throwing. Its presence after the wait is what selects the copy-back
                            // and backup steps.
                            string inProgressFile = Path.Combine(projIncoming, "inProgress.txt");

                            if (File.Exists(pFile.FilePath))
                            {
                                if (!FlowController.ProjectController.FlowServerIsOn)
                                {
                                    break;
                                }

                                FlowController.ProjectController.FlowServerStatus = "Merging project (" + fp.FlowProjectName + ")";

                                /// COPY SDF TO TEMP DIR
                                string tempDbCopy = Path.Combine(inProgressFolder, new System.IO.FileInfo(pFile.FilePath).Name);

                                if (File.Exists(tempDbCopy))
                                {
                                    // A leftover copy with the same name is renamed by inserting
                                    // an underscore and a four-character ticket before .sdf, so
                                    // the new copy does not collide with it.
                                    File.Move(tempDbCopy, tempDbCopy.Replace(".sdf", "_" + TicketGenerator.GenerateTicketString(4) + ".sdf"));
                                }




                                // Both flags are reset before dispatch. The catch below sets
                                // waitForLoad false and errorsFound true, so a thrown merge ends
                                // the wait at once and sends the file to qc.
                                errorsFound = false;
                                waitForLoad = true;
                                dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                    delegate
                                    {
                                        try
                                        {

                                            // ErrorCount is zeroed here so that the error check
                                            // after the merge counts only errors from this merge.
                                            FlowController.ErrorCount = 0;
                                            logger.Info("Found Project To Merge!");

                                            File.Copy(pFile.FilePath, tempDbCopy);

                                            FlowController.ProjectController.MergeProject(tempDbCopy, fp, false, FlowController, true, false, true);

                                            // Order matters: the marker is created only after
                                            // MergeProject succeeds and before the source is
                                            // deleted. If the merge throws, the marker is never
                                            // created and the incoming file stays for the qc step.
                                            File.Create(inProgressFile).Dispose();
                                            File.Delete(pFile.FilePath);
                                            FlowController.ProjectController.IncomingClientProjects.Remove(pFile);

                                        }
                                        catch
                                        {
                                            waitForLoad = false;
                                            errorsFound = true;
                                        }
                                    }
                                ));

                                // Polls every 5 seconds. loadCount++ > 1200 first holds when
                                // loadCount is 1201, after 1202 sleeps, so the wait is capped at
                                // about 6010 seconds, roughly 100 minutes.
                                int loadCount = 0;
                                while (waitForLoad)
                                {
                                    Thread.Sleep(5000);
                                    if (loadCount++ > 1200)
                                    {
                                        break;
                                    }

                                }
                                Thread.Sleep(3000);
                                logger.Info("Done with merge, keep looking for new stuff to merge");

                                if (File.Exists(inProgressFile))
                                {
                                    // Copies the merged working database back over the project's
                                    // local database and then drops the temp copy.
                                    if (File.Exists(fileInProj) && File.Exists(tempDatabaseCopy))
                                    {
                                        File.Delete(fileInProj);
                                        File.Copy(tempDatabaseCopy, fileInProj);
                                        File.Delete(tempDatabaseCopy);
                                    }

                                    fp.MergeDatabasePath = null;
                                    // Backups live in backup and backup\archive beside the
                                    // project's DatabasePath file. Both folders are created if
                                    // missing.
                                    string flowFileLoc = new System.IO.FileInfo(fp.DatabasePath).Directory.FullName;

                                    /// LETS MOVE THE CURRENT FILE TO AN ARCHIVE BEFORE WE COPY
                                    string currentBackupFileDir = Path.Combine(flowFileLoc, "backup");
                                    string currentBackupFileDir_archive = Path.Combine(currentBackupFileDir, "archive");
                                    if (!Directory.Exists(currentBackupFileDir))
                                    {
                                        Directory.CreateDirectory(currentBackupFileDir);
                                    }
                                    if (!Directory.Exists(currentBackupFileDir_archive))
                                    {
                                        Directory.CreateDirectory(currentBackupFileDir_archive);
                                    }
                                    string currentBackupFileLocation = Path.Combine(currentBackupFileDir, Path.GetFileName(fp.DatabasePath));

                                    // The previous backup is archived under its name plus
                                    // _year_month_day_hour_minute_second. The "#00" format pads
                                    // each field to two digits, so month 3 becomes 03. This frees
                                    // the backup path for the new copy.
                                    if (File.Exists(currentBackupFileLocation))
                                    {
                                        DateTime now = DateTime.Now;
                                        string pastFileName = Path.GetFileNameWithoutExtension(currentBackupFileLocation) + "_" + now.Year + "_" + now.Month.ToString("#00") + "_" + now.Day.ToString("#00") + "_" + now.Hour.ToString("#00") + "_" + now.Minute.ToString("#00") + "_" + now.Second.ToString("#00") + ".sdf";
                                        string pastFileLocation = Path.Combine(currentBackupFileDir_archive, pastFileName);
                                        File.Move(currentBackupFileLocation, pastFileLocation);
                                    }

                                    // Keeps at most FlowServerProjectBackupCount archived files,
                                    // deleting the oldest by creation time. For example, with 7
                                    // files and a limit of 5, toDelete is 2: cntr becomes 1 and 2
                                    // for the two oldest, which are deleted, and at 3 the loop
                                    // stops.
                                    int maxLimit = FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.FlowServerProjectBackupCount;
                                    DirectoryInfo dir = new DirectoryInfo(currentBackupFileDir_archive);

                                    FileInfo[] backupFiles = dir.GetFiles().OrderBy(p => p.CreationTime).ToArray();


                                    var sdfileCounter = backupFiles.Count();
                                    if (sdfileCounter > maxLimit)
                                    {
                                        int cntr = 0;
                                        int toDelete = sdfileCounter - maxLimit;
                                        foreach (var file in backupFiles)
                                        {
                                            if (++cntr > toDelete)
                                            {
                                                break;
                                            }
                                            file.Delete();
                                        }

                                    }


                                    fp.MergeDatabasePath = null;
                                    // The backup path is free at this point because any earlier
                                    // file was moved to the archive above.
                                    File.Copy(fp.DatabasePath, currentBackupFileLocation);

                                    Thread.Sleep(2000);
                                    // The marker delete is retried up to 12 times, 2 seconds
                                    // apart, because the file may still be held briefly.
                                    // Setting x to 101 ends the loop on success. The failure
                                    // is rethrown only after more than 10 attempts, and the outer
                                    // catch logs it.
                                    for (int x = 0; x++ < 12;)
                                    {
                                        try
                                        {
                                            File.Delete(inProgressFile);
                                            x = 101;
                                        }
                                        catch (Exception xe)
                                        {
                                            if (x > 10)
                                            {
                                                logger.Error("Failed to delete the inProgress.txt file more than 10 times");
                                                throw xe;
                                            }
                                        }
                                        Thread.Sleep(2000);
                                    }

                                }

                                // The status reads "Done" whether the merge succeeded or failed.
                                // The branch below decides where the files go.
                                FlowController.ProjectController.FlowServerStatus = "Done Merging project (" + fp.FlowProjectName + ")";

                                if (fp != null)
                                {
                                    fp.MergeDatabasePath = null;
                                }
                                // A failure is either a thrown merge or a nonzero ErrorCount. It
                                // only moves files when some copy of the incoming data still
                                // exists; otherwise the temp copy is simply deleted.
                                if ((errorsFound || FlowController.ErrorCount > 0) && (File.Exists(tempDbCopy) || File.Exists(pFile.FilePath)))
                                {
                                    logger.Error("Errors Occurred while merging " + pFile.DisplayName);
                                    // The file keeps its incoming name inside the project's qc
                                    // folder. An existing file of that name is renamed with a
                                    // ticket suffix first. If the folder does not exist yet, no
                                    // such file can exist either.
                                    string backupFile = Path.Combine(qcFolder, new System.IO.FileInfo(pFile.FilePath).Name);
                                    if (File.Exists(backupFile))
                                    {
                                        File.Move(backupFile, backupFile.Replace(".sdf", "_" + TicketGenerator.GenerateTicketString(4) + ".sdf"));
                                    }
                                    if (!Directory.Exists(qcFolder))
                                    {
                                        Directory.CreateDirectory(qcFolder);
                                    }
                                    // The temp copy is preferred as the qc file, and the original
                                    // incoming file is then removed. Only when no temp copy exists
                                    // is the original moved instead.
                                    if (File.Exists(tempDbCopy))
                                    {
                                        File.Move(tempDbCopy, backupFile);
                                        File.Delete(pFile.FilePath);

                                    }
                                    else if (File.Exists(pFile.FilePath))
                                    {
                                        File.Move(pFile.FilePath, backupFile);
                                    }
                                }
                                else
                                {
                                    // File.Delete does not throw when the file is missing, so this
                                    // is harmless if no copy was made.
                                    File.Delete(tempDbCopy);
                                }

                                Thread.Sleep(1000);
                            }
                        }
                        /// THIS IS THE HANDLER FOR NEW 
                        /// INCOMING .paf files - which could be
                        /// a merge or new project inital
                        else if (pFile.FileType == ".paf" || pFile.FileType == "")
                        {
                            logger.Info("Incoming merge is a paf file: " + pFile.FilePath);
                            FlowProject RootProject = null;
                            try
                            {
                                // If no project matches, a null result makes the next line throw.
                                // The empty catch swallows that, so any failure leaves RootProject
                                // null and the file is imported as a new project.
                                RootProject = this.FlowController.ProjectController.FlowMasterDataContext.GetExistingProject(pFile.FilePath);
                                RootProject.MergeDatabasePath = null;
                                logger.Info("found a matching project in FlowMaster for " + pFile.FileName);
                            }
                            catch (Exception) { }

                            waitForLoad = true;
                            string fileInProj = null;
                            string tempDatabaseCopy = null;
                            // Starts true and is cleared by a thrown attach or merge, or by
                            // importFailed. It decides between deleting or backing up the file and
                            // sending it to qc.
                            bool deleteFile = true;

                            if (RootProject == null)
                            {
                                logger.Info("Failed to find a match in FlowMaster for " + pFile.FileName);
                                logger.Info("Importing as new project ");
                                // Cleared so that a MergeComplete raised during the import does
                                // not finalize the last merged project. The import's wait ends on
                                // ProjectImportComplete instead.
                                IterationFlowProject = null;
                                FlowController.ProjectController.FlowServerStatus = "Importing new project from paf - " + new System.IO.FileInfo(pFile.FilePath).Name;
                                dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                    delegate
                                    {
                                        try
                                        {
                                            // A .paf is attached only while its file still exists.
                                            // Any other type goes through the uncompressed attach.
                                            if (pFile.FileType == ".paf")
                                            {
                                                if (File.Exists(pFile.FilePath))
                                                {
                                                    FlowController.ProjectController.AttachProject(pFile.FilePath, false, FlowController, false);
                                                }
                                            }
                                            else
                                            {
                                                FlowController.ProjectController.AttachProjectUncompressed(pFile.FilePath, false, FlowController, false);
                                            }
                                            logger.Info("Finished attactching new project ");
                                            deleteFile = true;
                                            FlowController.ProjectController.IncomingClientProjects.Remove(pFile);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.Error("FAILED to attatch new project. MSG: " + e.Message);
                                            deleteFile = false;
                                            waitForLoad = false;
                                        }
                                    }
                                ));
                            }
                            else
                            {
                                // An existing project uses the same working-copy scheme as the
                                // .sdf path: the merge writes to the temp copy, which replaces the
                                // local database after success.
                                fileInProj = RootProject.LocalDBPath;

                                tempDatabaseCopy = Path.Combine(FlowContext.FlowServerTempDirPath, Path.GetFileName(RootProject.LocalDBPath));
                                if (File.Exists(tempDatabaseCopy))
                                {
                                    File.Delete(tempDatabaseCopy);
                                }
                                File.Copy(fileInProj, tempDatabaseCopy);

                                if (File.Exists(tempDatabaseCopy))
                                {
                                    RootProject.MergeDatabasePath = tempDatabaseCopy;
                                }
                                logger.Info("Begin Merge of project: " + pFile.FileName);
                                FlowController.ProjectController.FlowServerStatus = "merging paf file - " + new System.IO.FileInfo(pFile.FilePath).Name;

                                IterationFlowProject = RootProject;


                                dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                delegate
                                {
                                    try
                                    {
                                        // A .paf goes through the compressed merge and an
                                        // extension-less entry through the uncompressed one,
                                        // mirroring the attach choice above.
                                        if (pFile.FileType == ".paf")
                                        {
                                            FlowController.ProjectController.MergeProject(pFile.FilePath, RootProject, false, FlowController, false, false, false);
                                        }
                                        else
                                        {
                                            FlowController.ProjectController.MergeProjectUncompressed(pFile.FilePath, RootProject, false, FlowController, false, false);
                                        }

                                        FlowController.ProjectController.IncomingClientProjects.Remove(pFile);
                                        logger.Info("Finished merging project ");
                                        deleteFile = true;
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Error("FAILED to merge paf project. MSG: " + e.Message);
                                        deleteFile = false;
                                        waitForLoad = false;
                                    }
                                }
                            ));

                            }

                            // Polls once per second. loadCount++ > 7000 first holds after 7002
                            // sleeps, so the wait is capped at about 7002 seconds, just under two
                            // hours.
                            int loadCount = 0;
                            while (waitForLoad)
                            {
                                Thread.Sleep(1000);
                                if (loadCount++ > 7000)
                                {
                                    break;
                                }
                            }

                            if (RootProject != null)
                            {
                                RootProject.MergeDatabasePath = null;
                            }

                            // An import failure reported through PropertyChanged overrides a
                            // dispatched call that returned normally.
                            if (importFailed)
                            {
                                logger.Info("FAILED attactching new project ");
                                deleteFile = false;
                            }

                            if (deleteFile)
                            {
                                // fileInProj is set only on the merge path, so a new-project
                                // import skips the copy-back.
                                if (fileInProj != null && File.Exists(fileInProj) && File.Exists(tempDatabaseCopy))
                                {
                                    File.Delete(fileInProj);
                                    File.Copy(tempDatabaseCopy, fileInProj);
                                    File.Delete(tempDatabaseCopy);
                                }

                                logger.Info("paf has been processed with no errors, so deleting file: " + pFile.FilePath);
                                // If a backup location is configured and exists, the processed
                                // file is moved there. An existing file of the same name is
                                // renamed with _OLD_ and a four-character ticket. The deletes
                                // below then find nothing left at the original path.
                                if (!string.IsNullOrEmpty(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.FlowServerMergedPafBackupLocation) && Directory.Exists(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.FlowServerMergedPafBackupLocation))
                                {
                                    // move the file elsewhere first
                                    string pAFBackupFile = Path.Combine(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.FlowServerMergedPafBackupLocation, pFile.FileName);

                                    if (File.Exists(pAFBackupFile))
                                    {
                                        File.Move(pAFBackupFile, pAFBackupFile.Replace(".paf", "_OLD_" + TicketGenerator.GenerateTicketString(4) + ".paf"));
                                    }
                                    File.Move(pFile.FilePath, pAFBackupFile);
                                }


                                if (File.Exists(pFile.FilePath))
                                {
                                    File.Delete(pFile.FilePath);
                                }

                                // Uncompressed projects can be folders, which are removed
                                // recursively.
                                if (Directory.Exists(pFile.FilePath))
                                {
                                    Directory.Delete(pFile.FilePath, true);
                                }

                                Thread.Sleep(2000);
                            }
                            else
                            {
                                logger.Info("paf has been processed WITH ERRORS, so QC the file: " + pFile.FilePath);
                                // Failed items go to the qc folder beside the incoming folder,
                                // using the same two-level parent rule as the unmatched .sdf case.
                                string qcFolder = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(pFile.FilePath)), "qc");
                                string backupPafFile = Path.Combine(qcFolder, Path.GetFileName(pFile.FilePath));
                                if (!Directory.Exists(qcFolder))
                                {
                                    Directory.CreateDirectory(qcFolder);
                                }
                                // Any older qc file with the same name is deleted first so that
                                // File.Move can succeed.
                                if (File.Exists(backupPafFile))
                                {
                                    File.Delete(backupPafFile);
                                }

                                File.Move(pFile.FilePath, backupPafFile);
                            }

                        }
                        // After each item the crawler is restarted between short pauses, so it can
                        // add new entries before the next pick.
                        Thread.Sleep(1000);
                        FlowController.FlowServerCrawler.Begin();
                        Thread.Sleep(2000);
                    }

                    Thread.Sleep(100);
                }
                catch (Exception er)
                {
                    // An exception anywhere in a pass is logged and followed by a 10-second pause.
                    // The outer loop then continues, so one bad item does not stop the server.
                    logger.Error("Error happened in FlowServer: " + er.Message);
                    Thread.Sleep(10000);
                }
            }
        }

        /// <summary>
        /// Asks on the UI thread whether to initialize, and proceeds only on an explicit Yes, since
        /// ShowDialog returns a nullable bool. It then prepares each project whose database file
        /// exists and clears and saves the preference, so the prompt is not repeated.
        /// </summary>
        public void DoInit()
        {
            // Written inside the dispatched delegate. Because Invoke blocks until the dialog
            // closes, the value is set before it is tested.
            bool? doInit = false;
            dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                             delegate
                             {
                                 var initMessageBox = new FlowMessageBox("Initialize projects", "Would you like to initialize the projects?");
                                 initMessageBox.buttonCancel.Content = "NO";
                                 initMessageBox.buttonOkay.Content = "YES";
                                 doInit = initMessageBox.ShowDialog();
                             }));


            if (doInit == true)
            {
                // The progress range runs from 0 to the project count with a step of 1. Projects
                // with a missing database file are skipped without a Step call.
                var initProgress = new Flow.Lib.NotificationProgressInfo("Initializing Projects", "Please Wait while we initialize the server projects", 0, FlowController.ProjectController.FlowMasterDataContext.FlowProjectList.Count, 1);
                // Resolves the notification display through the StructureMap container and
                // attaches it to the progress object before showing it.
                Flow.Lib.IShowsNotificationProgress notification = ObjectFactory.GetInstance<Flow.Lib.IShowsNotificationProgress>();
                initProgress.NotificationProgress = notification;
                notification.ShowNotification(initProgress);

                foreach (var fp in FlowController.ProjectController.FlowMasterDataContext.FlowProjectList)
                {
                    if (File.Exists(fp.DatabasePath))
                    {
                        FlowController.ProjectController.FlowServerStatus = "Initializing projects: " + fp.FlowProjectName;
                        initProgress.Step();
                        FlowController.ProjectController.PrepareServerProject(fp);
                        // Pauses one second between projects.
                        Thread.Sleep(1000);
                    }
                }
                initProgress.Complete("Done Initializing Projects");
                // Cleared only after the loop completes, then persisted with SavePreferences so
                // the next start does not prompt again.
                FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ServerPorjectsNeedInitialized = false;
                FlowController.ProjectController.FlowMasterDataContext.SavePreferences();
            }
        }

        /// <summary>
        /// Only entries already flagged as locked are re-tested. An entry is released when its path
        /// is no longer a file, such as a deleted file or a directory, or when the file is no
        /// longer in use.
        /// </summary>
        private void UpdateLockedFileStatus()
        {
            foreach (var proj in FlowController.ProjectController.IncomingClientProjects.Where(p => p.IsLocked == true))
            {
                if (File.Exists(proj.FilePath) && IOUtil.IsFileInUse(proj.FilePath))
                {
                    proj.IsLocked = true;
                }
                else
                {
                    proj.IsLocked = false;
                }

            }
        }
    }
}
