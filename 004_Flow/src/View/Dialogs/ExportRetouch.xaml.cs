/*
 * Dialog that sends a project's images out for retouching and brings the retouched files back.
 * Export copies the full-resolution file of every non-suppressed image of each subject in
 * SubjectList.View into a folder named after the project, skipping files already there. Import
 * scans a chosen folder for .jpg and .png files and matches each to a project image by file name.
 * Matches are copied into the project's image directory and the rest into a Subject_NotFound
 * subfolder, then both data contexts are submitted. Each action shows a NotificationProgressInfo
 * while it runs and closes the dialog with true.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Flow.Controls;
using System.Collections.Generic;
using System.Diagnostics;
using NLog;
using Flow.Lib;
using Flow.Schema.LinqModel.DataContext;
using System.ComponentModel;

namespace Flow.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ExportRetouch.xaml
    /// </summary>
    public partial class ExportRetouch : Window
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The project passed in, which is also the window's DataContext, so XAML bindings read
        /// from it.
        /// </summary>
        private FlowProject curProject { get; set; }
        /// <summary>
        /// Replaced at the start of each export or import and completed at its end.
        /// </summary>
        public NotificationProgressInfo NotificationInfo { get; set; }

        public ExportRetouch(FlowProject proj)
        {
            InitializeComponent();

            curProject = proj;
            this.DataContext = curProject;

            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.Closing += new CancelEventHandler(MainWindow_Closing);
        }

        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        void MainWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void btnBrowseExport_Click(object sender, RoutedEventArgs e)
        {
            // Only a non-null selection replaces the text, so otherwise the box keeps its previous
            // path.
            var tmp_Path = DialogUtility.SelectFolder(Environment.SpecialFolder.Desktop, "Select Export Directory");
            if (tmp_Path != null)
            {
                this.txtExportPath.Text = tmp_Path;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            this.NotificationInfo = new NotificationProgressInfo("Export For Retouch", "Preparing images for export");
            this.NotificationInfo.Display(true);

            // Images go into a subfolder named from FileSafeProjectName under the chosen path, and
            // the folder is created only when it is missing.
            var destFolder = Path.Combine(txtExportPath.Text, curProject.FileSafeProjectName);
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }
            // Walks SubjectList.View rather than the list itself, so the subjects exported are the
            // ones that view yields.
            foreach (Subject subject in (this.curProject.SubjectList).View)
            {
                foreach (SubjectImage si in subject.ImageList.Where(img => !img.IsSuppressed))
                {
                    var destFile = Path.Combine(destFolder, si.ImageFileName);
                    // Files that already exist are left alone, so running the export again neither
                    // overwrites earlier copies nor hits File.Copy's refusal to overwrite.
                    if (!File.Exists(destFile))
                    {
                        File.Copy(si.ImagePathFullRes, destFile);
                    }
                }
            }
            this.NotificationInfo.Complete("Finished exporting for retouch");
            // DialogResult is set before the optional folder open; Process.Start on a directory
            // path opens it in the shell.
            DialogResult = true;
            if (this.chkOpenFolder.IsChecked == true)
            {
                if (Directory.Exists(destFolder))
                {
                    Process.Start(destFolder);
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            this.NotificationInfo = new NotificationProgressInfo("Export For Retouch", "Preparing images for import");
            this.NotificationInfo.Display(true);

            var importFolder = txtImportPath.Text;
            var destFolder = curProject.ImageDirPath;

            // Only top-level files are read, so subfolders, including a Subject_NotFound left by
            // an earlier import, are not scanned.
            List<String> filesToImport = Directory.GetFiles(importFolder).ToList();
            var notFoundFolder = Path.Combine(importFolder, "Subject_NotFound");
            foreach (String filePath in filesToImport)
            {
                logger.Info("file: " + filePath);
                // The extension test ignores case, and any other file type is skipped after the
                // log line above.
                if (filePath.ToLower().EndsWith(".jpg") || filePath.ToLower().EndsWith(".png"))
                {
                    FileInfo fi = new FileInfo(filePath);
                    // Matches by file name, ignoring case. When nothing matches, the name is
                    // retried with "png" replaced by "jpg", so portrait.png finds an image stored
                    // as portrait.jpg.
                    var si = curProject.ImageList.FirstOrDefault(i => i.ImageFileName.ToLower() == fi.Name.ToLower());
                    if (si == null)
                    {
                        si = curProject.ImageList.FirstOrDefault(i => i.ImageFileName.ToLower() == fi.Name.ToLower().Replace("png","jpg"));
                    }
                    if (si == null)
                    {
                        logger.Info("si is null");
                        //file not found in project, copy to NotFound
                        if (!Directory.Exists(notFoundFolder))
                        {
                            Directory.CreateDirectory(notFoundFolder);
                        }
                        // An earlier copy with the same name is deleted first, so repeated imports
                        // leave one copy of each unmatched file.
                        var destFile = Path.Combine(notFoundFolder, fi.Name);
                        if (File.Exists(destFile))
                        {
                            File.Delete(destFile);
                        }
                        File.Copy(filePath, destFile);
                    }
                    else
                    {
                        // Any matched image with a non-empty SydevexSubjectImageID gets ReSydevex
                        // set, whether the file is .jpg or .png.
                        if (!String.IsNullOrEmpty(si.SydevexSubjectImageID))
                        {
                            si.ReSydevex = true;
                        }
                        //import the image
                        var destFile = Path.Combine(destFolder, fi.Name);
                        logger.Info("DestFile: " + destFile);
                        if (File.Exists(destFile))
                        {
                            File.Delete(destFile);
                        }

                        // A .jpg goes under a name the image record already matched, so only the
                        // file on disk changes. A .png has a new name, so the record's paths, file
                        // name and green-screen settings are rewritten to point at it.
                        if (filePath.ToLower().EndsWith(".jpg"))
                        {
                            File.Copy(filePath, destFile);
                        }
                        if (filePath.ToLower().EndsWith(".png"))
                        {
                            logger.Info("About to copy " + filePath + " to " + destFile);
                            File.Copy(filePath, destFile);
                            si.ImagePath = destFile;
                            si.ImagePathFullRes = destFile;
                            si.ImageFileName = (new FileInfo(destFile)).Name;
                            si.GreenScreenSettings = null;
                            si.DateModified = DateTime.Now;
                            // Besides the new paths, the owning subject is flagged for merge and
                            // gets a fresh DateModified.
                            si.Subject.FlagForMerge = true;
                            si.Subject.DateModified = DateTime.Now;
                            //If group then set group image as well
                            if (si.IsGroupImage)
                            {
                                si.GroupImage.ImagePath = destFile;
                                si.GroupImage.ImageFileName = (new FileInfo(destFile)).Name;
                                foreach (SubjectImage sims in si.GroupImage.GetSubjectImageList)
                                {
                                    sims.ImagePath = destFile;
                                    sims.ImagePathFullRes = destFile;
                                    sims.ImageFileName = (new FileInfo(destFile)).Name;
                                    sims.GreenScreenSettings = null;
                                    sims.DateModified = DateTime.Now;
                                    sims.Subject.FlagForMerge = true;
                                    sims.Subject.DateModified = DateTime.Now;
                                    sims.RefreshImage();
                                    sims.Subject.ClearGSCache(Path.Combine(curProject.ImageDirPath, "PLCache", "GreenScreen"));
                                }
                                si.GroupImage.RefreshImage();
                            }
                            si.Subject.ClearGSCache(Path.Combine(curProject.ImageDirPath, "PLCache", "GreenScreen"));
                        }
                        if(si != null)
                        {
                            // Every matched file, .jpg or .png, ends with an image refresh and a
                            // clear of the subject's green-screen cache under PLCache/GreenScreen
                            // in the image directory.
                            si.RefreshImage();
                            si.Subject.ClearGSCache(Path.Combine(curProject.ImageDirPath, "PLCache", "GreenScreen"));
                        }
                    }
                }
            }

            //whether we found subjects or not
            if (Directory.Exists(notFoundFolder))
            {
                // The count covers every file in the folder, including ones left from earlier
                // imports, because the folder is never emptied here.
                if (Directory.GetFiles(notFoundFolder).Count() > 0)
                {
                    new FlowMessageBox("Subject Not Found", "There were " + Directory.GetFiles(notFoundFolder).Count().ToString() + " images where we could not find the matching subject.\n\nThese images have been put in a new folder called NotFound\n\n" + notFoundFolder) { CancelButtonVisible = false }.ShowDialog();
                }
            }
            this.NotificationInfo.Complete("Finished importing for retouch");
            // Changes to image records are saved only here, after all files have been copied, and
            // both the project and master contexts are submitted.
            this.curProject.FlowProjectDataContext.SubmitChanges();
            this.curProject.FlowMasterDataContext.SubmitChanges();
            DialogResult = true;
        }

        private void btnBrowseImport_Click(object sender, RoutedEventArgs e)
        {
            // Works like the export browse button but fills the import path box.
            var tmp_Path = DialogUtility.SelectFolder(Environment.SpecialFolder.Desktop, "Select Import Directory");
            if (tmp_Path != null)
            {
                this.txtImportPath.Text = tmp_Path;
            }
        }

    }
}
