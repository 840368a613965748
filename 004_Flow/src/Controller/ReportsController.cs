/*
 * Runs the reports dock panel: Main binds the panel to the current project and subscribes to its
 * combo boxes, buttons, print, PDF and CSV events and to project switches. Each output handler
 * picks a path by the selected report name: "Catalog Packages" and "Lab Billing Report" go to
 * CustomReports when the project has a catalog. Other names set each subject's product order, load
 * data through ReportDataDefinitions and build a FlowReport, with up to five attempts. Preview
 * keeps its document in thisDoc, which print and CSV export require and a project switch clears.
 * Exported files are named "report title - project name".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using C1.C1Preview;
using C1.C1Report;
using Flow.Controller.Reports;
using Flow.Schema.Reports;
using Flow.View.Dialogs;
using Flow.View.Reports;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Flow.Controller
{
    public class ReportsController
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #region Properties
        protected FlowController FlowController { get; set; }
        protected ReportsDockPanel ReportsDockPanel { get; set; }
        /// <summary>
        /// Document of the last preview, shared between handlers. Preview and the PDF handler's
        /// custom-report branch set it, a project switch sets it to null, and print and CSV export
        /// stop with a message while it is null.
        /// </summary>
        public C1PrintDocument thisDoc { get; set; }

        /// <summary>
        /// Reads the panel's DataContext with an as cast, so it yields null if that context is not
        /// a FlowProject. Main and the project-change handler both set it from
        /// ProjectController.CurrentFlowProject, so it normally refers to the same project as
        /// thisProj in the handlers.
        /// </summary>
        Flow.Schema.LinqModel.DataContext.FlowProject CurrentFlowProject
        {
            get
            {
                return ReportsDockPanel.DataContext as Schema.LinqModel.DataContext.FlowProject;
            }
        }
        #endregion Properties

        #region Constructors
        #endregion Constructors

        #region Main()

        /// <summary>
        /// Must run once before any handler can fire, because it stores the controller and panel
        /// that every handler uses. Calling it again would attach each handler a second time.
        /// </summary>
        internal void Main(FlowController flowController, ReportsDockPanel pnl)
        {
            FlowController = flowController;
            ReportsDockPanel = pnl;

            // Bound before any event is wired, so the CurrentFlowProject property above is usable
            // as soon as a handler runs.
            ReportsDockPanel.DataContext = FlowController.ProjectController.CurrentFlowProject;

            ReportsDockPanel.ReportComboBox.SelectionChanged += new SelectionChangedEventHandler(ReportComboBox_SelectionChanged);
            ReportsDockPanel.ReportViewComboBox.SelectionChanged += new SelectionChangedEventHandler(ReportViewComboBox_SelectionChanged);

            ReportsDockPanel.SaveViewAsButton.Click += new System.Windows.RoutedEventHandler(SaveViewAsButton_Click);
            ReportsDockPanel.ConfirmSaveReportViewButton.Click += new System.Windows.RoutedEventHandler(ConfirmSaveReportViewButton_Click);
            ReportsDockPanel.CancelSaveReportViewButton.Click += new System.Windows.RoutedEventHandler(CancelSaveReportViewButton_Click);
            ReportsDockPanel.ReportPreviewButton.Click += new System.Windows.RoutedEventHandler(ReportPreviewButton_Click);
            ReportsDockPanel.ReportExportButton.Click += new System.Windows.RoutedEventHandler(ReportExportButton_Click);

            // Set after the selection handlers are attached, so a resulting selection change also
            // collapses the save-view panel.
            ReportsDockPanel.ReportViewComboBox.SelectedIndex = 0;

            // Lets this controller react to project switches; see
            // ProjectController_PropertyChanged.
            FlowController.ProjectController.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ProjectController_PropertyChanged);

            ReportsDockPanel.PrintButtonInvoked += ReportsDockPanel_PrintButtonInvoked;
            ReportsDockPanel.PdfButtonInvoked += ReportsDockPanel_PdfButtonInvoked;
            ReportsDockPanel.CsvButtonInvoked += ReportsDockPanel_CsvButtonInvoked;

            // The configured default report is written straight onto the current project's
            // SelectedReportName, so a project must be loaded whenever a default is set. An empty
            // or null setting leaves the selection untouched.
            if (!string.IsNullOrEmpty(FlowController.ProjectController.CustomSettings.DefaultReport))
            {
                var defRep = FlowController.ProjectController.CustomSettings.DefaultReport;
                FlowController.ProjectController.CurrentFlowProject.SelectedReportName = defRep;
            }
        }



        #endregion

        #region Event Handlers
        /// <summary>
        /// Prints the stored preview document through its own print dialog. With no preview yet,
        /// the user is told to preview first and nothing is printed.
        /// </summary>
        private void ReportsDockPanel_PrintButtonInvoked(object sender, object e)
        {
            if (thisDoc == null)
            {
                var w = new FlowMessageBox("Print", "Preview your report before you try and print it")
                {
                    CancelButtonVisible = false,
                };

                w.ShowDialog();
                return;
            }
            thisDoc.PrintDialog();
        }

        /// <summary>
        /// On a project switch the old preview is cleared and the panel is rebound. thisDoc is
        /// cleared as well, so print and CSV need a new preview first.
        /// </summary>
        private void ProjectController_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property name is matched as a literal string, so renaming that property in
            // ProjectController would silently stop this reset.
            if (e.PropertyName == "CurrentFlowProject")
            {
                thisDoc = null;
                ReportsDockPanel.ReportDocumentViewer.Document = null;
                ReportsDockPanel.DataContext = FlowController.ProjectController.CurrentFlowProject;
                // Returning to the first view mirrors Main, so a newly loaded project starts on
                // the same view entry.
                ReportsDockPanel.ReportViewComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Any report change hides the save-view panel and returns to view index 0, the entry that
        /// ConfirmSaveReportViewButton_Click treats as a new, unsaved view.
        /// </summary>
        private void ReportComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReportsDockPanel.SaveViewDockPanel.Visibility = System.Windows.Visibility.Collapsed;
            ReportsDockPanel.ReportViewComboBox.SelectedIndex = 0;
        }

        private void ReportViewComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReportsDockPanel.SaveViewDockPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Only shows the naming panel. The save itself happens in
        /// ConfirmSaveReportViewButton_Click, and cancel or any combo selection change hides the
        /// panel again.
        /// </summary>
        private void SaveViewAsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            logger.Info("Save View As button clicked");
            ReportsDockPanel.SaveViewDockPanel.Visibility = System.Windows.Visibility.Visible;
            ReportsDockPanel.ReportViewNameTextBox.Focus();
        }

        private void ConfirmSaveReportViewButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            logger.Info("Confirm Save Report View button clicked");
            // On index 0 the selected view is saved as a new entry and the selection moves to the
            // last combo item, e.g. index 4 in a list of five. On any other index, SaveReportViews
            // is called on the project instead.
            if (ReportsDockPanel.ReportViewComboBox.SelectedIndex == 0)
            {
                CurrentFlowProject.SaveReportView(ReportsDockPanel.SelectedReportView);
                ReportsDockPanel.ReportViewComboBox.SelectedIndex = ReportsDockPanel.ReportViewComboBox.Items.Count - 1;
            }
            else
            {
                CurrentFlowProject.SaveReportViews();
            }
            ReportsDockPanel.SaveViewDockPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void CancelSaveReportViewButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            logger.Info("Cancel Save Report View button clicked");
            ReportsDockPanel.SaveViewDockPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        //to preview a report
        private void ReportPreviewButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Preview checks the report name in order: catalog, billing, Slate_3up, custom ">" and
            // then the general path. The first four return right after showing their document.
            logger.Info("Report Preview button clicked");
            // With nothing selected, index 0 is tried first, and the message appears only if that
            // still leaves no selected view. The same check opens the export, PDF and CSV
            // handlers.
            if (ReportsDockPanel.SelectedReportView == null)
            {
                ReportsDockPanel.ReportViewComboBox.SelectedIndex = 0;
                if (ReportsDockPanel.SelectedReportView == null)
                {
                    var w = new FlowMessageBox("Report View", "Please select a report to view")
                    {
                        CancelButtonVisible = false,
                    };

                    w.ShowDialog();
                    return;
                }
            }

            /***************************
             * Catalog reports don't need any subject info so we are checking for them and treating them separately.  Along with any other
             * custom reports
             * ************************/
            if (CurrentFlowProject.SelectedReportName == "Catalog Packages" && CurrentFlowProject.FlowCatalog == null)
            {
                // A catalog report with no catalog stops here with a message. The export and PDF
                // handlers lack this message and send that case down the general path.
                var w = new FlowMessageBox("No Catalog", "There is no catalog assigned to this project")
                {
                    CancelButtonVisible = false,
                };

                w.ShowDialog();
                return;
            }

            if (CurrentFlowProject.SelectedReportName == "Catalog Packages" && CurrentFlowProject.FlowCatalog != null)
            {
                // Catalog reports are built from the catalog, the three display flags and the
                // green-screen backgrounds of the master data context, without touching any
                // subject.
                thisDoc = CustomReports.GetCatalogReport(CurrentFlowProject.FlowCatalog, CurrentFlowProject.ReportShowBarCodes, CurrentFlowProject.ReportShowProducts, CurrentFlowProject.ReportShowImageOptions, CurrentFlowProject.FlowMasterDataContext.GreenScreenBackgrounds);
                ReportsDockPanel.ReportDocumentViewer.Document = thisDoc.FixedDocumentSequence;
                return;
            }

            /***************************
             * Lab Billing reports are also not tied to roster details.  Just orders.
             * ************************/
            if (CurrentFlowProject.SelectedReportName == "Lab Billing Report" && CurrentFlowProject.FlowCatalog != null)
            {
                // The billing branch also needs a catalog; without one, the name falls through to
                // the later checks and the general path. Its grouped data comes back through this
                // out parameter, which only the CSV handler uses.
                Dictionary<string, Dictionary<string, List<object>>> test = null;
                thisDoc = CustomReports.GetBillingReport(CurrentFlowProject, CurrentFlowProject.SelectedReportOrderFilter, null, null, null, out test);
                ReportsDockPanel.ReportDocumentViewer.Document = thisDoc.FixedDocumentSequence;
                return;
            }

            // Matches the text anywhere in the name. Only preview has this branch, so export, PDF
            // and CSV handle such names through the general path.
            if (CurrentFlowProject.SelectedReportName.Contains("Slate_3up"))
            {
                var thisReport = CustomReports.GetSlateReport(CurrentFlowProject);
                thisDoc = thisReport.C1Document;
                ReportsDockPanel.ReportDocumentViewer.Document = thisDoc.FixedDocumentSequence;
                return;
            }

            // Names starting with ">" are custom reports. Substring(2) drops the marker and the
            // next character, e.g. "> Totals" becomes "Totals", so such a name needs at least two
            // characters.
            if (CurrentFlowProject.SelectedReportName.StartsWith(">"))
            {
                logger.Info("about to init thisReport");
                var thisReport = CustomReports.GetCustomReport(CurrentFlowProject, CurrentFlowProject.SelectedReportName.Substring(2));
                logger.Info("about to init thisDoc");
                thisDoc = thisReport.C1Document;
                logger.Info("about to get FixedDocumentSequence"); 
                ReportsDockPanel.ReportDocumentViewer.Document = thisDoc.FixedDocumentSequence;
                logger.Info("done with custom report");
                return;
            }

            // thisProj comes from the project controller, not from the panel's DataContext. The
            // wait cursor goes back to the arrow only on success or after the fifth failed attempt
            // below.
            var thisProj = this.FlowController.ProjectController.CurrentFlowProject;
            ReportsDockPanel.ReportDocumentViewer.Cursor = System.Windows.Input.Cursors.Wait;

            foreach (var subject in thisProj.SubjectList)
            {
                // A failure is logged with the subject's name and rethrown. That leaves the method
                // before the retry loop and keeps the wait cursor in place.
                try
                {
                    subject.SetProductOrder(thisProj.FlowCatalog);
                }
                catch (Exception)
                {
                    logger.Error("Error occured while setting product order for subject '{0}'",subject.FormalFullName);
                    throw;
                }
            }

            // update the report name for proper data handling...
           ReportsDockPanel.SelectedReportView.ReportName = CurrentFlowProject.SelectedReportName;

            // Up to five attempts. Exceptions are logged, and cnt = 100 ends the loop on
            // success. If all five fail, the wait cursor is reset and the user is told.
            var cnt = 0;
            while(cnt++ < 5)
            {
                try
                {
                    // Preview passes null instead of an order list, while the export, PDF and CSV
                    // handlers pass the project's FilteredOrderPackages.
                    ReportDataDefinitions.GetReportData(ReportsDockPanel.SelectedReportView,
                                                        null,
                                                        this.FlowController.ProjectController.CurrentFlowProject);
                    // Generate returns the report whose C1Document is shown. Storing it in thisDoc
                    // is what enables print and CSV export afterwards.
                    var thisReport = new FlowReport(ReportsDockPanel.SelectedReportView).Generate();
                    thisDoc = thisReport.C1Document;
                    ReportsDockPanel.ReportDocumentViewer.Document = thisDoc.FixedDocumentSequence;
                    ReportsDockPanel.ReportDocumentViewer.Cursor = System.Windows.Input.Cursors.Arrow;
                    cnt = 100;
                }
                catch (Exception ex)
                {
                    logger.Error("Error occured while generating report preview: {0}", ex.Message);
                    // Because of the post-increment, cnt is 1 on the first pass and 5 on the
                    // fifth, so the message appears once, after the last failure.
                    if (cnt >= 5)
                    {
                        ReportsDockPanel.ReportDocumentViewer.Cursor = System.Windows.Input.Cursors.Arrow;
                        var w = new FlowMessageBox("Report View", "The report could not be generated.")
                        {
                            CancelButtonVisible = false,
                        };
                        w.ShowDialog();
                    }
                }
            }
        }

        // to export a report
        private void ReportExportButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Exports in the format chosen on the panel without showing anything in the viewer,
            // and thisDoc stays unchanged, so exporting does not enable print or CSV. Custom ">"
            // and Slate_3up names have no branch here and go down the general path.
            logger.Info("Report Export button clicked");
            if (ReportsDockPanel.SelectedReportView == null)
            {
                ReportsDockPanel.ReportViewComboBox.SelectedIndex = 0;
                if (ReportsDockPanel.SelectedReportView == null)
                {
                    var w = new FlowMessageBox("Report View", "Please select a report to view")
                    {
                        CancelButtonVisible = false,
                    };

                    w.ShowDialog();
                    return;
                }
            }

            var thisProj = this.FlowController.ProjectController.CurrentFlowProject;

            /***************************
             * Catalog reports don't need any subject info so we are checking for them and treating them separately.
             * ************************/
            if (CurrentFlowProject.SelectedReportName == "Catalog Packages" && CurrentFlowProject.FlowCatalog != null)
            {
                var catalogDoc = CustomReports.GetCatalogReport(CurrentFlowProject.FlowCatalog, CurrentFlowProject.ReportShowBarCodes, CurrentFlowProject.ReportShowProducts, CurrentFlowProject.ReportShowImageOptions, CurrentFlowProject.FlowMasterDataContext.GreenScreenBackgrounds);
                // The catalog document is built as in preview and handed to ExportReport under the
                // name "report title - project name", e.g. "Roster - Demo".
                ReportDataDefinitions.ExportReport(ReportsDockPanel.SelectedReportView.ReportTitle + " - " + thisProj.FlowProjectName, catalogDoc, ReportsDockPanel.SelectedExportFormat);
                return;
            }

            /***************************
             * Lab Billing reports are also not tied to roster details.  Just orders.
             * ************************/
            if (CurrentFlowProject.SelectedReportName == "Lab Billing Report" && CurrentFlowProject.FlowCatalog != null)
            {
                Dictionary<string, Dictionary<string, List<object>>> test = null;
                var billingDoc = CustomReports.GetBillingReport(CurrentFlowProject, CurrentFlowProject.SelectedReportOrderFilter, null, null, null, out test);
                ReportDataDefinitions.ExportReport(ReportsDockPanel.SelectedReportView.ReportTitle + " - " + thisProj.FlowProjectName, billingDoc, ReportsDockPanel.SelectedExportFormat);
                return;
            }

            // Unlike preview, an exception while setting the product order is neither logged nor
            // caught here.
            foreach (var subject in thisProj.SubjectList)
            {
                subject.SetProductOrder(thisProj.FlowCatalog);
            }

            ReportsDockPanel.SelectedReportView.ReportName = CurrentFlowProject.SelectedReportName;
            var cnt = 0;
            while (cnt++ < 5)
            {
                // Any failure is swallowed without logging. After five failed attempts the method
                // ends with nothing exported and no message.
                try
                {
                    // Export data is limited to the project's FilteredOrderPackages, turned into a
                    // list anew on each attempt.
                    ReportDataDefinitions.GetReportData(ReportsDockPanel.SelectedReportView,
                                                        this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.FilteredOrderPackages.ToList(),
                                                        this.FlowController.ProjectController.CurrentFlowProject);
                    var thisReport = new FlowReport(ReportsDockPanel.SelectedReportView);
                    // The return value of Generate is not used; the C1Document of the same
                    // FlowReport instance is what gets exported.
                    thisReport.Generate();
                    ReportDataDefinitions.ExportReport(ReportsDockPanel.SelectedReportView.ReportTitle + " - " + thisProj.FlowProjectName, thisReport.C1Document, ReportsDockPanel.SelectedExportFormat);
                    cnt = 100;
                }
                catch
                {
                }
            }
        }

        // to export a PDF
        private void ReportsDockPanel_PdfButtonInvoked(object sender, object e)
        {
            // The PDF format is fixed here as a pair of name and file-dialog filter, in place of
            // the export format picked on the panel.
            var format = new KeyValuePair<string, string>("PDF", "Adobe PDF (*.pdf)|*.pdf");
            logger.Info("PDF Report Export button clicked");
            if (ReportsDockPanel.SelectedReportView == null)
            {
                ReportsDockPanel.ReportViewComboBox.SelectedIndex = 0;
                if (ReportsDockPanel.SelectedReportView == null)
                {
                    var w = new FlowMessageBox("Report View", "Please select a report to view")
                    {
                        CancelButtonVisible = false,
                    };

                    w.ShowDialog();
                    return;
                }
            }

            var thisProj = this.FlowController.ProjectController.CurrentFlowProject;
            /***************************
             * Catalog reports don't need any subject info so we are checking for them and treating them separately.
             * ************************/
            if (CurrentFlowProject.SelectedReportName == "Catalog Packages" && CurrentFlowProject.FlowCatalog != null)
            {
                var catalogDoc = CustomReports.GetCatalogReport(CurrentFlowProject.FlowCatalog, CurrentFlowProject.ReportShowBarCodes, CurrentFlowProject.ReportShowProducts, CurrentFlowProject.ReportShowImageOptions, CurrentFlowProject.FlowMasterDataContext.GreenScreenBackgrounds);
                ReportDataDefinitions.ExportReport(ReportsDockPanel.SelectedReportView.ReportTitle + " - " + thisProj.FlowProjectName, catalogDoc, format);
                return;
            }

            if (CurrentFlowProject.SelectedReportName == "Lab Billing Report" && CurrentFlowProject.FlowCatalog != null)
            {
                Dictionary<string, Dictionary<string, List<object>>> test = null;
                var billingDoc = CustomReports.GetBillingReport(CurrentFlowProject, CurrentFlowProject.SelectedReportOrderFilter, null, null, null, out test);
                ReportDataDefinitions.ExportReport(ReportsDockPanel.SelectedReportView.ReportTitle + " - " + thisProj.FlowProjectName, billingDoc, format);
                return;
            }

            // This custom-report branch also shows the document in the viewer and stores it in
            // thisDoc. After a PDF export of a custom report, print and CSV work without a
            // separate preview.
            if (CurrentFlowProject.SelectedReportName.StartsWith(">"))
            {
                var thisReport = CustomReports.GetCustomReport(CurrentFlowProject, CurrentFlowProject.SelectedReportName.Substring(2));
                thisDoc = thisReport.C1Document;
                ReportsDockPanel.ReportDocumentViewer.Document = thisDoc.FixedDocumentSequence;
                ReportDataDefinitions.ExportReport(ReportsDockPanel.SelectedReportView.ReportTitle + " - " + thisProj.FlowProjectName, thisReport.C1Document, format);
                return;
            }

            foreach (var subject in thisProj.SubjectList)
            {
                subject.SetProductOrder(thisProj.FlowCatalog);
            }

            var cnt = 0;
            while (cnt++ < 5)
            {
                try
                {
                    // Here the report name is assigned inside the loop, so it is set again on
                    // every retry.
                    ReportsDockPanel.SelectedReportView.ReportName = CurrentFlowProject.SelectedReportName;
                    ReportDataDefinitions.GetReportData(ReportsDockPanel.SelectedReportView,
                                                        this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.FilteredOrderPackages.ToList(),
                                                        this.FlowController.ProjectController.CurrentFlowProject);
                    var thisReport = new FlowReport(ReportsDockPanel.SelectedReportView);
                    thisReport.Generate();
                    ReportDataDefinitions.ExportReport(ReportsDockPanel.SelectedReportView.ReportTitle + " - " + thisProj.FlowProjectName, thisReport.C1Document, format);
                    cnt = 100;
                }
                catch (Exception ex)
                {
                    logger.Error("Error occured while exporting report as PDF: {0}", ex.Message);
                    // Same post-increment rule as preview: the message appears only after the
                    // fifth failed attempt.
                    if (cnt >= 5)
                    {
                        var w = new FlowMessageBox("PDF", "The report could not be exported as PDF.")
                        {
                            CancelButtonVisible = false,
                        };
                        w.ShowDialog();
                    }
                }
            }
        }

        // to export a csv
        private void ReportsDockPanel_CsvButtonInvoked(object sender, object e)
        {
            // Only checks that some preview exists. The CSV content below is rebuilt from fresh
            // data, not read from thisDoc, and this check runs before the report-view check.
            if (thisDoc == null)
            {
                var w = new FlowMessageBox("Print", "Preview your report before you try and export a csv")
                {
                    CancelButtonVisible = false,
                };

                w.ShowDialog();
                return;
            }
            var format = new KeyValuePair<string, string>("CSV", "(*.csv)|*.csv");
            logger.Info("CSV Report Export button clicked");
            var dataSchema = thisDoc.DataSchema;
            if (ReportsDockPanel.SelectedReportView == null)
            {
                ReportsDockPanel.ReportViewComboBox.SelectedIndex = 0;
                if (ReportsDockPanel.SelectedReportView == null)
                {
                    var w = new FlowMessageBox("Report View", "Please select a report to view")
                    {
                        CancelButtonVisible = false,
                    };

                    w.ShowDialog();
                    return;
                }
            }

            var thisProj = this.FlowController.ProjectController.CurrentFlowProject;

            /***************************
             * Lab Billing reports are also not tied to roster details.  Just orders.
             * ************************/
            if (CurrentFlowProject.SelectedReportName == "Lab Billing Report" && CurrentFlowProject.FlowCatalog != null)
            {
                // For billing reports the returned document is discarded, and the nested
                // dictionary from the out parameter is what gets written as CSV.
                Dictionary<string, Dictionary<string, List<object>>> test = null;
                CustomReports.GetBillingReport(CurrentFlowProject, CurrentFlowProject.SelectedReportOrderFilter, null, null, null, out test);
                ReportDataDefinitions.ExportCSVReport(ReportsDockPanel.SelectedReportView.ReportTitle + " - " + thisProj.FlowProjectName, test, format);
                return;
            }

            // Catalog reports have no branch in this handler, so they also reach this general
            // path.
            foreach (var subject in thisProj.SubjectList)
            {
                subject.SetProductOrder(thisProj.FlowCatalog);
            }

            ReportsDockPanel.SelectedReportView.ReportName = CurrentFlowProject.SelectedReportName;
            var cnt = 0;
            while (cnt++ < 5)
            {
                try
                {
                    ReportDataDefinitions.GetReportData(ReportsDockPanel.SelectedReportView,
                                                        this.FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.FilteredOrderPackages.ToList(),
                                                        this.FlowController.ProjectController.CurrentFlowProject);
                    // Generate is not called for CSV; only the DataSource of the FlowReportView is
                    // read after GetReportData.
                    var thisReport = new FlowReport(ReportsDockPanel.SelectedReportView);
                    // A null DataSource returns from the whole method, so this case is not
                    // retried.
                    if (thisReport.FlowReportView.DataSource == null)
                    {
                        var w = new FlowMessageBox("Report View", "The Report you selected can not be exported as csv.")
                        {
                            CancelButtonVisible = false,
                        };

                        w.ShowDialog();
                        return;
                    }
                    ReportDataDefinitions.ExportCSVReport(ReportsDockPanel.SelectedReportView.ReportTitle + " - " + thisProj.FlowProjectName, thisReport.FlowReportView.DataSource, format);
                    cnt = 100;
                }
                catch (Exception ex)
                {
                    logger.Error("Error occured while exporting report as csv: {0}", ex.Message);
                    // As in preview, the failure message shows only when the fifth attempt fails.
                    if (cnt >= 5)
                    {
                        var w = new FlowMessageBox("CSV", "The report could not be exported as csv.")
                        {
                            CancelButtonVisible = false,
                        };
                        w.ShowDialog();
                    }
                }
            }


        }
        #endregion Event Handlers
    }
}
