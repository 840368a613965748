using System;
using System.Collections.Generic;
using System.Linq;
using Flow.View.Capture;
using Flow.View.Edit;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.LinqModel.DataContext.FlowMaster;
using Flow.Schema;
using Flow.View;
using Flow.View.Dialogs;
using System.Windows.Input;
using System.Windows;
using System.IO;
using System.Windows.Shell;
using System.ComponentModel;
using NLog;
using StructureMap;
using Flow.Lib;
using System.IO.Compression;

namespace Flow.Controller
{
    /// <summary>
    /// Turns one key event at a time into barcode commands. barPrefix collects a dotted prefix such
    /// as .pkg. or .f12., and once it is complete every later key goes into barContentRaw until
    /// Return runs the matching action.
    /// </summary>
    public class ScanController
    {
        public FlowController FlowController { get; set; }

        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        private string barPrefix = ""; // for example, '.bar.' or '.pkg.' - used when looking for true barcode scans ( 1.f5 or .bkg.andy.)
        private string barContentRaw = ""; // for example, 'andy' if scanning .bkg.andy

        private string barContent
        {
            get { return barContentRaw.ToLower(); }
        }


        private string lastKey = "";
        /// <summary>
        /// Returns true when the key belongs to a scan and should not reach the focused control.
        /// specialBarCodeHandled is cleared first so the result from an earlier Return does not
        /// carry over to this key.
        /// </summary>
        public Boolean addKeyStroke(Key key) {
            FlowController.ProjectController.specialBarCodeHandled = false;
            string strKey = key.ToString().ToLower();
            string strActualKey = key.ToString();

            // The shift flag only lasts for the key right after a LeftShift. A RightShift is
            // ignored here but does not uppercase the next key.
            if (lastKey == Key.LeftShift.ToString()) {
                strActualKey = strActualKey.ToUpper();
            }
            lastKey = key.ToString();

            if (strKey.Contains(Key.LeftShift.ToString().ToLower()) ||
                strKey.Contains(Key.RightShift.ToString().ToLower())) {
                return false; // Ignore the shift key
            }

            if (strKey.Contains(Key.OemPeriod.ToString().ToLower())) {
                strKey = ".";
                strActualKey = ".";
            }

            if (strKey.Contains(Key.OemMinus.ToString().ToLower())) {
                strKey = "-";
                strActualKey = "-";
            }
           
            // Digit keys come in as "D0".."D9", so "d5" becomes "5". Any other two-letter key name
            // starting with d would be cut the same way.
            if (strKey.Length == 2 && strKey.StartsWith("d")) { // no one cares about numeric visual keyboard keys
                strKey = strKey.Substring(1);
                strActualKey = strActualKey.Substring(1);
            }

            // Drops a prefix that is complete (it starts and ends with a period) but is not a
            // known command and is not of the .fN. or .fNN. form. For example, ".xy." is 4 long
            // and gets cleared here.
            if (barPrefix.Length == 3 || barPrefix.Length == 4 || barPrefix.Length == 5) { // length of prefix must be 3 for barcode prefix, 4 or 5 length of prefix for our special edit barcode - .f1. 
                if (barPrefix.EndsWith(".") && barPrefix.StartsWith(".")) { 
                    // for example, .sasdf.df - not a valid prefix .bar. / .pkg. / .sub.
                    if ((
                        !new List<String>(new string[] { ".bar.", ".pkg.", ".sub.", ".nst.", ".pko.", ".bkg.", ".s." }).Contains(barPrefix)   //  did NOT start with known prefixes..
                        && (
                            ((barPrefix.Length < 4 || !barPrefix.Substring(barPrefix.Length - 4).StartsWith(".f"))  // nor with \.f1.
                            && (
                                barPrefix.Length < 5 || !barPrefix.Substring(barPrefix.Length - 5).StartsWith(".f"))) // nor with \.f12. 
                                    || !barPrefix.EndsWith("."))))
                    {
                        barPrefix = "";
                        barContentRaw = "";
                        return false; // We didnt meet any of the prefix requirements
                    }
                }
            }

            // user just typed the "RETURN" key
            if (strKey == Key.Return.ToString().ToLower()) {
                // EndsWith is used, so a prefix is matched by its ending. Each handler except .f
                // resets barPrefix and barContentRaw on its normal path, so the next scan starts
                // empty.
                if (barPrefix.EndsWith(".bar.") || barPrefix.EndsWith(".pkg.")) {
                    barcodeAddPackage();
                    barPrefix = "";
                    barContentRaw = "";
                    FlowController.ProjectController.specialBarCodeHandled = true; // we did handle the barcode scan, so we need to say that to the view (for example tell selling portal not to submit form)
                } 
                else if (barPrefix.EndsWith(".sub.")) {
                    barcodeSearchSubject();
                    FlowController.ProjectController.specialBarCodeHandled = true; // we did handle the barcode scan, so we need to say that to the view (for example tell selling portal not to submit form)
                    if (FlowController.ProjectController.CurrentFlowProject.GetEventTriggerSetting(
                        FlowEventTriggers.TriggerType.OnSearchSubjectId)) {
                        FlowController.CaptureController.DisplayOrderEntry(false);
                    }
                }
                else if (barPrefix.EndsWith(".nst.")) {
                    subjectTicketScanned();
                    FlowController.ProjectController.specialBarCodeHandled = true; // we did handle the barcode scan, so we need to say that to the view (for example tell selling portal not to submit form)
                    barPrefix = "";
                }
                else if (barPrefix.EndsWith(".s.")) {
                    subjectTicketScanned();
                    FlowController.ProjectController.specialBarCodeHandled = true; // we did handle the barcode scan, so we need to say that to the view (for example tell selling portal not to submit form)
                    barPrefix = "";
                }
                else if (barPrefix.EndsWith(".pko.")) {
                    barcodeAddCatalogOption();
                    FlowController.ProjectController.specialBarCodeHandled = true; // we did handle the barcode scan, so we need to say that to the view (for example tell selling portal not to submit form)
                }
                else if (barPrefix.EndsWith(".bkg.")) {
                    barcodeAddBackground();
                    FlowController.ProjectController.specialBarCodeHandled = true; // we did handle the barcode scan, so we need to say that to the view (for example tell selling portal not to submit form)
                }
                else if ((barPrefix.Length >= 4 && barPrefix.Substring(barPrefix.Length - 4).StartsWith(".f")) || 
                    (barPrefix.Length >= 5 && barPrefix.Substring(barPrefix.Length - 5).StartsWith(".f"))) {
                    if (barPrefix.EndsWith(".")) {
                        string strVal = barPrefix.Trim('.').Trim('f');
                        int intVal = -1;
                        if (Int32.TryParse(strVal, out intVal)) {
                            barcodeCustomScan(intVal);
                        }
                        else {
                            new FlowMessageBox("Invalid Barcode", "The barcode you scanned was invalid") { CancelButtonVisible = false }.ShowDialog();
                        }
                        FlowController.ProjectController.specialBarCodeHandled = true; // we did handle the barcode scan, so we need to say that to the view (for example tell selling portal not to submit form)
                    }
                }
            }

            // While the prefix is complete, each key is added to the content, and focus moves to
            // the search box so the scanned text does not land in whatever control had focus.
            // Return also gets here after it is handled, which adds the key name to the content
            // that was just cleared.
            if (barPrefix.Length == 3 || barPrefix.Length == 4 || barPrefix.Length == 5) { // length of prefix must be 3 (or 4 or 5) for barcode prefix .bar. / .pkg. / .sub.  / .pko.
                if (barPrefix.EndsWith(".")) { // prefix must end with period (either .pkg. or .bar. or .sub. or .pko.)   
                    barContentRaw += strActualKey; // so add it to end of barContent incase they are actually scanning value into a 'watermark' field.
                    if (FlowController.CaptureController != null)
                        FlowController.CaptureController.SetSearchFocus();
                    if (FlowController.EditController != null)
                        FlowController.EditController.SetFocus();
                    return true;
                }
            }

            // Builds up the prefix one key at a time while it is still a start of some known
            // prefix. ".f" is listed bare so that the digits in .f5. and .f12. are also accepted.
            if (strKey == "." || barPrefix.StartsWith(".")) { // starting a possible barcode prefix (like .bar. .pkg. .sub. .pko. .f5. .bkg.)
                barPrefix = barPrefix + strKey; // so add period to prefix, so we know we maybe on barcode prefix
                if (!(from s in new List<String>(new string[] { ".bar.", ".pkg.", ".sub.", ".nst.", ".pko.", ".f", ".bkg.", ".s." }) where s.StartsWith(barPrefix) select s).Any()) { // not within any barcode prefix (and are not scanning a value like \.f5\...)
                    if (!(barPrefix.Length > 2 && barPrefix.StartsWith(".f") && 
                        (barPrefix.EndsWith("0") || barPrefix.EndsWith("1") || barPrefix.EndsWith("2") || barPrefix.EndsWith("3") ||
                        barPrefix.EndsWith("4") || barPrefix.EndsWith("5") || barPrefix.EndsWith("6") || barPrefix.EndsWith("7") ||
                        barPrefix.EndsWith("8") || barPrefix.EndsWith("9") || barPrefix.EndsWith(".")))) {
                        barPrefix = "";
                        barContentRaw = "";
                        // A period that breaks the current prefix is kept as the first character
                        // of a new one, so "..pkg." still works.
                        if (strKey == ".") {
                            barPrefix = barPrefix + strKey; // start a new barcode prefix
                        }
                    }
                }
            }
            else {
                barPrefix = ""; // Reset prefix since they are not scanning
            }

            // Five is the longest prefix, for example ".f12.". Anything longer can't match, so
            // both buffers are cleared.
            if (barPrefix.Length > 5) { // more than \.f12.  so reset barPrefix
                barPrefix = "";
                barContentRaw = "";
            }

            return FlowController.ProjectController.specialBarCodeHandled;
        }

