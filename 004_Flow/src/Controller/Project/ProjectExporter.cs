/*
 * Copies a project's folder into a randomly named temp directory, optionally strips subject images
 * from the copied SQL CE databases and shrinks its images, then writes the copy to the destination
 * as a zip archive (.paf) or as a plain folder. BeginAsyncExportProject shows a progress
 * notification and runs ExportProjectWorker on a background worker. ExportProject_Completed then
 * decides whether removing the project may be offered and raises ExportComplete. ValidateExport
 * re-reads the output, counts images, checks the database and json, and reports the result in a
 * dialog. Option fields must be set before the worker starts; LastExportedPath and HadErrors carry
 * the worker's outcome to the completion handler.
 */
#region

using Flow.Controls.View.Dialogs;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Application = System.Windows.Application;
using Image = System.Drawing.Image;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using StructureMap;

#endregion

namespace Flow.Controller.Project
{
    public class ProjectExporter
    {
        #region Fields/Enums/Delegates
        /// <summary>
        /// Project being exported; its ExportInProgress flag is raised while the worker runs and
        /// lowered again in the finally block and after it.
        /// </summary>
        private FlowProject _flowProject;

        /// <summary>
        /// Folder that receives the archive or folder copy; the output name is the project's
        /// file-safe name, usually followed by the login or machine name.
        /// </summary>
        private string _destinationPath;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Source of the encryption password list and of the S3 and validation preferences read
        /// during export and validation.
        /// </summary>
        private FlowMasterDataContext _flowMasterDataContext;

        /// <summary>
        /// abortDelete true tells the subscriber not to remove the project because the export
        /// failed or could not be confirmed; showMessage is false in batch mode.
        /// </summary>
        public delegate void ExportCompleteDelegate(FlowProject project, string message, bool showMessage,
            bool abortDelete);

        public event ExportCompleteDelegate ExportComplete;
        #endregion


        #region Properties
        /// <summary>
        /// Progress notification shared with the UI; it stays null unless BeginAsyncExportProject
        /// created it, and every use below checks for null so the worker also runs without it.
        /// </summary>
        public NotificationProgressInfo ProgressInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Removes subject images and the hot folder archive from the export
        /// </summary>
        public bool CleanSlate = false;

        /// <summary>
        /// Include images
        /// </summary>
        public bool IncludeImages = true;

        /// <summary>
        /// Export No-Compression archive
        /// </summary>
        public bool IsUncompressed = false;

        /// <summary>
        /// Resize images during export
        /// </summary>
        public bool ResizeImages = false;

        /// <summary>
        /// Resize images to this size
        /// </summary>
        public string ResizeSize = "400";

        /// <summary>
        /// Set only by the compressed branch once the archive has been written; the uncompressed
        /// branch leaves it untouched.
        /// </summary>
        public string FinalPafFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Set before any output is written, so the completion handler can test whether the file or
        /// folder actually exists afterwards.
        /// </summary>
        public string LastExportedPath
        {
            get;
            set;
        }

        #endregion


        #region Constructors

