/*
 * Imports a folder of images into the current project and ties them to subjects, from a WPF
 * dialog. The scan-log path parses a comma-separated file of barcode, time and date lines, derives
 * the camera-to-scanner clock offset from a chosen sync scan and sync image, and gives each image
 * to the latest scan at or before its shifted time. PreviewImport lists the matches and fills the
 * sync pickers that DoImageImport then reads. DoImageMetadataImport instead uses embedded
 * barcodes, round-robin assignment, or a lab folder's Capture.xml, roster CSV and Order.xml. Both
 * imports run on a BackgroundWorker and marshal dialogs, progress and most project writes onto the
 * main dispatcher.
 */
using Flow.Controller;
using Flow.Controller.Project;
using Flow.Controls;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel;
using Flow.Schema.LinqModel.DataContext;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;
using System.Xml;
using System.Globalization;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Threading;

namespace Flow.View.Dialogs
{
    public partial class ImportImages : Window
    {
        /// <summary>
        /// Class logger; the cancel handlers and both import workers' completion handlers write to
        /// it.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private bool CancelClicked = false;

        /// <summary>
        /// The project controller passed to the constructor. It is also the window's DataContext,
        /// so XAML bindings resolve against it.
        /// </summary>
        private ProjectController ProjectController { get; set; }
        /// <summary>
        /// Taken from the project controller at construction. Every import step reaches the current
        /// project, the capture controller's hotfolder and the preferences through it.
        /// </summary>
        private FlowController FlowController { get; set; }



        /// <summary>
        /// Both properties and the DataContext are set before InitializeComponent, so bindings
        /// declared in XAML already have their source when the controls are created.
        /// </summary>
        public ImportImages(ProjectController pc)
        {
            ProjectController = pc;
            this.DataContext = ProjectController;
            FlowController = pc.FlowController;
            InitializeComponent();
        }

        /// <summary>
        /// Marks the dialog cancelled and sets DialogResult to false. In WPF this closes a window
        /// opened with ShowDialog, and the caller receives false.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel button on login box");
            CancelClicked = true;
            this.DialogResult = false;
        }