        /// <summary>
        ///  user scanned a barcode like \.f5.\Paid
        ///  - custom scan is used for custom watermark values (aka custom labels) that changes - like location, date, etc
        /// </summary>
        private void barcodeCustomScan(int fieldIndex) {
            if (barContentRaw.ToUpper() == "SHORTDATE") {
                barContentRaw = DateTime.Now.ToShortDateString();
            }

            Subject s = FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem;
            s.SubjectData[fieldIndex].Value = barContentRaw;
            s.Save();
            NotificationProgressInfo notification = new NotificationProgressInfo("Adding Package", "Adding Custom Value ...");
            IShowsNotificationProgress npService = ObjectFactory.GetInstance<IShowsNotificationProgress>();
            notification.NotificationProgress = npService;

            npService.ShowNotification(notification);
            notification.Complete("Finished Adding Custom Value: " + barContentRaw + " TO " + s.SubjectData[fieldIndex].Field);

            barPrefix = ""; // reset
            barContentRaw = "";
        }

         /// <summary>
        ///  subject ticket scanned
        /// </summary>
        private void subjectTicketScanned() {

            // hide search results panel if we were searching for subject names
            if (FlowController.CaptureController != null)
                FlowController.CaptureController.CaptureDockPanel.SubjectRecordPanel.SearchResultsPanel.Visibility = Visibility.Collapsed;

            // The filter is cleared first so the ticket lookup below covers every subject, not
            // only the ones currently shown.
            FlowController.ProjectController.CurrentFlowProject.SubjectList.ClearFilter();  // this could cause us to not find subject

            // search for subject
            if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.WarnNoImagesAssignedToCurrentSubject
                && FlowController.ProjectController.CurrentFlowProject != null && FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.SubjectImages.Count == 0) {
                // If the user picks Cancel, the scan is thrown away and the current subject stays
                // selected.
                if (new FlowMessageBox("Warning", "You did not assign any images to the current subject.\n\nDo you want to process this scan and go to the next subject?\n\n(Click Cancel to stay on previous subject.)").ShowDialog() == false) {
                    barPrefix = "";
                    barContentRaw = "";
                    if (FlowController.CaptureController != null) {
                        FlowController.CaptureController.SubjectRecordController.SetSearchString(String.Empty);
                    }
                    return;
                }
            }
            