        /// <summary>
        /// The context passed here supplies preferences, while the login ID used in output names
        /// comes from the project's own FlowMasterDataContext.
        /// </summary>
        public ProjectExporter(FlowProject flowProject, string destinationPath, FlowMasterDataContext fmdc)
        {
            _flowProject = flowProject;
            _destinationPath = destinationPath;
            _flowMasterDataContext = fmdc;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Intended as a DoWork handler. Disk-full IO errors are handled here: they set HadErrors
        /// and are reported to the user. Any other exception escapes and reaches
        /// ExportProject_Completed through e.Error.
        /// </summary>
        public void ExportProjectWorker(object sender, DoWorkEventArgs e)
        {
            _flowProject.ExportInProgress = true;

            // Check if project is still loading, if so, wait for it to complete before moving forward.
            // Won't wait longer than 120 seconds. A project no load runs for is not waited on.
            int loadWaitCounter = 0;
            // The pre-increment ends the wait after 119 one-second sleeps, about two minutes; a
            // null LoadingProgressInfo skips the wait entirely.
            while (_flowProject.LoadingProgressInfo != null && _flowProject.LoadingProgressInfo.IsComplete == false && ++loadWaitCounter < 120)
            {
                System.Threading.Thread.Sleep(1000);
            }

            int subjectWaitCount = 0;
            // After 240 one-second waits the flag is forced to false, which ends the loop on the
            // next check, so a flag that is never cleared cannot stall the export beyond about
            // four minutes.
            while (_flowProject.initingSubjects == true)
            {
                subjectWaitCount++;
                System.Threading.Thread.Sleep(1000);
                if (subjectWaitCount == 240)
                {
                    _flowProject.initingSubjects = false;
                }
            }

            // Update progress. (show to user)
            if (ProgressInfo != null) {
                ProgressInfo.Message = "Building export...";
                ProgressInfo.Update();
            }

            // The login ID, when set, is preferred over the machine name as the output suffix,
            // e.g. "MyProject_LOGIN.paf" rather than "MyProject_MACHINE.paf".
            string clientMachineName = string.IsNullOrEmpty(_flowProject.FlowMasterDataContext.LoginID) ? Environment.MachineName : _flowProject.FlowMasterDataContext.LoginID;

            try
            {
                // A random ten-character ticket gives each export its own temp folder, so every
                // later step edits this copy and never the project's own files.
                string projExportTempDir = Path.Combine(FlowContext.FlowTempDirPath, TicketGenerator.GenerateTicketString(10));

                // Cache and work folders are never carried into the export; with CleanSlate the
                // hot folder archive is left out as well.
                var excludeDirectories = new List<string>() { "thumbnails", "PlCache", "inProgress", "backup" };
                if (CleanSlate)
                {
                    excludeDirectories.Add("HotFolderArchive");
                }

                // The exclusion list is passed only on the recursive path; without images the
                // CopyDirectory helper is used and nothing is excluded by name.
                if (IncludeImages)
                {
                    IOUtil.CopyDirectoryRecursive(_flowProject.DirPath, projExportTempDir, excludeDirectories);
                }
                else
                {
                    IOUtil.CopyDirectory(_flowProject.DirPath, projExportTempDir);
                }

                // The database at LocalDBPath replaces any same-named .sdf in the copy; the
                // existing file is deleted first because File.Copy without overwrite throws when
                // the target exists.
                if (_flowProject.IsNetworkProject == true)
                {
                    string projSdfPath = Path.Combine(projExportTempDir, Path.GetFileName(_flowProject.LocalDBPath));
                   
                    if (File.Exists(projSdfPath))
                    {
                        File.Delete(projSdfPath);
                    }
                    File.Copy(_flowProject.LocalDBPath, projSdfPath);
                }

                // Each .sdf in the temp copy has its subject image data removed; the project's own
                // databases are not opened here.
                if (CleanSlate)
                {
                    string password = _flowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword;
                    foreach (string sdfFile in Directory.GetFiles(projExportTempDir, "*.sdf"))
                    {
                        string connectionString = "";
                        // Candidates are the ",," separated entries of the preference followed by
                        // an empty password for unencrypted files. The first one that opens the
                        // file is used. If none opens, connectionString keeps the last candidate
                        // tried.
                        List<string> passwordsToTest = new List<string>();
                        passwordsToTest.AddRange(password.Split(new[] { ",," }, StringSplitOptions.None));
                        passwordsToTest.Add("");
                        foreach (string encryptPassword in passwordsToTest)
                        {
                            try
                            {
                                // Opening and closing the connection only tests the password; an
                                // exception moves on to the next candidate.
                                connectionString = "Data Source=" + sdfFile + ";Max Database Size=1024;File Mode = 'Read Write';Password = " + encryptPassword + ";";
                                using (SqlCeConnection sqlCeConnection = new SqlCeConnection(connectionString))
                                {
                                    sqlCeConnection.Open();
                                    sqlCeConnection.Close();
                                }
                                // if we didn't an exception occur, we got the correct password.
                                break;
                            }
                            catch
                            {

                            }
                        }
                        // Reuses the connection string whose password opened the file in the probe
                        // above.
                        using (SqlCeConnection sqlCeConnection = new SqlCeConnection(connectionString))
                        {
                            using (SqlCeCommand updateCmd = sqlCeConnection.CreateCommand())
                            {
                                sqlCeConnection.Open();

                                // remove references to any subject images that exist in database
                                updateCmd.CommandText = "Update OrderImageOption set SubjectImageID = null;";
                                updateCmd.ExecuteNonQuery();

                                updateCmd.CommandText = "Update OrderProductNode set SubjectImageID = null;";
                                updateCmd.ExecuteNonQuery();

                                updateCmd.CommandText = "Update OrderProductImage set SubjectImageID = null;";
                                updateCmd.ExecuteNonQuery();

                                // The type and image rows are deleted only after the three order
                                // tables have had their SubjectImageID references nulled, so no
                                // remaining order row points at a removed subject image.
                                updateCmd.CommandText = "Delete FROM SubjectImageType";
                                updateCmd.ExecuteNonQuery();
                                updateCmd.CommandText = "Delete FROM SubjectImage";
                                updateCmd.ExecuteNonQuery();
                                sqlCeConnection.Close();
                            }
                        }
                    }
                }

                // Only files directly inside the copy's Image folder are resized, since GetFiles
                // searches the top level by default; subfolders keep full-size files.
                if (ResizeImages && Directory.Exists(Path.Combine(projExportTempDir, "Image")))
                {
                    int size = 400;
                    try
                    {
                        // A value that does not parse, such as "abc", leaves the 400 default in
                        // place. The same number is used for width and height, so each image is
                        // fitted into a square box.
                        size = int.Parse(ResizeSize);
                    }
                    catch
                    {
                    }
                    foreach (string imageFilePath in Directory.GetFiles(Path.Combine(projExportTempDir, "Image")))
                    {
                        // Matching is on the name's ending only: "photo.jpeg" is skipped, and any
                        // name ending in "png" or "jpg" is processed.
                        if (imageFilePath.ToLower().EndsWith("png") || imageFilePath.ToLower().EndsWith("jpg"))
                        {
                            // The resized image goes to a separate temp file because the original
                            // is still open for reading. The original is deleted and replaced only
                            // after its stream is closed.
                            string tempFilePath = Path.Combine(FlowContext.FlowTempDirPath, TicketGenerator.GenerateTicketString(10) + Path.GetExtension(imageFilePath));
                            try
                            {
                                using (FileStream fileStream = new FileStream(imageFilePath, FileMode.Open, FileAccess.Read))
                                {
                                    using (Image orgImage = Image.FromStream(fileStream))
                                    {
                                        // ScaleImage disposes the image it is given and returns a
                                        // new bitmap that this using block owns.
                                        using (Image fileX = ScaleImage(orgImage, size, size))
                                        {
                                            // PNG sources are saved as PNG; the remaining case, a
                                            // jpg, is saved as JPEG.
                                            if (imageFilePath.ToLower().EndsWith("png"))
                                            {
                                                fileX.Save(tempFilePath, ImageFormat.Png);
                                            }
                                            else
                                            {
                                                fileX.Save(tempFilePath, ImageFormat.Jpeg);
                                            }
                                            fileX.Dispose();
                                            orgImage.Dispose();
                                            fileStream.Close();
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                logger.Error("Error resizing image: " + imageFilePath);
                                logger.Error("Error resizing image: " + ex.Message);
                                // The rethrown exception ends the whole export. Unless it is an
                                // IOException, it bypasses the disk-full handler below and arrives
                                // in the completion handler as e.Error.
                                throw;
                            }

                            File.Delete(imageFilePath);
                            File.Move(tempFilePath, imageFilePath);
                        }
                    }
                }

                // Pack it all up
                if (IsUncompressed)
                {
                    // UNCOMPRESSED VERSION
                    string exportPath = Path.Combine(this._destinationPath, _flowProject.FileSafeProjectName + "_" + clientMachineName);
                    // If "Proj_MACHINE" exists, x is pre-incremented to 2, giving
                    // "Proj_MACHINE_2", then "_3", and so on; the suffix "_1" is never produced.
                    string newExportPath = exportPath;
                    int x = 1;
                    while (Directory.Exists(newExportPath))
                    {
                        newExportPath = exportPath + "_" + ++x;
                    }

                    LastExportedPath = newExportPath;

                    if (IncludeImages)
                    {
                        // An empty exclusion list is passed because the excluded folders were
                        // already left out of the temp copy.
                        IOUtil.CopyDirectoryRecursive(projExportTempDir, newExportPath, new List<string>() { });
                    }
                    else
                    {
                        IOUtil.CopyDirectory(projExportTempDir, newExportPath);
                    }
                }
                else
                {
                    // The machine-name suffix is dropped only when all three hold: exporting to
                    // the server, an S3 access key is configured, and the preference says project
                    // files should not carry the computer name. A null ExportToServer counts as
                    // not exporting to the server.
                    bool addClientMachineName = true;
                    if (ExportToServer == true && !string.IsNullOrEmpty(_flowMasterDataContext.PreferenceManager.Application.S3AccessKey) && !_flowMasterDataContext.PreferenceManager.Application.S3ProjectFilesContainComputerName)
                    {
                        addClientMachineName = false;
                    }
                    // COMPRESSED VERSION
                    string exportPath = Path.Combine(_destinationPath, _flowProject.FileSafeProjectName + ".paf");
                    if (addClientMachineName)
                    {
                        exportPath = Path.Combine(_destinationPath, _flowProject.FileSafeProjectName + "_" + clientMachineName + ".paf");
                    }

                    LastExportedPath = exportPath;

                    // The zip library's progress events feed ExportProject_OnZipProgress, which
                    // moves the progress bar while the archive is written.
                    FastZip fastZip = new FastZip(new FastZipEvents() { Progress = new ProgressHandler(ExportProject_OnZipProgress) });
                    if (!string.IsNullOrEmpty(_flowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword))
                    {
                        // Only the first ",," separated entry encrypts the archive, while
                        // validation accepts any entry. Zip64 is switched on only in this
                        // encrypted case.
                        string zipPassword = _flowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword.Split(new[] { ",," }, StringSplitOptions.None)[0];
                        fastZip.Password = zipPassword;
                        fastZip.UseZip64 = UseZip64.On;
                    }

                    if (IncludeImages)
                    {
                        // Recursive zip with a file filter whose regex matches only names
                        // containing none of incoming, qc, thumbnails, PlCache or backup; files
                        // whose names contain any of these are left out.
                        fastZip.CreateZip(exportPath, projExportTempDir, true, null, "^((?!incoming|qc|thumbnails|PlCache|backup).)*$");
                    }
                    else
                    {
                        // Non-recursive zip with no filter, so only the files at the top level of
                        // the temp folder are added.
                        fastZip.CreateZip(exportPath, projExportTempDir, false, null);
                    }

                    FinalPafFilePath = exportPath;
                }

            }
            catch (IOException fle)
            {
                HadErrors = true;
                // The disk-full case is recognised only by the exception message text. It is
                // reported to the user instead of being rethrown, and HadErrors keeps the project
                // from being removed.
                if (fle.Message.Contains("not enough space on the disk"))
                {
                    logger.ErrorException("Export failed to save due to insufficient disk space.", fle);
                    if (ProgressInfo != null)
                    {
                        ProgressInfo.Update("Export FAILED (not enough space on disk)");
                        ProgressInfo.ShowDoneButton();

                    }
                    new FlowMessageDialog("Export Failed", "There is not enough space on the destination disk.") { CancelButtonVisible = false }.ShowDialog();
                }
                else
                {
                    // Any other IO failure propagates out of the worker, after the finally block
                    // has cleared ExportInProgress.
                    throw;
                }
            }
            finally
            {
                _flowProject.ExportInProgress = false;
            }

            // Reached after a successful export and also after a handled disk-full error.
            if (ProgressInfo != null)
            {
                ProgressInfo.Update("Export complete.");
                ProgressInfo.ShowDoneButton();
            }

            _flowProject.ExportInProgress = false;
            // delete the static json that gets exported with the pafs, this shouldn't be left behind
            string staticProjectJsonFile = Path.Combine(_flowProject.DirPath, _flowProject.FileSafeProjectName + ".json");
            if (File.Exists(staticProjectJsonFile) && !string.IsNullOrEmpty(_flowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword))
            {
                File.Delete(staticProjectJsonFile);
            }
        }

        /// <summary>
        /// Creates the notification and hands it to the IShowsNotificationProgress instance
        /// resolved from StructureMap, then starts the worker. ExportProject_Completed runs when
        /// the worker ends.
        /// </summary>
        public void BeginAsyncExportProject()
        {
            ProgressInfo = new NotificationProgressInfo("Export Project", "Initializing...");

            IShowsNotificationProgress ns = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            ns.ShowNotification(ProgressInfo);
            ProgressInfo.NotificationProgress = ns;

            FlowBackgroundWorkerManager.RunWorker(ExportProjectWorker, ExportProject_Completed);
        }

        /// <summary>
        /// abortDelete starts true and is cleared only when no error was recorded and
        /// LastExportedPath exists as a file or folder. After a disk-full failure, for example, it
        /// stays true even if a partial archive exists. When no handler is subscribed, validation
        /// is skipped entirely.
        /// </summary>
        private void ExportProject_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                HadErrors = true;
            }
            if (this.ExportComplete != null)
            {
                bool abortDelete = true;
                if (!HadErrors)
                {
                    if (File.Exists(LastExportedPath) == true || Directory.Exists(LastExportedPath) == true)
                    {
                        // file was all good
                        abortDelete = false;
                    }
                }

                if (!BatchMode && _flowMasterDataContext.PreferenceManager.Application.EnableExportValidation)
                {
                    // When validation runs, a failing validation also blocks removal; a passing
                    // one does not clear a failure found above.
                    abortDelete = !ValidateExport(LastExportedPath) || abortDelete;
                }

                // The message is the removal prompt; it is shown only outside batch mode.
                ExportComplete(_flowProject, "Project has been archived successfully. Would you like to remove this project from Flow?", !BatchMode, abortDelete);
            }
        }

        #endregion


        /// <summary>
        /// Classifies the path as an archive (an existing file ending in .zip or .paf) or as a
        /// folder with no top-level .sdf, and checks only those two cases. Any other path is not
        /// checked, and true is returned for it. The dispatcher argument is not read.
        /// </summary>
        public bool ValidateExport(string lastExportedPath, Dispatcher dispatcher = null)
        {
            bool retVal = true;
            bool zipFileExists = false;
            bool zipFileIsValid = false;
            bool sdfFileIsValid = false;
            int imageCount = 0;
            int hotFolderArchiveImageCount = 0;
            int corruptImageCount = 0;
            bool imFileExists = false;
            bool isZip = false;
            bool isDir = false;
            bool sdfFileExist = false;
            bool jsonFileExist = false;

            if (File.Exists(lastExportedPath) == true)
            {
                if (lastExportedPath.EndsWith(".zip") || lastExportedPath.EndsWith(".paf"))
                {
                    isZip = true;
                }
            }
            else if (Directory.Exists(lastExportedPath) == true)
            {
                foreach (string file in Directory.GetFiles(lastExportedPath, "*", SearchOption.TopDirectoryOnly))
                {
                    if (file.EndsWith(".sdf"))
                    {
                        sdfFileExist = true;
                        break;
                    }
                }
                if (sdfFileExist == false)
                {
                    // its a network project that didn't export an sdf
                    isDir = true;
                }

            }

            // The expected count is the number of top-level jpg/png files in the project's image
            // folder. It is zero when IncludeImages is off, so an export without images must
            // contain none.
            int actualNumberOfImages = 0;
            if (Directory.Exists(_flowProject.ImageDirPath))
            {
                actualNumberOfImages = Directory.EnumerateFiles(_flowProject.ImageDirPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => s.ToLower().EndsWith(".jpg") || s.ToLower().EndsWith(".png")).Count();
            }
            if (this.IncludeImages == false)
            {
                actualNumberOfImages = 0;
            }

            // A random four-character ticket names the extraction folder for database checks; the
            // archive branch deletes it afterwards.
            string tempImageCheckPath = Path.Combine(FlowContext.FlowTempDirPath, "TempZipCheck" + TicketGenerator.GenerateTicketString(4));
            if (isDir)
            {
                // its a network project that didn't export an sdf

                // check files in folder

                isDir = true;
                // Every file under the folder, at any depth, is examined: any .csv sets
                // imFileExists, and each name ending in jpg or png adds one to the image count.
                foreach (string file in Directory.GetFiles(lastExportedPath, "*", SearchOption.AllDirectories).Where(d => !d.StartsWith("ImageBackups")).ToArray())
                {
                    if (file.ToLower().EndsWith(".csv"))
                    {
                        imFileExists = true;
                    }
                    if (file.ToLower().EndsWith("jpg", StringComparison.OrdinalIgnoreCase) || file.ToLower().EndsWith("png", StringComparison.OrdinalIgnoreCase))
                    {
                        imageCount++;
                    }
                }

                actualNumberOfImages = imageCount;

                string vaildationResults = "Checking " + lastExportedPath + "\n\n";
                vaildationResults += "IM File Exists: " + imFileExists.ToString() + "\n";
                vaildationResults += "Number of Images: " + imageCount.ToString() + " (out of " + actualNumberOfImages.ToString() + ")\n";
                vaildationResults += "Number of Corrupt Images: " + corruptImageCount.ToString() + "\n";
                vaildationResults += "\n\n";

                Brush BackgroundBrush = Brushes.Green;
                // The folder passes when a .csv was found, no image was marked corrupt and the
                // counts match; otherwise the result is false and the dialog turns red.
                if (imFileExists == true && corruptImageCount == 0 && imageCount == actualNumberOfImages)
                {
                    vaildationResults += "EXPORT STATUS = GOOD\n\n";
                }
                else
                {
                    vaildationResults += "EXPORT STATUS = BAD\nYou must re-export this project.\n\n";
                    BackgroundBrush = Brushes.Red;
                    retVal = false;
                }
                // The dialog is shown through the application dispatcher; Invoke blocks until the
                // modal dialog is closed.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    new FlowMessageDialog("Export Validation Check", vaildationResults) { Background = BackgroundBrush, CancelButtonVisible = false }.ShowDialog();

                }));

            }