        /// <summary>
        /// Runs only the preview. It fills the sync combo boxes and the thumbnail list but assigns
        /// and saves nothing.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            PreviewImport();
        }

        /// <summary>
        /// Opens a folder picker at the last browsed folder. A chosen folder fills the import path
        /// box and becomes the new LastBrowsedFolder in the application preferences. A null result
        /// from cancelling leaves both unchanged.
        /// </summary>
        private void btnBrowseImport_Click(object sender, RoutedEventArgs e)
        {
            var selectedFolder = DialogUtility.SelectFolder(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder, "Select Import Directory");
            if (selectedFolder != null)
            {
                txtImportPath.Text = selectedFolder;
                FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = selectedFolder;
            }
        }

        /// <summary>
        /// Text-input handler for digit-only boxes. It marks the event handled, which rejects the
        /// typed text, whenever that text contains any non-digit: "12" is accepted, while "1a" or
        /// "-" is dropped. Digits alone do not bound the value, so a sync gap above 32767 still
        /// makes short.Parse throw in the import methods.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Runs the same scan-to-image matching as DoImageImport but only lists the results. It
        /// finds the scan log, refreshes the sync pickers, derives the clock offset and shows
        /// matched images whose ticket code already belongs to a subject. It runs on the calling
        /// thread. It returns early if a ticket scan is too short or if the user declines at the
        /// new-subject prompt.
        /// </summary>
        internal void PreviewImport()
        {
            // An empty gap box counts as 0 seconds in the preview, and the 0 is written back so
            // the box shows it.
            if (string.IsNullOrEmpty(txtSyncGap.Text))
            {
                txtSyncGap.Text = "0";
            }
            // Extra seconds added to the derived offset before matching.
            short addGap = short.Parse(txtSyncGap.Text);
            List<OpticonObject> OpticonObjects = new List<OpticonObject>();

            var selectedDirectory = txtImportPath.Text;
            // Only the top level of the folder is listed; subfolders are not searched.
            var files = System.IO.Directory.GetFiles(selectedDirectory).ToList();

            bool hasDataFile = false;
            string pathToDataFile = "";

            // A folder path ending in LAB skips the scan-log search. hasDataFile then stays false,
            // and only the picker reselection below runs.
            if (!selectedDirectory.EndsWith("LAB"))
            {
                // The scan log is the first .txt file whose first line has a third comma-separated
                // field that DateTime.TryParse accepts. A line like "X,10:15:30,<date>" qualifies.
                // An empty .txt file, or a first line with fewer than three fields, makes this
                // throw.
                if (files.Any(f => f.ToLower().EndsWith(".txt")))
                {
                    foreach (var file in files.Where(f => f.ToLower().EndsWith(".txt")))
                    {
                        var data = File.ReadAllLines(file)[0];
                        var pdata = data.Split(',')[2];
                        var validDate = DateTime.TryParse(pdata, out DateTime foundDate);
                        if (validDate)
                        {
                            pathToDataFile = file;
                            hasDataFile = true;
                            break;
                        }
                    }
                }
            }
            // Remembers the current picker selections before PopulateComboBoxes replaces their
            // items, so a repeated preview keeps the user's sync choice. The placeholder pair with
            // an empty value stands for "nothing selected".
            var syncScan = new KeyValuePair<DateTime, string>(DateTime.Now, "");
            if (cmbSyncBarcode.SelectedIndex > -1)
            {
                syncScan = (KeyValuePair<DateTime, String>)cmbSyncBarcode.SelectedItem;
            }
            var syncImage = "";
            if (cmbSyncImage.SelectedIndex > -1)
            {
                syncImage = cmbSyncImage.SelectedItem.ToString();
            }

            // File.Exists on the empty default path is false, so the pickers are refilled only
            // when a scan log was found.
            if (File.Exists(pathToDataFile))
            {
                PopulateComboBoxes(pathToDataFile, selectedDirectory);
            }
            // KeyValuePair compares by key and value, so the saved pair reselects the equal entry
            // in the rebuilt list. With no earlier choice, the first entry is selected; the sync
            // image picker is handled the same way, by file name.
            if (!string.IsNullOrEmpty(syncScan.Value))
            {
                cmbSyncBarcode.SelectedItem = syncScan;
            }
            else
            {
                cmbSyncBarcode.SelectedIndex = 0;
            }
            if (!string.IsNullOrEmpty(syncImage))
            {
                cmbSyncImage.SelectedItem = syncImage;
            }
            else
            {
                cmbSyncImage.SelectedIndex = 0;
            }

            // Matching runs only when there is a scan log. The sync pair and image are read again
            // because the pickers may just have been refilled and defaulted to their first
            // entries.
            if (hasDataFile)
            {
                syncScan = (KeyValuePair<DateTime, string>)cmbSyncBarcode.SelectedItem;
                syncImage = cmbSyncImage.SelectedItem.ToString();
                var TimeCodes = new Dictionary<DateTime, string>();
                var scanLines = File.ReadAllLines(pathToDataFile).ToList();
                var totalCodes = 0;
                var foundCodes = 0;
                // The first pass only counts ticket scans and how many of them already match a
                // subject. Each line is split on commas into barcode, time and date, and asterisks
                // and surrounding spaces are removed from the barcode. An exception anywhere in
                // this loop, such as a line with fewer than three fields, ends the count at that
                // line. The preview then continues with the totals reached so far.
                try
                {
                    foreach (var line in scanLines)
                    {
                        string barcodeValue;
                        string time;
                        string date;
                        string[] parts = line.Split(',');
                        barcodeValue = parts[0].Trim().Replace("*", "");
                        time = parts[1].Trim();
                        date = parts[2].Trim();

                        // A ticket scan is a barcode that contains ".nst." or starts with ".s.",
                        // ignoring case. The marker is cut out to leave the ticket code, e.g.
                        // ".NST.AB12CD34" gives "AB12CD34".
                        if (barcodeValue.ToLower().Contains(".nst.") || barcodeValue.ToLower().StartsWith(".s."))
                        {
                            totalCodes++;
                            var ticketCode = barcodeValue.Replace(".nst.", "").Replace(".NST.", "").Replace(".s.", "").Replace(".S.", "");
                            // A code shorter than 8 characters stops the whole preview after a
                            // message. Only this lower bound is checked here; the 8-or-11 length
                            // rule is applied during matching.
                            if (ticketCode.Length < 8)
                            {
                                FlowMessageBox g = new FlowMessageBox("Bad Barcode Scan", "Ticket Codes are always 8 or 11 characters long, this one is too short: " + ticketCode);
                                g.CancelButtonVisible = false;
                                g.ShowDialog();
                                return;
                            }
                            barcodeValue = ticketCode.Trim();
                            // Ticket codes are compared to subjects without regard to case.
                            if (FlowController.ProjectController.CurrentFlowProject.SubjectList.Any(sub => sub.TicketCode.ToUpper() == barcodeValue.ToUpper()))
                            {
                                foundCodes++;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                // If some ticket scans have no subject yet, the user is asked whether to go on.
                // Only an explicit false stops the preview; a null dialog result continues.
                if (totalCodes > foundCodes)
                {
                    bool? continueImport = true;

                    //We have to use CDELEGATE an inject into the Main Window Thread
                    FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                    {
                        var message = new FlowMessageBox("New Subjects Found", "Your data contains " + (totalCodes - foundCodes) + " new subjects, would you like to continue or cancel?\n\n(new subject records will be created for new subjects)");
                        message.buttonOkay.Content = "Continue";
                        continueImport = message.ShowDialog();
                    });
                    if (continueImport == false)
                    {
                        return;
                    }
                }

                // The second pass builds TimeCodes, which maps each scan's time to its barcode
                // text. A ticket scan also updates lastNst. A ".pkg." scan starts a package entry
                // keyed by the latest ticket code, with the map code as its first item. A ".bkg."
                // scan appends an item to the latest entry. Neither package scan gets a time
                // entry.
                List<KeyValuePair<string, List<string>>> packagesInFile = new List<KeyValuePair<string, List<string>>>();
                var lastNst = "";
                foreach (var line in scanLines)
                {
                    var thisLineParts = line.Split(',');
                    var barcodeValue = thisLineParts[0];
                    var time = thisLineParts[1];
                    var date = thisLineParts[2];
                    if (barcodeValue.ToLower().Contains(".nst.") || barcodeValue.ToLower().StartsWith(".s."))
                    {
                        barcodeValue = barcodeValue.Replace(".nst.", "").Replace(".NST.", "").Replace(".s.", "").Replace(".S.", "");
                        lastNst = barcodeValue;
                    }
                    else
                    {
                        if (barcodeValue.ToLower().Contains(".pkg."))
                        {
                            var mapCode = barcodeValue.Replace(".pkg.", "").Replace(".PKG.", "").Trim();
                            packagesInFile.Add(new KeyValuePair<string, List<string>>(lastNst, new List<string>()));
                            packagesInFile.Last().Value.Add(mapCode);
                            continue;
                        }
                        if (barcodeValue.ToLower().Contains(".bkg."))
                        {
                            var mapCode = barcodeValue.Replace(".bkg.", "").Replace(".BKG.", "").Trim();
                            packagesInFile.Last().Value.Add(mapCode);
                            continue;
                        }
                    }
                    // The joined date and time must match "yyyy-MM-dd HH:mm:ss" exactly, e.g. a
                    // time of "09:05:07"; other formats throw. A later line with the same second
                    // replaces the earlier one, so of two scans within one second only the second
                    // is kept.
                    var parsedTime = DateTime.ParseExact(date + " " + time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    if (TimeCodes.ContainsKey(parsedTime))
                    {
                        TimeCodes.Remove(parsedTime);
                    }
                    TimeCodes.Add(parsedTime, barcodeValue);
                }
                // This is the sync scan's time if that time is in TimeCodes. Otherwise it is the
                // default pair's key, DateTime.MinValue.
                var firstScanTime = TimeCodes.FirstOrDefault(s => syncScan.Key == s.Key).Key;
                var secondsDiff = 0.0;
                // The sync image is found by a case-insensitive file-name suffix match. Its
                // timestamp is the date taken from the image, or the file's creation time if
                // reading that throws. The offset is secondsDiff = scan time minus image time,
                // e.g. a scan at 10:00:05 and an image taken at 09:58:00 give 125 seconds. Only
                // the first match sets it, because later files see a non-zero value. A result of
                // exactly 0 is recomputed by the next file.
                foreach (var filePath in files.Where(f => f.ToLower().EndsWith(syncImage.ToLower())))
                {
                    // The timestamp is read inside a main-dispatcher Invoke, so the calling thread
                    // waits until it is done.
                    FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                    {
                        DateTime fileTimeStamp = DateTime.Now;
                        try
                        {
                            fileTimeStamp = FlowController.CaptureController.HotfolderController.GetDateTakenFromImage(filePath);
                        }
                        catch (Exception)
                        {
                            fileTimeStamp = new FileInfo(filePath).CreationTime;
                        }
                        if (secondsDiff == 0)
                        {
                            var firstImageTime = fileTimeStamp;
                            secondsDiff = (firstScanTime - firstImageTime).TotalSeconds;
                        }
                    });
                }



                // The sync gap is added after the offset is found: an offset of 125 s and a gap of
                // 2 shift every image time forward by 127 s. A non-zero gap also makes a zero
                // offset non-zero, so the recompute checks below no longer fire.
                secondsDiff = secondsDiff + addGap;
                foreach (var filePath in files.Where(f => f.ToLower().EndsWith(".jpg")))
                {
                    FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                    {
                        DateTime fileTimeStamp = DateTime.Now;
                        try
                        {
                            fileTimeStamp = FlowController.CaptureController.HotfolderController.GetDateTakenFromImage(filePath);
                        }
                        catch (Exception)
                        {
                            fileTimeStamp = new FileInfo(filePath).CreationTime;
                        }
                        if (secondsDiff == 0)
                        {
                            var firstImageTime = fileTimeStamp;
                            secondsDiff = (firstScanTime - firstImageTime).TotalSeconds;
                        }

                        // Walks TimeCodes in reverse of its enumeration order and takes the first
                        // entry at or before the shifted image time. When entries enumerate in the
                        // order the lines were added and the log is in time order, this is the
                        // latest scan not after the image. Example: scans at 10:00:00 (A) and
                        // 10:02:00 (B), and an image at 09:59:30 shifted 127 s to 10:01:37, give
                        // A.
                        var thisGuy = TimeCodes.Reverse().FirstOrDefault(k => k.Key <= fileTimeStamp.AddSeconds(secondsDiff));
                        // If no scan lies at or before the image, the default pair has a null
                        // value and the image is skipped. Only values of length 8 or 11 are
                        // treated as ticket codes. Scans of other barcodes keep their raw text, so
                        // they match only if that text happens to be 8 or 11 characters long.
                        if (thisGuy.Value != null)
                        {
                            if (thisGuy.Value.Length == 8 || thisGuy.Value.Length == 11)
                            {
                                string tcode = thisGuy.Value;
                                // The preview lists only images whose ticket code already belongs
                                // to a subject, labelled with that subject's formal full name.
                                // Images for unknown codes are handled only by the real import,
                                // which creates subjects for them.
                                if (FlowController.ProjectController.CurrentFlowProject.SubjectList.Any(sub => sub.TicketCode.ToUpper() == tcode.ToUpper()))
                                {
                                    var sub = FlowController.ProjectController.CurrentFlowProject.SubjectList.FirstOrDefault(s => s.TicketCode.ToUpper() == tcode.ToUpper());
                                    var newThumb = new OpticonObject(tcode, filePath);
                                    newThumb.SubjectName = sub.FormalFullName;
                                    OpticonObjects.Add(newThumb);
                                }
                            }
                        }
                    });
                    // The count is checked after each image, so the list stops once it holds 31
                    // entries.
                    if (OpticonObjects.Count > 30)
                    {
                        break;
                    }
                }
                // The matches become the preview list's items; the preview assigns and saves
                // nothing.
                lstPreview.ItemsSource = OpticonObjects;
            }
        }

        /// <summary>
        /// Refills the two sync pickers. The barcode picker is bound to a dictionary from each
        /// distinct scan time to the last dot-separated segment of its barcode: ".nst.AB12CD34" at
        /// 10:00:05 shows as (10:00:05, AB12CD34). Unlike the matching passes, the first line for a
        /// given second is kept. The image picker lists the bare names of the folder's .jpg files.
        /// </summary>
        private void PopulateComboBoxes(string pathToDataFile, string pathToImages)
        {
            // The items are cleared first, so if parsing below throws, the pickers are left empty
            // rather than showing the old entries.
            cmbSyncImage.ItemsSource = new List<string>();
            cmbSyncBarcode.ItemsSource = new List<string>();

            List<String> scanLines = File.ReadAllLines(pathToDataFile).ToList();
            var TimeCodes = new Dictionary<DateTime, string>();

            foreach (var line in scanLines)
            {
                // Splitting on '.' makes the segment after the last dot the display value; a
                // barcode without dots shows whole.
                var lastPart = line.Split(',')[0].Split('.').Last();
                var thisLineParts = line.Split(',');
                var time = thisLineParts[1];
                var date = thisLineParts[2];
                // Uses the same exact "yyyy-MM-dd HH:mm:ss" format as the matching passes, so a
                // line that parses here also parses there.
                var parsedTime = DateTime.ParseExact(date + " " + time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                if (!TimeCodes.ContainsKey(parsedTime))
                {
                    TimeCodes.Add(parsedTime, lastPart);                    
                }
            }

            cmbSyncBarcode.ItemsSource = TimeCodes;

            // The image folder is listed separately; the preview passes the same folder the scan
            // log came from.
            var allFiles = System.IO.Directory.GetFiles(pathToImages).ToList();
            var jpgOnly = new List<string>();

            foreach (var file in allFiles.Where(f => f.ToLower().EndsWith(".jpg")))
            {
                jpgOnly.Add(Path.GetFileName(file));
            }
            cmbSyncImage.ItemsSource = jpgOnly;
        }

        /// <summary>
        /// Runs the scan-log import on a BackgroundWorker. It reads the sync choices left by the
        /// preview and repeats the offset and matching logic. It creates subjects for unknown 8- or
        /// 11-character ticket codes and assigns each matched .jpg to its code, optionally from a
        /// temp copy. It then adds packages and green-screen backgrounds from the ".pkg." and
        /// ".bkg." scans. The sync pickers and the copy checkbox are read inside dispatcher calls.
        /// </summary>
        internal void DoImageImport()
        {
            
            // For the import, an empty gap box means 2 seconds, not the preview's 0, and the value
            // is written back to the box.
            if (string.IsNullOrEmpty(txtSyncGap.Text))
            {
                txtSyncGap.Text = "2";
            }
            short addGap = short.Parse(txtSyncGap.Text);
            var fieldName = "";
            // Read before the worker starts. An empty name skips the subject-field write in the
            // package step.
            if(txtSubjectBGField.Text != null)
            {
                fieldName = txtSubjectBGField.Text;

            }

            var selectedDirectory = txtImportPath.Text;
            var files = System.IO.Directory.GetFiles(selectedDirectory).ToList();
            // One progress notification spans the whole import, sized by the number of files in
            // the folder. It steps once per .jpg, so when other files are present it finishes
            // short of its total.
            NotificationProgressInfo prog = new NotificationProgressInfo("Image Importer", "Importing Images", 0, files.Count, 1);
            prog.Display();
            BackgroundWorker bwImageImporter = new BackgroundWorker();
            bwImageImporter.WorkerReportsProgress = true;
            // Runs on the worker thread. An exception here ends the worker and reaches
            // RunWorkerCompleted as args.Error.
            bwImageImporter.DoWork += (o, args) =>
            {
                //STEP 2: PARSE DATA AND CREATE NEW SUBJECTS
                bool hasDataFile = false;
                string pathToDataFile = "";
                // Finds the scan log with the same first-line test as the preview, without the LAB
                // exception. With no log the worker just ends, and the notification reports
                // success.
                if (files.Any(f => f.ToLower().EndsWith(".txt")))
                {
                    foreach (var file in files.Where(f => f.ToLower().EndsWith(".txt")))
                    {
                        var data = File.ReadAllLines(file)[0];
                        var pdata = data.Split(',')[2];
                        var validDate = DateTime.TryParse(pdata, out DateTime foundDate);
                        if (validDate)
                        {
                            pathToDataFile = file;
                            hasDataFile = true;
                            break;
                        }

                    }
                }
                if (hasDataFile == true)
                {
                    // The pickers are read on the main dispatcher because WPF controls belong to
                    // the UI thread. Casting a null selection throws, so a preview must already
                    // have filled and selected them.
                    var syncScan = new KeyValuePair<DateTime, string>(DateTime.Now, "");
                    var syncImage = "";
                    //We have to use CDELEGATE an inject into the Main Window Thread
                    this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                    {
                        syncScan = (KeyValuePair<DateTime, String>)cmbSyncBarcode.SelectedItem;
                        syncImage = cmbSyncImage.SelectedItem.ToString();
                    });

                    var TimeCodes = new Dictionary<DateTime, string>();
                    var scanLines = File.ReadAllLines(pathToDataFile).ToList();
                    var totalCodes = 0;
                    var foundCodes = 0;
                    string barcodeValue;
                    string time;
                    string date;
                    // Counting pass as in the preview, without asterisk removal, the length check
                    // or the exception guard. Its totals only feed the continue prompt.
                    foreach (var line in scanLines)
                    {
                        string[] parts = line.Split(',');
                        barcodeValue = parts[0].Trim();
                        time = parts[1].Trim();
                        date = parts[2].Trim();
                        if (barcodeValue.ToLower().Contains(".nst.") || barcodeValue.ToLower().StartsWith(".s."))
                        {
                            totalCodes++;
                            barcodeValue = barcodeValue.Replace(".nst.", "").Replace(".NST.", "").Replace(".s.", "").Replace(".S.", "");
                            if (this.FlowController.ProjectController.CurrentFlowProject.SubjectList.Any(sub => sub.TicketCode.ToUpper() == barcodeValue.ToUpper()))
                            {
                                foundCodes++;
                            }
                        }
                    }
                    // A false answer ends the worker before anything is created or assigned.
                    if (totalCodes > foundCodes)
                    {
                        bool? continueImport = true;

                        //We have to use CDELEGATE an inject into the Main Window Thread
                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                        {
                            var message = new FlowMessageBox("New Subjects Found", "Your data contains " + (totalCodes - foundCodes) + " new subjects, would you like to continue or cancel?\n\n(new subject records will be created for new subjects)");
                            message.buttonOkay.Content = "Continue";
                            continueImport = message.ShowDialog();
                        });
                        if (continueImport == false)
                        {
                            return;
                        }
                    }


                    // ".pkg." and ".bkg." scans open and extend package entries. Every other line,
                    // ticket scan or not, goes into TimeCodes, with ticket markers removed. For
                    // example, the scans ".nst.T1", ".pkg.A", ".bkg.Forest" give one entry (T1,
                    // [A, Forest]), with map codes trimmed.
                    List<KeyValuePair<string, List<string>>> packagesInFile = new List<KeyValuePair<string, List<string>>>();
                    var lastNst = "";
                    foreach (var line in scanLines)
                    {
                        var thisLineParts = line.Split(',');
                        barcodeValue = thisLineParts[0];
                        time = thisLineParts[1];
                        date = thisLineParts[2];
                        if (barcodeValue.ToLower().Contains(".pkg."))
                        {
                            var mapCode = barcodeValue.Replace(".pkg.", "").Replace(".PKG.", "").Trim();
                            packagesInFile.Add(new KeyValuePair<string, List<string>>(lastNst, new List<string>()));
                            packagesInFile.Last().Value.Add(mapCode);
                        }
                        else
                        {
                            if (barcodeValue.ToLower().Contains(".bkg."))
                            {
                                var mapCode = barcodeValue.Replace(".bkg.", "").Replace(".BKG.", "").Trim();
                                packagesInFile.Last().Value.Add(mapCode);
                            }
                            else
                            {
                                if (barcodeValue.ToLower().Contains(".nst.") || barcodeValue.ToLower().StartsWith(".s."))
                                {
                                    barcodeValue = barcodeValue.Replace(".nst.", "").Replace(".NST.", "").Replace(".s.", "").Replace(".S.", "");
                                    lastNst = barcodeValue;
                                }
                                var parsedTime = DateTime.ParseExact(date + " " + time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                                if (TimeCodes.ContainsKey(parsedTime))
                                {
                                    TimeCodes.Remove(parsedTime);
                                }
                                TimeCodes.Add(parsedTime, barcodeValue);
                            }
                        }
                    }
                    // The offset is derived exactly as in the preview, from the chosen sync scan
                    // and sync image.
                    var firstScanTime = TimeCodes.FirstOrDefault(s => syncScan.Key == s.Key).Key;
                    var secondsDiff = 0.0;
                    foreach (var filePath in files.Where(f => f.ToLower().EndsWith(syncImage.ToLower())))
                    {
                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                        {
                            DateTime fileTimeStamp = DateTime.Now;
                            try
                            {
                                fileTimeStamp = FlowController.CaptureController.HotfolderController.GetDateTakenFromImage(filePath);
                            }
                            catch (Exception)
                            {
                                fileTimeStamp = new FileInfo(filePath).CreationTime;
                            }
                            if (secondsDiff == 0)
                            {
                                var firstImageTime = fileTimeStamp;
                                secondsDiff = (firstScanTime - firstImageTime).TotalSeconds;
                            }
                        });
                    }
                    // The gap shifts every image time: an offset of 125 s and a gap of 2 move an
                    // image taken at 09:58:30 to 10:00:37 before matching.
                    secondsDiff = secondsDiff + addGap;
                    // cnt is captured by the dispatched lambda and incremented there, so the first
                    // message reads "Loaded 0/...".
                    var cnt = 0;
                    foreach (var filePath in files.Where(f => f.ToLower().EndsWith(".jpg")))
                    {

                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                        {
                            // The progress bar steps for each .jpg before its timestamp is read,
                            // whether or not the image ends up assigned.
                            prog.Step();
                            prog.Update("Loaded " + cnt++ + "/" + files.Count);
                            DateTime fileTimeStamp = DateTime.Now;
                            try
                            {
                                fileTimeStamp = FlowController.CaptureController.HotfolderController.GetDateTakenFromImage(filePath);
                            }
                            catch (Exception)
                            {
                                fileTimeStamp = new FileInfo(filePath).CreationTime;
                            }
                            if (secondsDiff == 0)
                            {
                                var firstImageTime = fileTimeStamp;
                                secondsDiff = (firstScanTime - firstImageTime).TotalSeconds;
                            }
                            // Uses the same rule as the preview: the latest scan at or before the
                            // shifted time. Images with no such scan, or whose scan is not 8 or 11
                            // characters long, are left unassigned.
                            var thisGuy = TimeCodes.Reverse().FirstOrDefault(k => k.Key <= fileTimeStamp.AddSeconds(secondsDiff));
                            if (thisGuy.Value != null)
                            {
                                if (thisGuy.Value.Length == 8 || thisGuy.Value.Length == 11)
                                {
                                    string tcode = thisGuy.Value;

                                    // An unknown ticket code gets a new subject in the current
                                    // project. It receives a GUID if it has none, "No Data" in
                                    // each required string field and 0 in each required int field.
                                    // The ticket code, merge flag and modification time are also
                                    // set. It is inserted, saved and submitted at once. Required
                                    // fields of other types keep their defaults.
                                    if (!FlowController.ProjectController.CurrentFlowProject.SubjectList.Any(sub => sub.TicketCode.ToUpper() == tcode.ToUpper()))
                                    {
                                        var sub = new Subject(this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext);
                                        sub.FlowProjectGuid = this.FlowController.ProjectController.CurrentFlowProject.FlowProjectGuid;
                                        if (!sub.SubjectGuid.HasValue)
                                            sub.SubjectGuid = Guid.NewGuid();
                                        foreach (var record in sub.SubjectData)
                                        {
                                            if (record.IsRequiredField)
                                            {
                                                if (record.FieldType == typeof(string))
                                                {
                                                    record.Value = "No Data";
                                                }
                                                if (record.FieldType == typeof(int))
                                                {
                                                    record.Value = 0;
                                                }
                                            }
                                        }
                                        sub.TicketCode = tcode;
                                        sub.FlagForMerge = true;
                                        sub.DateModified = DateTime.Now;
                                        this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects.InsertOnSubmit(sub);
                                        sub.Save();
                                        this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                                    }

                                    // With the copy option checked, the file is copied into the
                                    // temp folder under the same name, replacing any earlier copy
                                    // there. The copy is assigned instead of the original.
                                    var seqAssignPath = filePath;
                                    if (chkCopyImages.IsChecked == true)
                                    {
                                        var targetFile = Path.Combine(FlowContext.FlowTempDirPath, Path.GetFileName(filePath));
                                        if (File.Exists(targetFile))
                                        {
                                            File.Delete(targetFile);
                                        }
                                        File.Copy(filePath, targetFile);
                                        seqAssignPath = targetFile;
                                    }

                                    // AssignImage receives the ticket code, not a subject object;
                                    // the subject may have been created just above.
                                    FlowController.CaptureController.HotfolderController.AssignImage(tcode, seqAssignPath);
                                }
                            }
                        });
                        // A 100 ms pause per .jpg on the worker thread, so 300 images take at
                        // least 30 seconds.
                        Thread.Sleep(100);
                    }
                    // The package step runs entirely on the main dispatcher after all images are
                    // handled. Its 200 ms pause per entry therefore holds the UI thread for that
                    // time.
                    this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                    {
                        if (packagesInFile.Count > 0)
                        {
                            foreach (var bcodePackage in packagesInFile)
                            {
                                Thread.Sleep(200);
                                string tcode = bcodePackage.Key;
                                // The first item of an entry is the package map code. A second
                                // item, if present, names a green-screen background.
                                string map = bcodePackage.Value.First();
                                string greenScreenFieldName = "";
                                if (bcodePackage.Value.Count > 1)
                                {
                                    greenScreenFieldName = bcodePackage.Value[1];
                                }

                                // Nothing happens without a catalog, or without a package whose
                                // Map equals the code ignoring case. The subject is found by
                                // ticket code ignoring case and must already have assigned images.
                                // A package scan whose ticket got no image is therefore dropped.
                                if (this.FlowController.ProjectController.CurrentFlowProject.FlowCatalog != null)
                                {
                                    if (this.FlowController.ProjectController.CurrentFlowProject.FlowCatalog.ProductPackages.Any(p => p.Map.ToLower() == map.ToLower()))
                                    {
                                        var targetPackage = this.FlowController.ProjectController.CurrentFlowProject.FlowCatalog.ProductPackages.First(p => p.Map.ToLower() == map.ToLower());
                                        var targetSub = this.FlowController.ProjectController.CurrentFlowProject.SubjectList.FirstOrDefault(t => t.TicketCode.ToLower() == tcode.ToLower());
                                        if (targetSub != null && targetSub.HasAssignedImages)
                                        {
                                            // AddOrderPackage is called with false as its second
                                            // argument. PackageSummary is then raised so bound
                                            // views show the new package.
                                            targetSub.AddOrderPackage(targetPackage, false);
                                            targetSub.ForcePropertyChange("PackageSummary");
                                            // The background is chosen by DisplayName ignoring
                                            // case, and only if its file exists on disk.
                                            if (!string.IsNullOrEmpty(greenScreenFieldName) && greenScreenFieldName.Length > 0)
                                            {
                                                foreach (var background in this.FlowController.ProjectController.CurrentFlowProject.FlowMasterDataContext.GreenScreenBackgrounds)
                                                {
                                                    if (background.DisplayName.ToLower() == greenScreenFieldName.ToLower())
                                                    {
                                                        if (System.IO.File.Exists(background.FullPath))
                                                        {
                                                            // The package changed is whatever comes last when
                                                            // the project's OrderPackages table is listed in
                                                            // full; it is not looked up from the subject.
                                                            var targetOrderPackage = this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.OrderPackages.ToList().LastOrDefault();
                                                            if (targetOrderPackage != null)
                                                            {
                                                                // When a background field name was given, that
                                                                // package's subject gets the background's file name
                                                                // in that field. Any exception while writing or
                                                                // saving it is ignored, and the products are still
                                                                // updated.
                                                                if (!string.IsNullOrEmpty(fieldName))
                                                                {
                                                                    try
                                                                    {
                                                                        targetOrderPackage.SubjectOrder.Subject.SubjectData[fieldName].Value = background.FileName;
                                                                        targetOrderPackage.SubjectOrder.Subject.SaveSubjectData();
                                                                    }
                                                                    catch
                                                                    {
                                                                    }
                                                                }
                                                                // Every product in the package gets the background
                                                                // object and its full path, then change
                                                                // notifications are raised for each product and for
                                                                // the package.
                                                                foreach(var targetProduct in targetOrderPackage.OrderProducts)
                                                                {
                                                                    targetProduct.GreenScreenBackgroundObject = background;
                                                                    targetProduct.GreenScreenBackground = background.FullPath;
                                                                    targetProduct.GreenScreenBackgroundObjectChanged();
                                                                }
                                                                targetOrderPackage.DefaultBackgroundChanged();
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                            // The subject is flagged for merge and stamped,
                                            // whether or not a background was applied.
                                            targetSub.FlagForMerge = true;
                                            targetSub.DateModified = DateTime.Now;
                                        }
                                    }
                                }
                            }
                        }
                    });
                }
            };
            // An exception from DoWork is logged and shown on the progress notification. Otherwise
            // it reports success, including when the worker returned early.
            bwImageImporter.RunWorkerCompleted += (o, args) =>
            {
                if (args.Error != null)
                {
                    logger.ErrorException("Exception occurred", args.Error);
                    prog.Complete("Error Importing Images");
                }
                else
                {
                    prog.Complete("Done Importing Images");
                }
            };
            bwImageImporter.RunWorkerAsync();
        }





        /// <summary>
        /// Imports the folder in the metadata box by the first route that applies. A lab folder
        /// (Capture.xml in the folder or its DATA subfolder, or a path ending in LAB) is imported
        /// from its XML and CSV files. Otherwise the user is asked whether barcodes are embedded in
        /// the images, and if not, whether to assign images in sequence. Declining both ends the
        /// worker without importing.
        /// </summary>
        internal void DoImageMetadataImport()
        {
            bool autoAssign = FlowController.ImportImagesAutoAssign;
            var selectedDirectory = txtImportPathMetadata.Text;
            // Only top-level files are listed; the lab route may switch to an IMAGES subfolder for
            // the pictures.
            var files = System.IO.Directory.GetFiles(selectedDirectory).ToList();
            NotificationProgressInfo prog = new NotificationProgressInfo("Image Importer", "Importing Images", 0, files.Count, 1);
            prog.Display();

            BackgroundWorker bwImageImporter = new BackgroundWorker();
            bwImageImporter.WorkerReportsProgress = true;
            bwImageImporter.DoWork += (o, args) =>
            {
                //STEP 2: PARSE DATA AND CREATE NEW SUBJECTS
                bool hasDataFile = false;
                bool imageMetadata = false;
                bool isLab = false;
                if (File.Exists(Path.Combine(selectedDirectory, "Capture.xml")) || File.Exists(Path.Combine(selectedDirectory, "DATA", "Capture.xml")))
                {
                    isLab = true;
                }
                if (selectedDirectory.EndsWith("LAB"))
                {
                    isLab = true;
                }
                if (!hasDataFile && !isLab)
                {
                    this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                    {
                        // imageMetadata takes the dialog's answer; Yes hands every .jpg to
                        // AutoAssignBasedOnMetadata below.
                        var message = new FlowMessageBox("Image Metadata", "Is there barcode data embeded in the image files?");
                        message.buttonOkay.Content = "Yes";
                        message.buttonCancel.Content = "No";
                        imageMetadata = message.ShowDialog().Value;


                    });

                }
                bool? seqAssign = false;
                if (!imageMetadata && !isLab && !hasDataFile)
                {
                    this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                    {
                        var message = new FlowMessageBox("Sequentially assign images", "Do you want to just sequentially assign images");
                        seqAssign = message.ShowDialog();
                    });
                    // Each .jpg or .png, in the order GetFiles returns them (unsorted here), goes
                    // to the next subject in SubjectList. The index wraps to the first subject
                    // when the list runs out: five images and three subjects go to subjects 0, 1,
                    // 2, 0, 1.
                    if (seqAssign == true)
                    {
                        var cnt = 0;
                        var subjectIndex = 0;
                        foreach (var filePath in files)
                        {
                            if (filePath.ToLower().EndsWith(".jpg") || filePath.ToLower().EndsWith(".png"))
                            {
                                if (FlowController.ProjectController.CurrentFlowProject.SubjectList.Count <= subjectIndex)
                                {
                                    subjectIndex = 0;
                                }
                                var s = FlowController.ProjectController.CurrentFlowProject.SubjectList[subjectIndex];
                                // The subject is picked on the worker thread; only the progress
                                // update and the assignment run on the dispatcher, at normal
                                // priority.
                                this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    prog.Step();
                                    prog.Update("Loaded " + cnt++ + "/" + files.Count);
                                    FlowController.CaptureController.HotfolderController.AssignImage(s.TicketCode, filePath);
                                }));
                                // A 100 ms pause per image on the worker thread.
                                Thread.Sleep(100);
                                subjectIndex += 1;
                            }
                        }
                        // Returns so that none of the later routes run.
                        return;
                    }
                    seqAssign = false;
                }

                // Each .jpg is passed to AutoAssignBasedOnMetadata with a progress step and a 100
                // ms pause; .png files are not included in this route.
                if (imageMetadata)
                {
                    var cnt = 0;
                    foreach (var filePath in files.Where(f => f.ToLower().EndsWith(".jpg")))
                    {
                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                        {
                            prog.Step();
                            prog.Update("Loaded " + cnt++ + "/" + files.Count);
                            FlowController.CaptureController.HotfolderController.AutoAssignBasedOnMetadata(filePath);
                        });
                        System.Threading.Thread.Sleep(100);
                    }
                    return;
                }
                // The lab route finds its inputs and creates or updates subjects from Capture.xml
                // or the roster CSV. It then reloads the subject list and collects package codes
                // from the CSV and Order.xml. Images are assigned by capture key, and finally
                // packages are added to subjects that have images. Three progress notifications
                // track these stages.
                if (isLab)
                {
                    prog.Update("Initializing captureXml process");
                    string pathToCaptureXml = null;
                    string pathToOrderXml = null;
                    string pathToImages = null;
                    string jobDataCsvFile = null;
                    NotificationProgressInfo progCreateSubjects;
                    NotificationProgressInfo progAssignImages;
                    NotificationProgressInfo progAssignPackages;
                    // Capture.xml is looked for in the folder, then its DATA subfolder, then a
                    // DATA folder under the parent. Order.xml is looked for only in the first two
                    // places. A file not found leaves its path null, and its stage is skipped.
                    if (File.Exists(Path.Combine(selectedDirectory, "Capture.xml")))
                    {
                        pathToCaptureXml = Path.Combine(selectedDirectory, "Capture.xml");
                    }
                    else
                    {
                        if (File.Exists(Path.Combine(selectedDirectory, "DATA", "Capture.xml")))
                        {
                            pathToCaptureXml = Path.Combine(selectedDirectory, "DATA", "Capture.xml");
                        }
                        else
                        {
                            if (File.Exists(Path.Combine(Directory.GetParent(selectedDirectory).FullName, "DATA", "Capture.xml")))
                            {
                                pathToCaptureXml = Path.Combine(Directory.GetParent(selectedDirectory).FullName, "DATA", "Capture.xml");
                            }
                        }
                    }

                    if (File.Exists(Path.Combine(selectedDirectory, "Order.xml")))
                    {
                        pathToOrderXml = Path.Combine(selectedDirectory, "Order.xml");
                    }
                    else
                    {
                        if (File.Exists(Path.Combine(selectedDirectory, "DATA", "Order.xml")))
                        {
                            pathToOrderXml = Path.Combine(selectedDirectory, "DATA", "Order.xml");
                        }
                    }

                    // Images come from the folder itself if it has any top-level .jpg, otherwise
                    // from an IMAGES subfolder. With neither, image assignment is skipped.
                    if (files.Any(f => f.ToLower().EndsWith(".jpg")))
                    {
                        pathToImages = selectedDirectory;
                    }
                    else if (Directory.Exists(Path.Combine(selectedDirectory, "IMAGES")))
                    {
                        pathToImages = Path.Combine(selectedDirectory, "IMAGES");
                    }

                    // A roster CSV is used only if the folder holds exactly one .csv file. With
                    // two or more, jobDataCsvFile stays null, as if there were none.
                    if (files.Any(f => f.ToLower().EndsWith(".csv")))
                    {
                        if (files.Where(f => f.ToLower().EndsWith(".csv")).Count() == 1)
                        {
                            jobDataCsvFile = files.FirstOrDefault(f => f.ToLower().EndsWith(".csv"));
                        }
                    }

                    // The overall notification is completed here, and RunWorkerCompleted later
                    // completes it a second time with its own message.
                    prog.Complete("Importing Data");

                    // The stage notifications start with a count of 0 and get their real totals
                    // the first time each stage uses them.
                    progCreateSubjects = new NotificationProgressInfo("Creating Subjects", "Creating Subjects", 0, 0, 1);
                    progCreateSubjects.Display();
                    progAssignImages = new NotificationProgressInfo("Assigning Images", "Assigning Images", 0, 0, 1);
                    progAssignImages.Display();
                    progAssignPackages = new NotificationProgressInfo("Assigning Packages", "Assigning Packages", 0, 0, 1);
                    progAssignPackages.Display();

                    //SEQ -> BARCODE
                    Dictionary<string, string> dictSeqtoBarcode = new Dictionary<string, string>();

                    // dictbarcodetoSeq maps a barcode to the ticket code issued for it during this
                    // run. Image file names are looked up as Uniquekeys, so an image goes from key
                    // to barcode to ticket code to subject.
                    Dictionary<string, string> dictbarcodetoSeq = new Dictionary<string, string>();
                    var cnt = 0;
                    if (pathToCaptureXml != null)
                    {
                        #region UNIVERSAL
                        // With XmlResolver set to null, Load fetches no external DTDs or entities.
                        XmlDocument datDoc = new XmlDocument();
                        datDoc.XmlResolver = null;
                        datDoc.Load(pathToCaptureXml);
                        // Only captures with Deleted equal to "N" and a non-empty Uniquekey and
                        // SegmentBarcode are used. Several keys may share one barcode; a subject
                        // is handled only for the first of them. A repeated Uniquekey makes
                        // Dictionary.Add throw, which ends the worker.
                        var ImagesCaptured = datDoc.SelectNodes("Captures/Capture");

                        foreach (XmlNode node in ImagesCaptured)
                        {
                            if (node["Deleted"].InnerText == "N")
                            {
                                if (!string.IsNullOrEmpty(node["Uniquekey"].InnerText))
                                {
                                    if (!string.IsNullOrEmpty(node["SegmentBarcode"].InnerText))
                                    {
                                        var pkey = node["Uniquekey"].InnerText;
                                        var seg = node["SegmentBarcode"].InnerText;

                                        dictSeqtoBarcode.Add(pkey, seg);
                                        var thisAlphaNum = seg;
                                        // Subjects are created from Capture.xml only when there is
                                        // no roster CSV, once per barcode, using the barcode as
                                        // name and Alpha_Num until real data arrives.
                                        if (jobDataCsvFile == null && !dictbarcodetoSeq.ContainsKey(thisAlphaNum))
                                        {
                                            this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                            {
                                                // The total is every capture node, deleted ones
                                                // included, while steps happen only per subject
                                                // handled. The bar stops short whenever captures
                                                // share a barcode or are skipped.
                                                if (progCreateSubjects.Count == 0)
                                                {
                                                    progCreateSubjects.Count = ImagesCaptured.Count;
                                                }
                                                progCreateSubjects.Step();
                                                progCreateSubjects.Update("Loaded " + cnt++ + "/" + ImagesCaptured.Count);
                                            });
                                            bool isNew = false;
                                            // An existing subject is found by its Alpha_Num value
                                            // as text, so a repeated run updates that subject
                                            // instead of adding another.
                                            Subject sub = this.FlowController.ProjectController.CurrentFlowProject.SubjectList.FirstOrDefault(s => ((s.SubjectData["Alpha_Num"].Value)).ToString() == thisAlphaNum);
                                            if (sub == null)
                                            {
                                                sub = new Subject(this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext);
                                                isNew = true;
                                            }
                                            sub.FlowProjectGuid = this.FlowController.ProjectController.CurrentFlowProject.FlowProjectGuid;
                                            if (!sub.SubjectGuid.HasValue)
                                                sub.SubjectGuid = Guid.NewGuid();
                                            sub.SubjectData["Alpha_Num"].Value = thisAlphaNum;
                                            sub.SubjectData["Last Name"].Value = thisAlphaNum;
                                            sub.SubjectData["First Name"].Value = thisAlphaNum;


                                            // Every run gives each subject a fresh 8-character
                                            // ticket code, even an existing one. dictbarcodetoSeq
                                            // keeps the code issued per barcode, and image
                                            // assignment uses it to find the subject.
                                            sub.TicketCode = TicketGenerator.GenerateTicketString(8);
                                            if (!dictbarcodetoSeq.ContainsKey(thisAlphaNum))
                                            {
                                                dictbarcodetoSeq.Add(thisAlphaNum, sub.TicketCode);
                                            }
                                            // Data-context writes run on the main dispatcher. A
                                            // new subject is queued for insert, and changes are
                                            // submitted both before SaveSubjectData and again
                                            // after Save.
                                            this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                            {
                                                if (isNew)
                                                {
                                                    this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects.InsertOnSubmit(sub);
                                                }
                                                this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                                                sub.SaveSubjectData(true);
                                                sub.FlagForMerge = true;
                                                sub.Save();
                                                this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                                            });
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    List<KeyValuePair<string, string>> BarcodePackage = new List<KeyValuePair<string, string>>();
                    if (jobDataCsvFile != null)
                    {
                        #region CSV
                        // The total is all lines of the file minus one for the header. A quoted
                        // field that spans lines makes this larger than the number of records.
                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                        {
                            if (progCreateSubjects.Count == 0)
                            {
                                progCreateSubjects.Count = File.ReadLines(jobDataCsvFile).Count() - 1;
                            }
                        });
                        // TextFieldParser splits on commas and keeps quoted fields whole, so a
                        // Contents cell such as "A,B" in quotes stays one field.
                        using (TextFieldParser csvParser = new TextFieldParser(jobDataCsvFile))
                        {
                            csvParser.TextFieldType = FieldType.Delimited;
                            csvParser.SetDelimiters(",");
                            cnt = 0;
                            // Column indexes are resolved from the header row by exact,
                            // case-sensitive header text.
                            int fnameI = -1, lnameI = -1, teacherI = -1, numI = -1, gradeI = -1, hrI = -1, packI = -1, emailI = -1, cellI = -1, accessI = -1;
                            var i = 0;
                            while (!csvParser.EndOfData)
                            {
                                this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                {
                                    // The header row steps the bar too, so it gets one step more
                                    // than its total.
                                    progCreateSubjects.Step();
                                    progCreateSubjects.Update("Loaded " + cnt++ + "/" + progCreateSubjects.Count);
                                });
                                string[] fields = csvParser.ReadFields();
                                i += 1;


                                if (i == 1)
                                {
                                    fnameI = Array.IndexOf(fields, "First Name");
                                    lnameI = Array.IndexOf(fields, "Last Name");
                                    teacherI = Array.IndexOf(fields, "Teacher Name");
                                    numI = Array.IndexOf(fields, "Alpha Nbr");
                                    gradeI = Array.IndexOf(fields, "Grade");
                                    hrI = Array.IndexOf(fields, "Home Room");
                                    packI = Array.IndexOf(fields, "Contents");
                                    emailI = Array.IndexOf(fields, "Email");
                                    cellI = Array.IndexOf(fields, "Cell Phone");
                                    accessI = Array.IndexOf(fields, "Access Code");
                                    // Every listed column is required. The first missing one shows
                                    // a message and ends the whole worker, so no images or
                                    // packages are processed either. Subjects already written
                                    // before this point stay.
                                    if (fnameI == -1)
                                    {
                                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                        {
                                            var f1 = new FlowMessageBox("Bad Data", "Missing \"First Name\" column");
                                            f1.CancelButtonVisible = false;
                                            f1.ShowDialog();
                                        });
                                        return;
                                    }
                                    if (lnameI == -1)
                                    {
                                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                        {
                                            var f1 = new FlowMessageBox("Bad Data", "Missing \"Last Name\" column");
                                            f1.CancelButtonVisible = false;
                                            f1.ShowDialog();
                                        });
                                        return;
                                    }
                                    if (teacherI == -1)
                                    {
                                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                        {
                                            var f1 = new FlowMessageBox("Bad Data", "Missing \"Teacher\" column");
                                            f1.CancelButtonVisible = false;
                                            f1.ShowDialog();
                                        });
                                        return;
                                    }
                                    if (numI == -1)
                                    {
                                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                        {
                                            var f1 = new FlowMessageBox("Bad Data", "Missing \"Alpha Nbr\" column");
                                            f1.CancelButtonVisible = false;
                                            f1.ShowDialog();
                                        });
                                        return;
                                    }
                                    if (gradeI == -1)
                                    {
                                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                        {
                                            var f1 = new FlowMessageBox("Bad Data", "Missing \"Grade\" column");
                                            f1.CancelButtonVisible = false;
                                            f1.ShowDialog();
                                        });
                                        return;
                                    }
                                    if (hrI == -1)
                                    {
                                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                        {
                                            var f1 = new FlowMessageBox("Bad Data", "Missing \"Home Room\" column");
                                            f1.CancelButtonVisible = false;
                                            f1.ShowDialog();
                                        });
                                        return;
                                    }
                                    if (packI == -1)
                                    {
                                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                        {
                                            var f1 = new FlowMessageBox("Bad Data", "Missing \"Package\" column");
                                            f1.CancelButtonVisible = false;
                                            f1.ShowDialog();
                                        });
                                        return;
                                    }
                                    if (emailI == -1)
                                    {
                                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                        {
                                            var f1 = new FlowMessageBox("Bad Data", "Missing \"Email\" column");
                                            f1.CancelButtonVisible = false;
                                            f1.ShowDialog();
                                        });
                                        return;
                                    }
                                    if (cellI == -1)
                                    {
                                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                        {
                                            var f1 = new FlowMessageBox("Bad Data", "Missing \"Cell Phone\" column");
                                            f1.CancelButtonVisible = false;
                                            f1.ShowDialog();
                                        });
                                        return;
                                    }
                                    if (accessI == -1)
                                    {
                                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                        {
                                            var f1 = new FlowMessageBox("Bad Data", "Missing \"Access Code\" column");
                                            f1.CancelButtonVisible = false;
                                            f1.ShowDialog();
                                        });
                                        return;
                                    }
                                }
                                else
                                {
                                    // Data rows need a first name, last name and Alpha Nbr; rows
                                    // missing any of them are skipped. A row with fewer fields
                                    // than a header index throws and ends the worker.
                                    if (!string.IsNullOrEmpty(fields[fnameI]) && !string.IsNullOrEmpty(fields[lnameI]) && !string.IsNullOrEmpty(fields[numI]))
                                    {
                                        var thisalpha = fields[numI];
                                        // Only rows whose Alpha Nbr appears as a SegmentBarcode
                                        // among the used captures are imported. Without
                                        // Capture.xml, no CSV rows become subjects. ContainsValue
                                        // scans every capture entry for each row.
                                        if (dictSeqtoBarcode.ContainsValue(thisalpha))
                                        {
                                            bool isNew = false;
                                            Subject sub = null;
                                            sub = this.FlowController.ProjectController.CurrentFlowProject.SubjectList.FirstOrDefault(s => ((s.SubjectData["Alpha_Num"].Value)).ToString() == thisalpha);
                                            if (sub == null)
                                            {
                                                sub = new Subject(this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext);
                                                isNew = true;
                                            }
                                            sub.FlowProjectGuid = this.FlowController.ProjectController.CurrentFlowProject.FlowProjectGuid;
                                            if (!sub.SubjectGuid.HasValue)
                                                sub.SubjectGuid = Guid.NewGuid();
                                            // Optional project fields are written only if the
                                            // project defines a field with that exact description.
                                            // The project names differ from the CSV headers; for
                                            // example, "Home Room" feeds "Homeroom" and "Cell
                                            // Phone" feeds "Phone".
                                            if (this.FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Alpha_Num"))
                                            {
                                                sub.SubjectData["Alpha_Num"].Value = fields[numI];
                                            }
                                            sub.SubjectData["Last Name"].Value = fields[lnameI];
                                            sub.SubjectData["First Name"].Value = fields[fnameI];
                                            if (this.FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Grade"))
                                            {
                                                // Leading zeros are stripped: "07" becomes "7", and
                                                // "00" becomes an empty string.
                                                sub.SubjectData["Grade"].Value = fields[gradeI].TrimStart(new char[] { '0' });
                                            }
                                            if (this.FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Homeroom"))
                                            {
                                                sub.SubjectData["Homeroom"].Value = fields[hrI];
                                            }
                                            if (this.FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Teacher"))
                                            {
                                                sub.SubjectData["Teacher"].Value = fields[teacherI];
                                            }
                                            if (this.FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Email"))
                                            {
                                                // An email is kept only if it contains '@' and is
                                                // longer than 5 characters.
                                                if (fields[emailI].Contains("@") && fields[emailI].Length > 5)
                                                {
                                                    sub.SubjectData["Email"].Value = fields[emailI];
                                                }
                                            }
                                            if (this.FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "Phone"))
                                            {
                                                // A phone number and an access code are kept only if
                                                // longer than 7 characters: "12345678" is kept,
                                                // "1234567" is not.
                                                if (fields[cellI].Length > 7)
                                                {
                                                    sub.SubjectData["Phone"].Value = fields[cellI];
                                                }
                                            }
                                            if (this.FlowController.ProjectController.CurrentFlowProject.ProjectSubjectFieldList.Any(psf => psf.ProjectSubjectFieldDesc == "AccessCode"))
                                            {
                                                if (fields[accessI].Length > 7)
                                                {
                                                    sub.SubjectData["AccessCode"].Value = fields[accessI];
                                                }
                                            }
                                            // Package codes are queued only for subjects with no
                                            // order, or with an order that has no packages yet.
                                            // One pair of (Alpha Nbr, code) is queued per
                                            // comma-separated code: Contents "A,B" queues (N, A)
                                            // and (N, B). The pairs are applied after images are
                                            // assigned.
                                            if (fields[packI].Length > 0)
                                            {
                                                if (sub.SubjectOrder == null || (sub.SubjectOrder != null && sub.SubjectOrder.OrderPackages.Count == 0))
                                                {

                                                    var packs = fields[packI].Split(',');
                                                    foreach (var pack in packs)
                                                    {
                                                        //Reduce Memory Load, only write the package data
                                                        BarcodePackage.Add(new KeyValuePair<string, string>(fields[numI], pack));
                                                    }
                                                }
                                            }
                                            // The first ticket code issued for an Alpha Nbr in
                                            // this run is the one image assignment will use.
                                            sub.TicketCode = TicketGenerator.GenerateTicketString(8);
                                            if (!dictbarcodetoSeq.ContainsKey(fields[numI]))
                                            {
                                                dictbarcodetoSeq.Add(fields[numI], sub.TicketCode);
                                            }
                                            this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                            {
                                                if (isNew)
                                                {
                                                    this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects.InsertOnSubmit(sub);
                                                }
                                                this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                                                sub.SaveSubjectData(true);
                                                sub.FlagForMerge = true;
                                                sub.Save();
                                                this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                                            });
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    // The subject grid view is refreshed, all subject data updated and the subject
                    // list re-initialised, all before image assignment looks subjects up in it.
                    this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                    {
                        this.FlowController.ProjectController.CurrentFlowProject.SubjectList.RefreshDataGridCollectionView();
                        this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.UpdateAllSubjectData();
                        this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubjectInited = false;
                        this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.InitSubjectList();
                        progCreateSubjects.Complete("Done Creating Subjects");
                    });
                    // Order.xml adds a (Barcode, Package) pair for every line item of every order
                    // in each segment that has a barcode. These pairs join the CSV pairs in
                    // BarcodePackage.
                    if (pathToOrderXml != null)
                    {

                        #region UNIVERSAL
                        XmlDocument orddoc = new XmlDocument();
                        orddoc.XmlResolver = null;
                        orddoc.Load(pathToOrderXml);
                        var orders = orddoc.SelectNodes("SubjectSegments/SubjectSegment");
                        foreach (XmlNode node in orders)
                        {
                            if (!string.IsNullOrEmpty(node["Barcode"].InnerText))
                            {
                                var thisKey = node["Barcode"].InnerText;
                                foreach (XmlNode node2 in node.SelectNodes("Orders/Order"))
                                {
                                    foreach (XmlNode node3 in node2.SelectNodes("LineItems/LineItem"))
                                    {
                                        var pack = node3["Package"].InnerText;
                                        BarcodePackage.Add(new KeyValuePair<string, string>(thisKey, pack));
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                    {
                        if (progAssignImages.Count == 0)
                        {
                            // The image total is the subject count, while steps happen per file in
                            // the image folder, so the count and the steps can differ.
                            progAssignImages.Count = this.FlowController.ProjectController.CurrentFlowProject.SubjectList.Count;
                        }
                    });
                    if (pathToImages != null)
                    {
                        cnt = 0;
                        var folderCount = Directory.GetFiles(pathToImages).Count();

                        // Every file in the folder steps the bar, but only names ending in "jpg"
                        // or "png" (checked without the dot) are considered.
                        foreach (var imageFile in System.IO.Directory.GetFiles(pathToImages))
                        {
                            var file = imageFile;
                            this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                            {
                                progAssignImages.Step();
                                progAssignImages.Update("Loaded " + cnt++ + "/" + folderCount);
                            });

                            if (file.ToLower().EndsWith("jpg") || file.ToLower().EndsWith("png"))
                            {
                                var fna = Path.GetFileNameWithoutExtension(file);
                                var thisalpha = "";
                                // The file name without extension is looked up as a Uniquekey.
                                // Failing that, all trailing 'C' characters are trimmed. On a hit,
                                // the file is combined with its partner, named with "M" in place
                                // of the trimmed suffix, into a temp file of the same name, which
                                // is assigned instead. Example: "0012C.jpg" and "0012M.jpg" become
                                // a temp "0012C.jpg" for key "0012". An M file alone matches only
                                // if its whole name is a key.
                                if (dictSeqtoBarcode.ContainsKey(fna))
                                {
                                    thisalpha = dictSeqtoBarcode[fna];
                                }
                                else
                                {
                                    if (dictSeqtoBarcode.ContainsKey(fna.TrimEnd(new char[] { 'C' })))
                                    {
                                        thisalpha = dictSeqtoBarcode[fna.TrimEnd(new char[] { 'C' })];
                                        //Take the C and M file and create a new comped file
                                        var mergedFilePath = Path.Combine(FlowContext.FlowTempDirPath, Path.GetFileName(file));
                                        var cpmFile = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file).TrimEnd(new char[] { 'C' }) + "M" + Path.GetExtension(file));

                                        this.FlowController.CaptureController.HotfolderController.CombineMultipleFilesIntoSingleFile(file, cpmFile, mergedFilePath);
                                        file = mergedFilePath;
                                    }
                                }
                                // Goes from barcode to the ticket code issued this run, then to
                                // the subject with exactly that ticket code, compared
                                // case-sensitively. Images whose barcode got no code in this run
                                // are not assigned.
                                if (!String.IsNullOrEmpty(thisalpha))
                                {
                                    string imageTicketCode = null;
                                    if (dictbarcodetoSeq.ContainsKey(thisalpha))
                                    {
                                        imageTicketCode = dictbarcodetoSeq[thisalpha];
                                    }

                                    Subject targetSubject = this.FlowController.ProjectController.CurrentFlowProject.SubjectList.FirstOrDefault(s => s.TicketCode == imageTicketCode);
                                    if (targetSubject != null)
                                    {
                                        this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                        {
                                            // Unlike the scan-log path, assignment goes through
                                            // ProjectController.AssignImage with the subject
                                            // object itself.
                                            this.FlowController.ProjectController.AssignImage(targetSubject, file);
                                        });
                                    }

                                }
                            }
                        }
                    }

                    this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                    {
                        progAssignImages.Complete("Done Assigning Images");
                        if (progAssignPackages.Count == 0)
                        {
                            progAssignPackages.Count = BarcodePackage.Count;
                        }
                    });
                    cnt = 0;
                    // For every subject with assigned images, each queued pair whose key equals
                    // the subject's Alpha_Num is applied. Nothing happens without a catalog or
                    // queued pairs.
                    foreach (var targetSubject in this.FlowController.ProjectController.CurrentFlowProject.SubjectList)
                    {
                        if (this.FlowController.ProjectController.CurrentFlowProject.FlowCatalog != null)
                        {
                            if (BarcodePackage != null && BarcodePackage.Count > 0)
                            {
                                if (targetSubject != null)
                                {
                                    if (targetSubject.HasAssignedImages)
                                    {
                                        var subAlpha = ((targetSubject.SubjectData["Alpha_Num"].Value)).ToString();
                                        foreach (var kvp in BarcodePackage.Where(bp => bp.Key == subAlpha))
                                        {
                                            this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                            {
                                                // The bar steps once per matching pair, skipped
                                                // codes included.
                                                progAssignPackages.Step();
                                                progAssignPackages.Update("Loaded " + cnt++ + "/" + progAssignPackages.Count);
                                            });
                                            // Codes "x" (any case) and codes longer than one
                                            // character are skipped. "a", "b" or "c" use the
                                            // catalog package with that Map, and any other single
                                            // character uses the package mapped "d": "B" gives
                                            // package "b", "Q" gives "d". An empty code passes
                                            // this test but matches neither branch below.
                                            if (kvp.Value.ToLower() != "x" && kvp.Value.Length <= 1)
                                            {
                                                this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                                                {
                                                    if (kvp.Value.ToLower() == "a" || kvp.Value.ToLower() == "b" || kvp.Value.ToLower() == "c")
                                                    {
                                                        var pack = this.FlowController.ProjectController.CurrentFlowProject.FlowCatalog.ProductPackages.FirstOrDefault(ppk => ppk.Map.ToLower() == kvp.Value.ToLower());
                                                        if (pack != null)
                                                        {
                                                            this.FlowController.CaptureController.OrderEntryController.AddOrderPackage(pack, targetSubject);
                                                        }
                                                    }
                                                    else if (kvp.Value.Length == 1)
                                                    {
                                                        var pack = this.FlowController.ProjectController.CurrentFlowProject.FlowCatalog.ProductPackages.FirstOrDefault(ppk => ppk.Map.ToLower() == "d");
                                                        if (pack != null)
                                                        {
                                                            this.FlowController.CaptureController.OrderEntryController.AddOrderPackage(pack, targetSubject);
                                                        }
                                                    }
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    this.FlowController.ProjectController.CurrentFlowProject.MainDispatcher.Invoke(() =>
                    {
                        progAssignPackages.Complete("Done Assigning Packages");
                    });
                }
            };
            // Reports failure with the logged exception, or success, including after an early
            // return such as declining both questions.
            bwImageImporter.RunWorkerCompleted += (o, args) =>
            {
                if (args.Error != null)
                {
                    logger.ErrorException("Exception occurred", args.Error);
                    prog.Complete("Error Importing Images");
                }
                else
                {
                    prog.Complete("Done Importing Images");
                }
            };
            bwImageImporter.RunWorkerAsync();
          
          
            
        }

        private void btnImportNow_Click(object sender, RoutedEventArgs e)
        {
            DoImageImport();
        }

        /// <summary>
        /// Opens the clicked thumbnail in a ShowAnImage dialog. The sender's DataContext must be an
        /// OpticonObject from the preview list.
        /// </summary>
        private void orderImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var img = sender as Image;
            var s = img.DataContext as OpticonObject;
            ShowAnImage showImg = new ShowAnImage(s.ThumbNail);
            showImg.ShowDialog();
        }

        /// <summary>
        /// Same behaviour as btnCancel_Click, for the second cancel button.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel button on login box");
            CancelClicked = true;
            this.DialogResult = false;
        }

        /// <summary>
        /// Folder picker for the metadata import. It shares LastBrowsedFolder with the scan-log
        /// picker, so each picker opens where the other last left off.
        /// </summary>
        private void btnBrowseImportMetadata_Click(object sender, RoutedEventArgs e)
        {
            var selectedFolder = DialogUtility.SelectFolder(FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder, "Select Export Directory");
            if (selectedFolder != null)
            {
                txtImportPathMetadata.Text = selectedFolder;
                FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = selectedFolder;
            }

        }

        /// <summary>
        /// Starts the metadata or lab import for the folder in txtImportPathMetadata; it needs no
        /// preview first.
        /// </summary>
        private void btnImportMetadataNow_Click(object sender, RoutedEventArgs e)
        {
            DoImageMetadataImport();
        }
    }
}