            // Scans are compared in uppercase, so the same ticket scanned in a different case
            // still counts as a repeat. A scan is recorded only after the user agrees to process
            // it.
            if (FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.WarnSecondScan) {
                string s = barContent.ToUpper();
                if (FlowController.ProjectController.BarcodeScans.Contains(s)) {
                    if (new FlowMessageBox("Warning", "The barcode you just scanned has already been scanned before.\n\nDo you want to process this scan?").ShowDialog() == false) {
                        barPrefix = "";
                        barContentRaw = "";
                        if (FlowController.CaptureController != null) {
                            FlowController.CaptureController.SubjectRecordController.SetSearchString(String.Empty);
                        }
                        return;
                    }
                }
                FlowController.ProjectController.BarcodeScans.Add(s);
            }

            if (FlowController.ProjectController.CurrentFlowProject.GetEventTriggerSetting(FlowEventTriggers.TriggerType.OnScanSubjectId)
                && FlowController.CaptureController != null) {
                FlowController.CaptureController.HotFolderAutoAssignRequest();
            }

            if (FlowController.CaptureController != null && FlowController.CaptureController.CaptureDockPanel.chkAutoClearHotfolder.IsChecked == true) {
                // we do this after the auto assign request incase something goes wrong with auto assignment
                FlowController.CaptureController.ArchiveHotFolder();
            }

