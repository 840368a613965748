/*
 * Imports a project into a new folder under the projects directory, on a background worker, from
 * either a zip archive or an uncompressed folder. A caller picks one of the two Begin methods,
 * which records the source, clears the other source and opens a notification progress before
 * running AttachProject. AttachProject extracts or copies the files into a GUID-named folder. It
 * then copies any new layouts and graphics into the shared folders and collects the .sdf database
 * files. On every exit it posts ImportCompelete to the application panel's dispatcher, and TempID,
 * TempPath and SourceDatabaseFiles stay readable afterwards.
 */
using System;
using System.Collections.Generic;
using Flow.Schema.LinqModel.DataContext;
using Flow.Lib.Helpers;
using Flow.Lib;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using StructureMap;
using System.ComponentModel;
using System.Data.SqlServerCe;
using System.Windows;
using NLog;

namespace Flow.Controller.Project
{
    public class ProjectImporter
    {
        public delegate void ImportCompleteDelegate(ProjectImporter importer);
        /// <summary>
        /// Posted through the application panel's dispatcher at each exit of AttachProject,
        /// failures included, so handlers run on that dispatcher's thread.
        /// </summary>
        public event ImportCompleteDelegate ImportCompelete;

        static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        ProjectController _projectController;
        FlowController _flowController;
        FlowMasterDataContext _flowMasterDataContext;
        /// <summary>
        /// After either Begin call exactly one of these two paths is non-null, and AttachProject
        /// tests _archiveFilePath against null to choose extraction over copying.
        /// </summary>
        string _archiveFilePath;
        string _sourceDirectory;

        public bool OpenAfterImport
        {
            get;
            set;
        }

        public bool ForceBlankUpdating
        {
            get;
            set;
        }

        /// <summary>
        /// Set by AttachProject to a fresh GUID string, which names the working folder.
        /// </summary>
        public string TempID
        { 
            get;
            set; 
        }

        public NotificationProgressInfo ProgressInfo
        { 
            get;
            set;
        }

        /// <summary>
        /// Holds only the top-level .sdf files of TempPath, and keeps its previous value when
        /// AttachProject returns because TempPath does not exist.
        /// </summary>
        public string[] SourceDatabaseFiles
        {
            get;
            set;
        }

        /// <summary>
        /// Set by AttachProject to ProjectsDirectory combined with TempID.
        /// </summary>
        public string TempPath
        {
            get;
            set;
        }

        public ProjectImporter(FlowController flowController, ProjectController projectController, FlowMasterDataContext flowMasterDataContext)
        {
            _flowController = flowController;
            _projectController = projectController;
            _flowMasterDataContext = flowMasterDataContext;
        }

