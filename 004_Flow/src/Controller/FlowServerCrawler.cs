/*
 * Runs a background polling loop that watches the server's project folders for uploaded client
 * data. It mirrors what it finds into the ProjectController's IncomingClientProjects and
 * IncomingClientProjectsQC collections. Begin starts StartServerEngine on a FlowBackgroundWorker;
 * on its first pass the loop moves .sdf files left in each project's inProgress folder into qc.
 * Every cycle then scans the per-project incoming and qc folders for .sdf files, and the shared
 * incoming and qc folders for .paf files and upload subfolders, adding entries for new paths and
 * removing entries whose path has vanished. Stop clears a flag, and IncomingProjectFile wraps one
 * found path and derives display names and a project Guid from it.
 */
using Flow.Lib;
using Flow.Lib.AsyncWorker;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace Flow.Controller
{
    public class FlowServerCrawler
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private FlowController FlowController { get; set; }

        private FlowBackgroundWorker bWorker;
        /// <summary>
        /// The only signal between Begin/Stop and the polling loop; Begin uses it to refuse a
        /// second start while it is true.
        /// </summary>
        private bool keepRunning = false;

        /// <summary>
        /// Every Add or Remove on the ProjectController collections goes through this dispatcher's
        /// Invoke, which blocks the worker thread until the change has run on the dispatcher's
        /// thread.
        /// </summary>
        private Dispatcher dispatcher { get; set; }

        public FlowServerCrawler(FlowController flowController, Dispatcher disp)
        {
            this.FlowController = flowController;
            this.dispatcher = disp;
        }

        public void Begin()
        {
            if (keepRunning)
                return;

            keepRunning = true;
            bWorker = new FlowBackgroundWorker();
            // RunWorker wires CrawlStarted as the work handler and ServerEngine_Stopped as the
            // completion handler; the worker it returns is the one kept in bWorker.
            bWorker = FlowBackgroundWorkerManager.RunWorker(CrawlStarted, ServerEngine_Stopped);
        }

        /// <summary>
        /// Nothing is cleaned up on completion, so the collections keep whatever entries the last
        /// cycle left.
        /// </summary>
        void ServerEngine_Stopped(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// The loop catches its own per-cycle errors, so only failures outside it, such as
        /// resolving the projects directory, reach this handler; they are logged and rethrown to
        /// the worker.
        /// </summary>
        void CrawlStarted(object sender, DoWorkEventArgs e)
        {
            try
            {
                StartServerEngine();
            }
            catch (Exception ex)
            {
                logger.Error("Error in FlowServerCrawler: " + ex.Message);
                throw ex;
            }
        }

        private void StartServerEngine()
        {
            // Shared drop folders directly under ProjectsDirectory, separate from each project's
            // own incoming and qc folders; the loop creates them if missing.
            string incoming = Path.Combine(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ProjectsDirectory, "incoming");
            string incomingQC = Path.Combine(this.FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.ProjectsDirectory, "qc");

            // Limits the inProgress recovery below to the first cycle; because it is cleared only
            // after that block, an exception there leaves it true and recovery is retried next
            // cycle.
            Boolean firstPass = true;

            // Waits 5 seconds before the first scan.
            Thread.Sleep(5000);
            while (keepRunning)
            {
                try
                {
                    if (firstPass)
                    {
                        foreach (FlowProject project in FlowController.ProjectController.FlowMasterDataContext.FlowProjectList)
                        {
                            if (File.Exists(project.DatabasePath))
                            {
                                // Only fills a missing context here; the main scan below
                                // overwrites it unconditionally.
                                if (project.FlowMasterDataContext == null)
                                    project.FlowMasterDataContext = this.FlowController.ProjectController.FlowMasterDataContext;

                                String projectIncoming = System.IO.Path.Combine(project.DirPath, "incoming");
                                String projectInProgress = System.IO.Path.Combine(project.DirPath, "inProgress");
                                String projectQC = System.IO.Path.Combine(project.DirPath, "qc");

                                // Any .sdf still in inProgress is moved to qc, so it shows up in
                                // the QC list on the next scan.
                                if (Directory.Exists(System.IO.Path.Combine(project.DirPath, "inProgress"))) //Fixes files that were not properly uploaded
                                {
                                    foreach (string file in Directory.GetFiles(projectInProgress, "*.sdf"))
                                    {
                                        string newDBFullName = System.IO.Path.Combine(projectQC, new FileInfo(file).Name);

                                        // qc is created only when there is at least one file to
                                        // move into it.
                                        if (!Directory.Exists(projectQC))
                                        {
                                            Directory.CreateDirectory(projectQC);
                                        }

                                        if (File.Exists(newDBFullName))
                                        {
                                            // On a name clash a suffix from TicketGenerator is
                                            // inserted before the extension, e.g. qc\a.sdf already
                                            // exists so the file goes to qc\a_<suffix>.sdf.
                                            newDBFullName = newDBFullName.Replace(".sdf", "_" + TicketGenerator.GenerateTicketString(4) + ".sdf");
                                        }

                                        File.Move(file, newDBFullName);
                                    }
                                }
                            }
                        }
                    }
                    firstPass = false;

                    // Pause between cycles; the 10-second waits per upload folder below add to
                    // this.
                    Thread.Sleep(3000);

                    //Scan project incoming and qc directories for databases
                    foreach (FlowProject project in FlowController.ProjectController.FlowMasterDataContext.FlowProjectList)
                    {
                        // Projects whose database file is missing are skipped entirely, so their
                        // folders are neither scanned nor created.
                        if (File.Exists(project.DatabasePath))
                        {
                            project.FlowMasterDataContext = this.FlowController.ProjectController.FlowMasterDataContext;

                            String projectIncoming = System.IO.Path.Combine(project.DirPath, "incoming");
                            String projectInProgress = System.IO.Path.Combine(project.DirPath, "inProgress");
                            String projectQC = System.IO.Path.Combine(project.DirPath, "qc");

                            // Created every cycle for each project that has a database, so the
                            // first-pass recovery always finds the folder on a later start.
                            if (!Directory.Exists(projectInProgress))
                            {
                                Directory.CreateDirectory(projectInProgress);
                            }

                            String inProgressTextFile = System.IO.Path.Combine(projectIncoming, "inProgress.txt");

                            if (Directory.Exists(System.IO.Path.Combine(project.DirPath, "incoming")))
                            {
                                foreach (string dbToMerge in Directory.GetFiles(System.IO.Path.Combine(project.DirPath, "incoming"), "*.sdf"))
                                {
                                    // Entries are deduplicated by exact path string; the check
                                    // runs on the worker thread while the Add runs through the
                                    // dispatcher.
                                    if (!FlowController.ProjectController.IncomingClientProjects.Any((p) => p.FilePath == dbToMerge))
                                    {
                                        dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                        {
                                            this.FlowController.ProjectController.IncomingClientProjects.Add(new IncomingProjectFile(FlowController, dbToMerge));
                                        });
                                    }
                                }
                            }

                            if (Directory.Exists(System.IO.Path.Combine(project.DirPath, "qc")))
                            {
                                // Files in a project's qc folder go to the separate QC collection,
                                // keyed and deduplicated the same way.
                                foreach (string dbToMerge in Directory.GetFiles(System.IO.Path.Combine(project.DirPath, "qc"), "*.sdf"))
                                {
                                    if (!FlowController.ProjectController.IncomingClientProjectsQC.Any((p) => p.FilePath == dbToMerge))
                                    {
                                        dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                        {
                                            this.FlowController.ProjectController.IncomingClientProjectsQC.Add(new IncomingProjectFile(FlowController, dbToMerge));
                                        });
                                    }
                                }
                            }
                        }
                    }

                    // Created each cycle if missing so the GetFiles and GetDirectories calls below
                    // do not throw.
                    if (!Directory.Exists(incoming))
                    {
                        Directory.CreateDirectory(incoming);
                    }

                    if (!Directory.Exists(incomingQC))
                    {
                        Directory.CreateDirectory(incomingQC);
                    }

                    //Add pafs to incoming list
                    foreach (string pafFile in Directory.GetFiles(incoming, "*.paf", SearchOption.TopDirectoryOnly)) //search for paf files in root directory
                    {
                        // Only .paf files at the top of the shared incoming folder are listed;
                        // files in subfolders are handled by the upload-folder check below.
                        if (!FlowController.ProjectController.IncomingClientProjects.Any((p) => p.FilePath == pafFile))
                        {
                            dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                            {
                                this.FlowController.ProjectController.IncomingClientProjects.Add(new IncomingProjectFile(FlowController, pafFile));
                            });
                        }
                    }

                    //Add pafs to incoming QC list
                    foreach (string pafFile in Directory.GetFiles(incomingQC, "*.paf", SearchOption.TopDirectoryOnly)) //search for paf files in root directory
                    {
                        // Same as the incoming .paf scan, but for the shared qc folder and the QC
                        // collection.
                        if (!FlowController.ProjectController.IncomingClientProjectsQC.Any((p) => p.FilePath == pafFile))
                        {
                            dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                            {
                                this.FlowController.ProjectController.IncomingClientProjectsQC.Add(new IncomingProjectFile(FlowController, pafFile));
                            });
                        }
                    }

                    // Each subfolder of shared incoming is treated as an upload that is listed
                    // only once its file count stops growing: files at its top level plus its
                    // Image subfolder are counted, then counted again after 10 seconds. For
                    // example 12 then 15 skips it this cycle, while 15 then 15 lets it through.
                    // Each subfolder costs 10 seconds, so five subfolders add at least 50 seconds
                    // to a cycle.
                    foreach (string pafDir in Directory.GetDirectories(incoming)) //check sub directories
                    {
                        Int32 intialCount = Directory.GetFiles(pafDir).Count();

                        if (Directory.Exists(System.IO.Path.Combine(pafDir, "Image")))
                        {
                            intialCount = intialCount + Directory.GetFiles(System.IO.Path.Combine(pafDir, "Image")).Count();
                        }

                        Thread.Sleep(10000);

                        Int32 lastCount = Directory.GetFiles(pafDir).Count();

                        if (Directory.Exists(System.IO.Path.Combine(pafDir, "Image")))
                        {
                            lastCount = lastCount + Directory.GetFiles(System.IO.Path.Combine(pafDir, "Image")).Count();
                        }

                        if (lastCount <= intialCount) //Check if the count is changing..
                        {
                            String filePath = "";

                            // GetFiles returns full paths, so Combine yields the same path; if
                            // several names end in "sdf", the last one returned wins.
                            foreach (string file in Directory.GetFiles(pafDir))
                            {
                                if (file.EndsWith("sdf"))
                                {
                                    filePath = System.IO.Path.Combine(pafDir, file);
                                }
                            }

                            // With no .sdf found, filePath stays empty, File.Exists is false and
                            // the folder is listed; a database that is still in use holds the
                            // folder back until a later cycle.
                            if (File.Exists(filePath) && IOUtil.IsFileInUse(filePath))
                            {
                                //Do nothing.  The database is in use.
                            }
                            else
                            {
                                // The folder path itself, not the .sdf inside it, is the key
                                // stored in the entry.
                                if (!FlowController.ProjectController.IncomingClientProjects.Any((p) => p.FilePath == pafDir))
                                {
                                    dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                                    {
                                        this.FlowController.ProjectController.IncomingClientProjects.Add(new IncomingProjectFile(FlowController, pafDir));
                                    });
                                }
                            }
                        }
                    }

                    // Iterates a snapshot so removals made through the dispatcher do not change
                    // the sequence being enumerated. An entry is dropped only when its path exists
                    // neither as a file nor as a folder, which covers upload folders.
                    foreach (var iFile in FlowController.ProjectController.IncomingClientProjects.ToList())
                    {
                        if (!File.Exists(iFile.FilePath) && !Directory.Exists(iFile.FilePath))
                        {
                            dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                            {
                                this.FlowController.ProjectController.IncomingClientProjects.Remove(iFile);
                            });
                        }
                    }

                    //Remove pafs from QC list if .paf is moved
                    foreach (var iFile in FlowController.ProjectController.IncomingClientProjectsQC.ToList())
                    {
                        // Every QC entry added above is a file path, so a file check is enough
                        // here.
                        if (!File.Exists(iFile.FilePath))
                        {
                            dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                            {
                                this.FlowController.ProjectController.IncomingClientProjectsQC.Remove(iFile);
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed cycle is logged and followed by a 10-second pause; the loop then
                    // continues while keepRunning is still true.
                    logger.Error("Error happened in FlowServerCrawler: " + ex.Message);
                    Thread.Sleep(10000);
                }
            }
        }

        internal void Stop()
        {
            // The loop checks the flag only at the top of each cycle, so it ends after finishing
            // the current cycle and its sleeps.
            keepRunning = false;
        }
    }

    /// <summary>
    /// Holds one path found by the crawler; the base class supplies SendPropertyChanged for the
    /// change notifications raised below.
    /// </summary>
    public class IncomingProjectFile : Lib.NotifyPropertyBase
    {
        public string FilePath { get; private set; }
        public FlowController FlowController { get; private set; }

        private Boolean _isLocked = false;
        /// <summary>
        /// The setter also raises a change for DisplayNameShort because that text includes "
        /// (LOCKED)"; both notifications are sent even when the value is unchanged.
        /// </summary>
        public Boolean IsLocked
        {
            get
            {
                return _isLocked;
            }
            set
            {
                _isLocked = value;
                SendPropertyChanged("IsLocked");
                SendPropertyChanged("DisplayNameShort");
            }
        }


        /// <summary>
        /// Returns the extension with its dot, e.g. ".sdf", or "" for a name with no extension such
        /// as an upload folder; a path FileInfo rejects also yields "".
        /// </summary>
        public String FileType
        {
            get
            {
                try
                {
                    return (new System.IO.FileInfo(FilePath)).Extension;
                }
                catch { return ""; }
            }
        }
        /// <summary>
        /// A .paf or extensionless path shows just its name. Otherwise the path is expected to look
        /// like &lt;project Guid&gt;\qc\b.sdf: the parent of the containing folder is parsed as a
        /// Guid and matched to a project, giving "ProjectName (b.sdf)". new Guid throws
        /// FormatException if that folder name is not a Guid.
        /// </summary>
        public String DisplayName
        {
            get
            {
                if (FileType == ".paf" || FileType == "")
                    return FileName;

                System.IO.FileInfo file = new System.IO.FileInfo(FilePath);
                String fileName = file.Name;
                String dirName = file.Directory.Parent.Name;

                return FlowController.ProjectController.FlowMasterDataContext.FlowProjectList.FirstOrDefault((p) => p.FlowProjectGuid == new Guid(dirName)).FlowProjectName + " (" + fileName + ")";
            }
        }
        /// <summary>
        /// Unlike DisplayName, this uses TryParse, so a parent folder name that is not a Guid falls
        /// back to the file or folder name instead of throwing; " (LOCKED)" is appended whenever
        /// IsLocked is set.
        /// </summary>
        public String DisplayNameShort
        {
            get
            {
                Guid rGuid;

                if (FileType == ".paf")
                {
                    if(IsLocked)
                        return FileName + " (LOCKED)"; 
                    else
                        return FileName;
                }

                System.IO.FileInfo file = new System.IO.FileInfo(FilePath);
                String fileName = file.Name;
                String dirName = file.Directory.Parent.Name;

                String projName = fileName;
                if (Guid.TryParse(dirName, out rGuid))
                    projName = FlowController.ProjectController.FlowMasterDataContext.FlowProjectList.FirstOrDefault((p) => p.FlowProjectGuid == rGuid).FlowProjectName;

                if (IsLocked)
                    return projName + " (LOCKED)";
                else
                    return projName;
            }
        }

        /// <summary>
        /// Last segment of the path, which for an upload folder is the folder's own name.
        /// </summary>
        public String FileName
        {
            get
            {
                return (new System.IO.FileInfo(FilePath)).Name;
            }
        }
        /// <summary>
        /// Guid.Empty for .paf files; otherwise the grandparent folder name parsed as a Guid,
        /// following the same layout rule as DisplayName, so it also throws when that name is not a
        /// Guid.
        /// </summary>
        public Guid ProjectGuid
        {
            get
            {
                if (FileType == ".paf")
                    return Guid.Empty;

                System.IO.FileInfo file = new System.IO.FileInfo(FilePath);
                String fileName = file.Name;
                String dirName = file.Directory.Parent.Name;

                return (new Guid(dirName));
            }
        }
      

        /// <summary>
        /// Stores the path exactly as given; the crawler's duplicate checks and removals compare
        /// against this string.
        /// </summary>
        public IncomingProjectFile(FlowController fc, String pathToFile)
        {
            FilePath = pathToFile;
            this.FlowController = fc;
        }
    }
}