            // clear out the subject search box if still enabled
            if (FlowController.CaptureController != null) {
                FlowController.CaptureController.SubjectRecordController.SetSearchString(String.Empty);
            }

            if (FlowController.EditController != null) {
                FlowController.EditController.SetSearchString(String.Empty);
            }

            if (barContent.Length == 8 || barContent.Length == 11) {
                string tktCode = barContent.ToUpper();
                int iSubjectId = 0;

                // There is no break, so if several subjects share a ticket the last match wins. A
                // SubjectID of 0 counts as not found.
                foreach (Subject s in FlowController.ProjectController.CurrentFlowProject.SubjectList) {
                    if (s.TicketCode.ToUpper() == tktCode) {
                        iSubjectId = s.SubjectID;
                    }
                }
                // if we found the customer, then search for them, else create new one since we are in capture
                if (iSubjectId > 0) {
                    barcodeSearchSubject(iSubjectId);
                }
                else {
                    Subject newSubject = new Subject(FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext);
                    newSubject.FlowProjectGuid = FlowController.ProjectController.CurrentFlowProject.FlowProjectGuid;
                    if (newSubject.SubjectGuid == null) {
                        newSubject.SubjectGuid = Guid.NewGuid();
                    }

                    // Required fields get placeholder values before the subject is saved.
                    foreach (SubjectDatum sd in newSubject.SubjectData) {
                        if (sd.IsRequiredField == true) {
                            if (sd.FieldType == typeof(System.String))
                                sd.Value = "No Data";
                            if (sd.FieldType == typeof(System.Int32))
                                sd.Value = 0;
                        }
                    }
                    newSubject.TicketCode = tktCode;
                    // The subject is submitted first so it has its SubjectID before
                    // barcodeSearchSubject looks it up by that ID.
                    FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.Subjects.InsertOnSubmit(newSubject);
                    newSubject.Save();
                    FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                    barcodeSearchSubject(newSubject.SubjectID);

                    if (FlowController.ProjectController.CurrentFlowProject.GetEventTriggerSetting(FlowEventTriggers.TriggerType.OnNewSubject)) {
                        if (FlowController.CaptureController != null) {
                            FlowController.CaptureController.SubjectRecordController.EnableEditSubjectMode();
                        }

                        // When OnNewSubject is on, FirstName and LastName keep "No Data" and other
                        // required text fields are emptied, so the user can fill them in through
                        // edit mode.
                        foreach (SubjectDatum sd in newSubject.SubjectData) {
                            if (sd.IsRequiredField == true) {

                                if(sd.IsRequiredField == true && (sd.FieldDesc == "FirstName" || sd.FieldDesc == "LastName")) { 
                                        if (sd.FieldType == typeof(System.String))
                                            sd.Value = "No Data";
                                } 

                                else if (sd.IsRequiredField == true && sd.FieldType == typeof(System.String))
                                {
                                    sd.Value = "";
                                }

                                if (sd.FieldType == typeof(System.Int32))
                                    sd.Value = 0;
                            }
                        }
                    }
                }

                if (FlowController.CaptureController != null && FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.NewTicketScanAction == "Show Order Entry") {
                    FlowController.CaptureController.DisplayOrderEntry();
                } else if (FlowController.CaptureController != null && FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Capture.NewTicketScanAction == "Show Selected Image") {
                    FlowController.CaptureController.DisplaySelectedImage();
                }
            }