        /// <summary>
        /// The catch handles only an exception thrown out of RunWorker itself: it re-enables the
        /// application panel and swallows the exception.
        /// </summary>
        public void BeginAsyncAttachProject(string archiveFilePath, bool openAfterImport, bool forceBlankUpdating)
        {
            _archiveFilePath = archiveFilePath;
            _sourceDirectory = null;
            OpenAfterImport = openAfterImport;
            ForceBlankUpdating = forceBlankUpdating;
            // The progress is created and shown before the worker starts, so zip progress
            // callbacks and the final update in AttachProject have a target.
            ProgressInfo = new NotificationProgressInfo("Import Project", "Initializing...");
            var notiProgress = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            notiProgress.ShowNotification(ProgressInfo);
            ProgressInfo.NotificationProgress = notiProgress;
            try
            {
                FlowBackgroundWorkerManager.RunWorker(AttachProject);
            }
            catch
            {
                _flowController.ApplicationPanel.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same setup as the archive variant, but RunWorker has no try/catch here, so anything it
        /// throws reaches the caller.
        /// </summary>
        public void BeginAsyncAttachProjectUncompressed(string sourceDirectory, bool openAfterImport, bool forceBlankUpdating)
        {
            _sourceDirectory = sourceDirectory;
            _archiveFilePath = null;
            OpenAfterImport = openAfterImport;
            ForceBlankUpdating = forceBlankUpdating;
            ProgressInfo = new NotificationProgressInfo("Import Project", "Initializing...");
            var notiProgress = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            notiProgress.ShowNotification(ProgressInfo);
            ProgressInfo.NotificationProgress = notiProgress;
            FlowBackgroundWorkerManager.RunWorker(AttachProject);
        }

        /// <summary>
        /// Called by FastZip while it extracts, and it floors the percentage, so 42.7 is shown as
        /// 42.
        /// </summary>
        private void ImportProject_OnZipProgress(object o, ProgressEventArgs args)
        {
            if (ProgressInfo != null)
            {
                ProgressInfo.Progress = (int)Math.Floor(args.PercentComplete);
                ProgressInfo.Update();
            }
        }

        /// <summary>
        /// This function does the work for importing an existing temporary project
        /// </summary>
        public void AttachProject(object sender, DoWorkEventArgs e)
        {
            // A new GUID is made on each run, so each import works in its own folder.
            Guid TemporaryGuid = Guid.NewGuid();
            TempID = TemporaryGuid.ToString();
            string ProjectsDirectory = _flowMasterDataContext.PreferenceManager.Application.ProjectsDirectory;
            TempPath = Path.Combine(ProjectsDirectory, TempID);

            if (_archiveFilePath != null)
            {
                FastZip z = new FastZip(new FastZipEvents { Progress = ImportProject_OnZipProgress });
                // The preference can hold several passwords separated by ",,", and null is treated
                // as an empty string.
                var encryptPassword0 = _flowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword;
                if (encryptPassword0 == null)
                {
                    encryptPassword0 = "";
                }

                List<string> encryptPasswordList = new List<string>();
                // For example "a,,b" splits to "a" and "b", and an empty password is appended,
                // giving three attempts in the order a, b, empty. An empty preference gives two
                // empty entries.
                encryptPasswordList.AddRange(encryptPassword0.Split(new[] { ",," }, StringSplitOptions.None));
                encryptPasswordList.Add("");
                // A failed extraction is swallowed and the next password is tried, and the first
                // success breaks out. If every attempt fails, TempPath may not exist, and the
                // Directory.Exists check below handles that case.
                foreach (var encryptPassword in encryptPasswordList)
                {
                    try
                    {
                        z.Password = encryptPassword;
                        z.ExtractZip(_archiveFilePath, TempPath, FastZip.Overwrite.Always, null, null, null, false);
                        break;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                // Uncompressed source: the directory tree is copied into TempPath instead of
                // extracted.
                IOUtil.CopyDirectoryRecursive(_sourceDirectory, TempPath, new List<string>());
            }

            // Completion and the Done button are shown before the copies and checks below, so they
            // appear even when those checks end the run.
            if (ProgressInfo != null)
            {
                ProgressInfo.Update("Import complete.");
                ProgressInfo.ShowDoneButton();
            }

            string layoutsDir = Path.Combine(TempPath, "Layouts");
            string graphicsDir = Path.Combine(TempPath, "Graphics");
            // Only top-level files are copied, and a file whose name already exists in the shared
            // layouts folder is kept, not overwritten.
            if (Directory.Exists(layoutsDir))
            {
                foreach (string layout in Directory.GetFiles(layoutsDir))
                {
                    string fileName = new FileInfo(layout).Name;
                    string newLayout = Path.Combine(FlowContext.FlowLayoutsDirPath, fileName);
                    if (!File.Exists(newLayout))
                    {
                        File.Copy(layout, newLayout);
                    }
                }
            }

            // Graphics follow the same rule: top-level files only, and existing names are left
            // alone.
            if (Directory.Exists(graphicsDir))
            {
                foreach (string graphic in Directory.GetFiles(graphicsDir))
                {
                    string fileName = new FileInfo(graphic).Name;
                    string newGraphic = Path.Combine(FlowContext.FlowGraphicsDirPath, fileName);
                    if (!File.Exists(newGraphic))
                    {
                        File.Copy(graphic, newGraphic);
                    }
                }
            }

            // Nothing was extracted or copied. The method logs, posts the event and returns,
            // without setting SourceDatabaseFiles for this run.
            if (!Directory.Exists(TempPath))
            {
                logger.Error("Invalid archive file; no database file found.");
                _flowController.ApplicationPanel.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (ImportCompelete != null)
                    {
                        ImportCompelete(this);
                    }
                }));
                return;
            }

            // Only TempPath itself is searched, not its subfolders.
            SourceDatabaseFiles = Directory.GetFiles(TempPath, "*.sdf");
            // An extracted folder with no .sdf database file still raises ImportCompelete
            // before returning.
            if (SourceDatabaseFiles.Length == 0)
            {
                logger.Error("Invalid archive file; no database file found.");
                _flowController.ApplicationPanel.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (ImportCompelete != null)
                    {
                        ImportCompelete(this);
                    }
                }));
                return;
            }

            // On success the event is posted with BeginInvoke, so AttachProject returns before any
            // handler runs.
            if (ImportCompelete != null)
            {
                _flowController.ApplicationPanel.Dispatcher.BeginInvoke((Action)(() =>
                {
                    ImportCompelete(this);
                }));
            }
        }
    }
}