            if (isZip)
            {
                if (!(Directory.Exists(tempImageCheckPath)))
                {
                    Directory.CreateDirectory(tempImageCheckPath);
                }
                logger.Info("Validating Exported Paf: " + lastExportedPath);

                zipFileExists = true;
                ZipFile zfs = null;

                try
                {
                    // For the archive, candidates start with the empty password and then the ",,"
                    // entries, the reverse of the order used for databases.
                    zfs = new ZipFile(lastExportedPath);
                    string password = _flowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword;
                    List<string> passwordsToTest = new List<string> { "" };
                    passwordsToTest.AddRange(password.Split(new[] { ",," }, StringSplitOptions.None));
                    foreach (string encryptPassword in passwordsToTest)
                    {
                        try
                        {
                            // A candidate counts as correct when every entry can be enumerated and
                            // an input stream can be opened for each .sdf through zfs. The break
                            // after the first success leaves zfs.Password set to that candidate;
                            // an exception moves on to the next one.
                            zfs.Password = encryptPassword;
                            zfs.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.On;
                            using (ZipFile zf1 = new ZipFile(lastExportedPath))
                            {
                                zipFileIsValid = true;

                                foreach (ZipEntry entry in zf1)
                                {
                                    if (entry.Name.ToLower().EndsWith(".sdf", StringComparison.OrdinalIgnoreCase))
                                    {
                                        string sdfFilePath = Path.Combine(tempImageCheckPath, entry.Name);
                                        byte[] buffer = new byte[4096];
                                        System.IO.Stream zipStream = zfs.GetInputStream(entry);
                                        zipStream.Dispose();
                                    }
                                }

                            }

                            break;
                        }
                        catch (Exception e)
                        {

                        }
                    }
                    // The second pass enumerates the entries again and extracts each .sdf through
                    // zfs, which now holds the password found above.
                    using (ZipFile zf = new ZipFile(lastExportedPath))
                    {
                        zipFileIsValid = true;

                        foreach (ZipEntry entry in zf)
                        {

                            if (entry.Name.ToLower().EndsWith(".sdf", StringComparison.OrdinalIgnoreCase))
                            {
                                sdfFileExist = true;
                                string sdfFilePath = Path.Combine(tempImageCheckPath, entry.Name);
                                string entryName = entry.Name;
                                byte[] buffer = new byte[4096];
                                System.IO.Stream zipStream = zfs.GetInputStream(entry);

                                // Manually establish the path for the directory entries
                                string dirName = Path.Combine(tempImageCheckPath, entryName);
                                string fileName;
                                fileName = Path.GetDirectoryName(dirName);
                                if (fileName.Length > 0)
                                {
                                    Directory.CreateDirectory(fileName);
                                }
                                // create a file stream and use StreamUtils to copy from one stream (zip) to another (file)
                                using (FileStream fsOutput = File.Create(dirName))
                                {
                                    StreamUtils.Copy(zipStream, fsOutput, buffer);
                                }

                                string sdfPassword = _flowMasterDataContext.PreferenceManager.Application.FlowEncryptPassword;
                                string connectionString = "";

                                List<string> sdfPasswordsToTest = new List<string>();
                                sdfPasswordsToTest.AddRange(sdfPassword.Split(new[] { ",," }, StringSplitOptions.None));
                                sdfPasswordsToTest.Add("");
                                // Same password probe as in the export: the ",," entries first,
                                // then the empty password. The connection string for the first
                                // candidate that opens the file is kept.
                                foreach (string encryptPassword in sdfPasswordsToTest)
                                {
                                    try
                                    {
                                        connectionString = "Data Source=" + sdfFilePath + ";Max Database Size=1024;File Mode = 'Read Write';Password = " + encryptPassword + ";";
                                        using (SqlCeConnection sqlCeConnection = new SqlCeConnection(connectionString))
                                        {
                                            sqlCeConnection.Open();
                                            sqlCeConnection.Close();
                                        }
                                        // if we didn't an exception occur, we got the correct password.
                                        break;
                                    }
                                    catch
                                    {

                                    }
                                }

                                // Verify checks the integrity of the extracted database, and its
                                // result is the only thing recorded about the .sdf. The report
                                // uses it for both the exists and the is-valid lines.
                                SqlCeEngine Engine = new SqlCeEngine(connectionString);
                                sdfFileIsValid = Engine.Verify();
                                Engine.Dispose();

                                zipStream.Close();
                                zipStream.Dispose();
                            }
                            if (entry.Name.ToLower().EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                            {
                                jsonFileExist = true;
                            }
                            // Images are counted only under image/, excluding the imagebackups
                            // subfolder. Example: 120 top-level project images and 120 such
                            // entries make the counts match.
                            if (entry.Name.ToLower().StartsWith("image/"))
                            {
                                if (entry.Name.ToLower().EndsWith("jpg", StringComparison.OrdinalIgnoreCase) || entry.Name.ToLower().EndsWith("png", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (!entry.Name.ToLower().StartsWith("image/imagebackups"))
                                    {
                                        imageCount++;
                                        if (!(Directory.Exists(Path.Combine(tempImageCheckPath, "Image"))))
                                        {
                                            Directory.CreateDirectory(Path.Combine(tempImageCheckPath, "Image"));
                                        }
                                    }
                                }
                            }
                            // Hot folder archive images are counted for the report only and play
                            // no part in the pass or fail decision.
                            if (entry.Name.ToLower().StartsWith("hotfolderarchive/"))
                            {
                                if (entry.Name.ToLower().EndsWith("jpg", StringComparison.OrdinalIgnoreCase) || entry.Name.ToLower().EndsWith("png", StringComparison.OrdinalIgnoreCase))
                                {
                                    hotFolderArchiveImageCount++;
                                    if (!(Directory.Exists(Path.Combine(tempImageCheckPath, "HotFolderArchive"))))
                                    {
                                        Directory.CreateDirectory(Path.Combine(tempImageCheckPath, "HotFolderArchive"));
                                    }
                                }
                            }
                        }
                        zf.Close();
                    }

                }
                catch (Exception zfe)
                {
                    // Any failure while reading the archive leaves the flags as they were at that
                    // moment. For example, if the archive cannot be opened, zipFileIsValid stays
                    // false and the export is judged bad.
                    logger.Error("ERROR, Corrupt zip file: " + lastExportedPath);
                }

                if (zfs != null)
                {
                    zfs.Close();
                }
                zfs = null;


                if (Directory.Exists(tempImageCheckPath))
                {
                    Directory.Delete(tempImageCheckPath, true);
                }

                string vaildationResults = "Checking " + lastExportedPath + "\n\n";
                vaildationResults += "Zip File Exists: " + zipFileExists.ToString() + "\n";
                vaildationResults += "Zip File Is Valid: " + zipFileIsValid.ToString() + "\n";
                vaildationResults += "Json File Exists: " + jsonFileExist.ToString() + "\n";
                vaildationResults += "Json File Is Valid: " + jsonFileExist.ToString() + "\n";
                vaildationResults += "Sdf File Exists: " + sdfFileIsValid.ToString() + "\n";
                vaildationResults += "Sdf File Is Valid: " + sdfFileIsValid.ToString() + "\n";
                vaildationResults += "Number of Images: " + imageCount.ToString() + " (out of " + actualNumberOfImages.ToString() + ")\n";
                vaildationResults += "Number of HotFolderArchive Images: " + hotFolderArchiveImageCount.ToString() + "\n";
                vaildationResults += "Number of Corrupt Images: " + corruptImageCount.ToString() + "\n";
                vaildationResults += "\n\n";

                Brush BackgroundBrush = Brushes.Green;
                // Every listed condition must hold for a GOOD result; the hot folder count is not
                // one of them.
                if (zipFileExists == true && zipFileIsValid == true && jsonFileExist == true && sdfFileIsValid == true && corruptImageCount == 0 && imageCount == actualNumberOfImages)
                {
                    vaildationResults += "EXPORT STATUS = GOOD\n\n";
                }
                else
                {
                    vaildationResults += "EXPORT STATUS = BAD\nYou must re-export this project.\n\n";
                    BackgroundBrush = Brushes.Red;
                    // A failing archive is moved into the temp folder as "deleted_" plus its name,
                    // replacing any earlier file with that name. Afterwards nothing remains at
                    // LastExportedPath.
                    string fileFullPath = Path.Combine(FlowContext.FlowTempDirPath, "deleted_" + Path.GetFileName(lastExportedPath));
                    if (File.Exists(fileFullPath))
                    {
                        File.Delete(fileFullPath);
                    }
                    File.Move(lastExportedPath, fileFullPath);
                    retVal = false;
                }
                new FlowMessageDialog("Export Validation Check", vaildationResults) { Background = BackgroundBrush, CancelButtonVisible = false }.ShowDialog();
            }
            // False means a failed folder or archive check; a path that fits neither case returns
            // true.
            return retVal;
        }

        /// <summary>
        /// Fires everytime zip file writes a block of bytes to the disk.  
        /// </summary>
        /// <param name="o"></param>
        /// <param name="args"></param>
        private void ExportProject_OnZipProgress(object o, ICSharpCode.SharpZipLib.Core.ProgressEventArgs args)
        {
            if (ProgressInfo != null)
            {
                // The percentage is floored to a whole number, so 42.7 shows as 42.
                ProgressInfo.Progress = (int)Math.Floor(args.PercentComplete);
                ProgressInfo.Update();
            }
        }

        /// <summary>
        /// In batch mode the completion handler shows no message and skips validation.
        /// </summary>
        public bool BatchMode
        {
            get;
            set;
        }

        /// <summary>
        /// Set by the worker on a disk-full error and by the completion handler when the worker
        /// threw; nothing in this class sets it back to false.
        /// </summary>
        public bool HadErrors;

        public bool SkipVerification
        {
            get;
            set;
        }

        /// <summary>
        /// Only code in the same assembly can set this; the default null is treated the same as
        /// false.
        /// </summary>
        public Nullable<bool> ExportToServer
        {
            get;
            internal set;
        }

        /// <summary>
        /// Fits the image inside the box while keeping its aspect ratio. Example: 1600x1200 into
        /// 400x400 gives ratios 0.25 and 0.333, so 0.25 is used and the result is 400x300. Smaller
        /// images are enlarged, e.g. 200x100 becomes 400x200. A very thin image can truncate a side
        /// to 0, and Bitmap throws ArgumentException for that. The input image is disposed, and the
        /// caller owns the returned bitmap.
        /// </summary>
        public static Image ScaleImage(Image image, int maxWidth, int maxHeight)
        {
            var ratioX = (double)maxWidth / image.Width;
            var ratioY = (double)maxHeight / image.Height;
            var ratio = Math.Min(ratioX, ratioY);

            var newWidth = (int)(image.Width * ratio);
            var newHeight = (int)(image.Height * ratio);

            var newImage = new Bitmap(newWidth, newHeight);

            using (var graphics = Graphics.FromImage(newImage))
                graphics.DrawImage(image, 0, 0, newWidth, newHeight);
            image.Dispose();
            return newImage;
        }
    }
}