            barPrefix = "";
            barContentRaw = "";

            if (FlowController.ProjectController.CurrentFlowProject.GetEventTriggerSetting(FlowEventTriggers.TriggerType.OnScanSubjectIdShowOrderEntry)
                    && FlowController.CaptureController != null) {
                FlowController.CaptureController.DisplayOrderEntry();
            }
        }

        /// <summary>
        /// Search Subject by SubjectId (Based on Barcode)
        /// </summary>
        private void barcodeSearchSubject() {
            // Content that is not a whole number is looked up as 0, which matches no subject.
            int subjectId;
            Int32.TryParse(barContent, out subjectId);
            barcodeSearchSubject(subjectId);
        }
        private void barcodeSearchSubject(int subjectId) {
            if (FlowController.CaptureController != null) {
                FlowController.CaptureController.SubjectRecordController.SetSearchString(String.Empty);
            }
            if (FlowController.EditController != null) {
                FlowController.EditController.SetSearchString(String.Empty);
            }
            

            if (barContent.Length > 0) {
                var query = from s in FlowController.ProjectController.CurrentFlowProject.SubjectList
                            where s.SubjectID == subjectId
                            select s;
                // FirstOrDefault gives null when no subject in the list has this ID.
                Subject found = query.FirstOrDefault<Subject>();
                if (found != null) {
                    FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem = found;
                }
                else {
                    new FlowMessageBox("Subject Not Found", "No subject with the scanned ID was found in this project.") { CancelButtonVisible = false }.ShowDialog();
                }
            }
            barPrefix = "";
            barContentRaw = "";
        }

        private void barcodeAddBackground() {
            if (FlowController.CaptureController == null) { // Must be in capture to do this
                return;
            }
            FlowController.CaptureController.SubjectRecordController.SetSearchString(String.Empty);

            if (barContent.Length > 0) {
                if (FlowController.ProjectController.CurrentFlowProject.FlowCatalog == null) {
                    new FlowMessageBox("No Catalog Assigned", "There is no catalog assigned to this project.\n To assign a catalog open up order entry by pressing F8") { CancelButtonVisible = false }.ShowDialog();
                    return;
                }

                // Looks for a background whose display name matches, ignoring case. The background
                // is applied to the order package with the highest OrderPackageID in the project,
                // which may not belong to the current subject.
                foreach (GreenScreenBackground b in FlowController.ProjectController.CurrentFlowProject.FlowMasterDataContext.GreenScreenBackgrounds) {
                    if (b.DisplayName.ToLower() == barContent) {
                        // If the image file is missing, nothing is changed and a message is shown.
                        if (File.Exists(b.FullPath)) {
                            OrderPackage op = FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.OrderPackages
                                .OrderBy(a => a.OrderPackageID).ToList().LastOrDefault();

                            if (op != null) {
                                NotificationProgressInfo notification = new NotificationProgressInfo("Adding Background", "Adding Background: " + b.FileName + " ... to " + op.SubjectOrder.Subject.TicketCode + " " + op.ProductPackageDesc);
                                IShowsNotificationProgress npService = ObjectFactory.GetInstance<IShowsNotificationProgress>();
                                notification.NotificationProgress = npService;

                                npService.ShowNotification(notification);

                                foreach(OrderProduct p in op.OrderProducts) {
                                    p.GreenScreenBackgroundObject = b;
                                    p.GreenScreenBackground = b.FullPath;
                                    p.GreenScreenBackgroundObjectChanged();
                                }
 
                                logger.Info("Finished Adding Backgournd: " + b.FileName + " ... to " + op.SubjectOrder.Subject.TicketCode + " " + op.ProductPackageDesc);
                                op.DefaultBackgroundChanged();

                                notification.Complete("Finished Adding Backgournd: " + b.FileName + " ... to " + op.SubjectOrder.Subject.TicketCode + " " + op.ProductPackageDesc);
                            }

                        }
                        else {
                            new FlowMessageBox("No Background", "Unable to locate backgound: " + b.FileName) { CancelButtonVisible = false }.ShowDialog();
                        }
                    }
                }
            }
            barPrefix = "";
            barContentRaw = "";
        }

        private void barcodeAddPackage() {
            if (FlowController.CaptureController == null) { // Must be in capture to do this
                return;
            }
            FlowController.CaptureController.SubjectRecordController.SetSearchString(String.Empty);

            if (barContent.Length > 0) {
                if (FlowController.ProjectController.CurrentFlowProject.FlowCatalog == null) {
                    new FlowMessageBox("No Catalog Assigned", "There is no catalog assigned to this project.\n To assign a catalog open up order entry by pressing F8") { CancelButtonVisible = false }.ShowDialog();
                    return;
                }

                foreach (ProductPackage productPackage in FlowController.ProjectController.CurrentFlowProject.FlowCatalog.ProductPackages) {
                    // Catalog packages are matched by Map, ignoring case. Every package that
                    // matches is added.
                    if (productPackage.Map.ToLower() == barContent) {
                        // A package is added only if the subject has images, unless
                        // AllowPackagesWithNoImage is set.
                        if ((FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.HasAssignedImages) ||
                            FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AllowPackagesWithNoImage) {
                            NotificationProgressInfo notification = new NotificationProgressInfo("Adding Package", "Adding Package: " + productPackage.ProductPackageDesc + " ...");
                            IShowsNotificationProgress npService = ObjectFactory.GetInstance<IShowsNotificationProgress>();
                            notification.NotificationProgress = npService;
                           
                            npService.ShowNotification(notification);

                            Subject currentSubject = FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem;
                            currentSubject.AddOrderPackage(productPackage, false);
                            currentSubject.ForcePropertyChange("PackageSummary");

                            notification.Complete("Finished Adding Package: " + productPackage.ProductPackageDesc);
                        }
                        else {
                            new FlowMessageBox("No Subject Images", "You must first assign an image to a subject before you assign a package") { CancelButtonVisible = false }.ShowDialog();
                        }
                    }
                }
            }
            barPrefix = "";
            barContentRaw = "";
        }

        private void barcodeAddCatalogOption() {
            if (FlowController.CaptureController == null) { // Must be in capture to do this
                return;
            }
            FlowController.CaptureController.SubjectRecordController.SetSearchString(String.Empty);

            if (barContent.Length > 0) {
                if (FlowController.ProjectController.CurrentFlowProject.FlowCatalog == null) {
                    new FlowMessageBox("No Catalog Assigned", "There is no catalog assigned to this project.\n To assign a catalog open up order entry by pressing F8") { CancelButtonVisible = false }.ShowDialog();
                    return;
                }

                foreach (FlowCatalogOption catalogOption in FlowController.ProjectController.CurrentFlowProject.FlowCatalog.FlowCatalogOptions) {
                    if (catalogOption.Map.ToLower() == barContent) {
                        if ((FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem.HasAssignedImages) ||
                            FlowController.ProjectController.FlowMasterDataContext.PreferenceManager.Application.AllowPackagesWithNoImage) {
                            NotificationProgressInfo notification = new NotificationProgressInfo("Adding Catalog Option", "Adding Catalog Option: " + catalogOption.NordaTiaCatalogOption.Label + " ...");
                            IShowsNotificationProgress npService = ObjectFactory.GetInstance<IShowsNotificationProgress>();
                            notification.NotificationProgress = npService;
                            npService.ShowNotification(notification);

                            Subject currentSubject = FlowController.ProjectController.CurrentFlowProject.SubjectList.CurrentItem;
                            // In a PUD configuration the option goes through order entry instead
                            // of directly onto the subject.
                            if (FlowController.ProjectController.FlowMasterDataContext.IsPUDConfiguration)
                            {
                                FlowController.CaptureController.OrderEntryController.AddCatalogOption(catalogOption);
                            }
                            else
                            {
                                currentSubject.AddCatalogOption(catalogOption);
                            }
                            
                            currentSubject.ForcePropertyChange("PackageSummary");

                            notification.Complete("Finished Adding Catalog Option: " + catalogOption.NordaTiaCatalogOption.Label);
                        }
                        else {
                            new FlowMessageBox("No Subject Images", "You must first assign an image to a subject before you assign a package") { CancelButtonVisible = false }.ShowDialog();
                        }
                    }
                }
            }
            barPrefix = "";
            barContentRaw = "";
        }
    }
}
