/*
 * Loads subject data from a delimited text, Excel or Access file, previews it in a grid, lets the
 * user map source columns to project subject fields, and imports the rows into the current
 * project. Choosing a file calls Reset, which builds a new FlowImportDataSource and lists its
 * tables. It then calls PreviewData, which fills _sourceDataTable and rebuilds
 * ImportColumnMappings by the chosen automap strategy. The Import button runs a fixed chain of
 * checks on that table and stops at the first failure by showing a message panel. When every check
 * passes, it gathers key fields and starts a BackgroundWorker that calls the project's ImportData
 * and reaches the UI only through the Dispatcher. Completion re-enables the application panel and,
 * on success, clears the selections.
 */
using NLog;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Flow.Controls;
using Flow.Controls.View.ImportDisplay;
using Flow.Schema;
using Flow.Schema.LinqModel.DataContext;
using Flow.Lib;
using Flow.Lib.Helpers;
using Flow.Schema.Import;
using Flow.View.Dialogs;
using StructureMap;
using System.Linq;
using System.Windows.Threading;
using Xceed.Wpf.DataGrid;
using Flow.View.Project.Base;
using Microsoft.WindowsAPICodePack.Dialogs;
using UserControl = System.Windows.Controls.UserControl;
using System.IO;

namespace Flow.View.Edit
{
    public partial class DataImportPanel : ProjectPanelBase, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Rows read by the last successful PreviewData. btnImport_Click replaces it with a copy
        /// stripped of blank lines, and the worker thread reads it during the import.
        /// </summary>
        private DataTable _sourceDataTable;
        /// <summary>
        /// Wraps the table's DefaultView and is bound to the preview grid. It is rebuilt on every
        /// successful preview.
        /// </summary>
        private DataGridCollectionView _view;
        /// <summary>
        /// Created anew by each Reset for the chosen path. PreviewData sets its table and header
        /// options just before Fill.
        /// </summary>
        private FlowImportDataSource _dataSource;
        /// <summary>
        /// Set true only after PreviewData fills the grid without error. Reset and a failed preview
        /// set it false.
        /// </summary>
        private bool _dataLoaded;

        private static Logger logger  = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Backs the bindable mapping list. ClearSelections replaces it with a new empty
        /// collection, while Reset and PreviewData only clear the existing one.
        /// </summary>
        protected static DependencyProperty ImportColumnMappingsProperty = DependencyProperty.Register("ImportColumnMappings", typeof(ImportColumnPairCollection<ProjectSubjectField>), typeof(DataImportPanel));
        /// <summary>
        /// Defaults to Collapsed. btnImport_Click makes the duplicate-key confirmation panel
        /// visible, and both of that panel's buttons collapse it again.
        /// </summary>
        protected static DependencyProperty DuplicateKeyPanelVisibilityProperty = DependencyProperty.Register("DuplicateKeyPanelVisibility", typeof(Visibility), typeof(DataImportPanel), new PropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// Shared by the four other failing checks. Each one sets MissingRequiredFieldPanelMessage
        /// before making this panel visible.
        /// </summary>
        protected static DependencyProperty MissingRequiredFieldPanelVisibilityProperty = DependencyProperty.Register("MissingRequiredFieldPanelVisibility", typeof(Visibility), typeof(DataImportPanel), new PropertyMetadata(Visibility.Collapsed));
        public ImportColumnPairCollection<ProjectSubjectField> ImportColumnMappings
        {
            get { return (ImportColumnPairCollection<ProjectSubjectField>)GetValue(DataImportPanel.ImportColumnMappingsProperty); }
            set { SetValue(DataImportPanel.ImportColumnMappingsProperty, value); }
        }

        public Visibility DuplicateKeyPanelVisibility
        {
            get { return (Visibility)GetValue(DataImportPanel.DuplicateKeyPanelVisibilityProperty); }
            set { SetValue(DataImportPanel.DuplicateKeyPanelVisibilityProperty, value); }
        }
        public Visibility MissingRequiredFieldPanelVisibility
        {
            get { return (Visibility)GetValue(DataImportPanel.MissingRequiredFieldPanelVisibilityProperty); }
            set { SetValue(DataImportPanel.MissingRequiredFieldPanelVisibilityProperty, value); }
        }
        /// <summary>
        /// Set true only in the worker's catch block. ImportDataWorker_RunWorkerCompleted reads it
        /// to skip the clear-and-capture steps.
        /// </summary>
        public bool ErrorImporting { get; private set; }

        /// <summary>
        /// BeginDataImport refills these with source column names and the image folder on the UI
        /// thread before starting the worker. The worker then passes them to ImportData instead of
        /// reading the controls.
        /// </summary>
        private string selectedImageField = "";
        private string selectedImageDir = "";

        private string selectedPackageField = "";
        private string selectedPackageImageField = "";

        /// <summary>
        /// Last delimiter choice, with comma as the default. DelimiterRadioButton_Checked compares
        /// the new choice against it, so rechecking the same delimiter does not reset the source.
        /// </summary>
        private bool _commaDelimited = true;

        public DataImportPanel()
        {
            InitializeComponent();
            // Gives the panel an empty mapping collection from the start, so PreviewData's Clear
            // and Import calls always have an object to work on.
            ClearSelections();
        }

        protected override void OnSetFlowController()
        {
            // Bindings in the XAML resolve against the current project.
            DataContext = CurrentFlowProject;
            // Lets the panel drop its mappings when the controller switches to another project,
            // because those mappings point at the old project's fields.
            ProjectController.PropertyChanged += ProjectController_PropertyChanged;
        }

        private void ProjectController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Clear out user selections if the current project controller changes
            // Fixes VC-168 - A column can still be mapped to a field in a project after that field is deleted.
            if (e.PropertyName == "CurrentFlowProject")
            {
                ClearSelections();
            }
        }

        private void ClearSelections()
        {
            // Assigning a new collection goes through the dependency property, so bound controls
            // receive the new list. Emptying the file box and the grid leaves no source shown.
            ImportColumnMappings = new ImportColumnPairCollection<ProjectSubjectField>();
            txtSourceDataFileName.Text = "";
            dgcImportData.ItemsSource = null;
        }

        /// <summary>
        /// Discards the previous mapping and grid, shows the path, and builds a new data source for
        /// it. Access and Excel sources also get their table or sheet list loaded into
        /// cmbSourceTables with the first entry selected.
        /// </summary>
        private void Reset(string selectedFilePath)
        {
            logger.Info("Data import panel reset");
            _dataLoaded = false;

            // Guards against a null mapping collection before clearing it.
            if (ImportColumnMappings != null)
                ImportColumnMappings.Clear();

            dgcImportData.Columns.Clear();
            dgcImportData.ItemsSource = null;

            txtSourceDataFileName.Text = selectedFilePath;

            // The data source decides from the path whether it is an Access, Excel or flat file.
            // The IsMsAccessSource and IsMsExcelSource flags read below come from that decision.
            _dataSource = new FlowImportDataSource(selectedFilePath);
            if (_dataSource.IsMsAccessSource || _dataSource.IsMsExcelSource)
            {
                try
                {
                    cmbSourceTables.ItemsSource = _dataSource.GetSourceTableList();
                    cmbSourceTables.SelectedIndex = 0;
                }
                catch (Exception exception)
                {
                    // Only a file held by another program gets a message. Any other exception
                    // while listing tables is caught without a message, and the combo keeps
                    // whatever it held before.
                    if (exception.Message.StartsWith("The process cannot access the file"))
                    {
                        new FlowMessageBox("Source File Locked", @"The file you are importing is locked by another program.
Please close the other program and try to import it again.") { CancelButtonVisible = false }.ShowDialog();
                    }
                }
            }

            // The table and sheet options are shown only for Access and Excel sources. Flat files
            // hide them.
            if (_dataSource.IsMsAccessSource || _dataSource.IsMsExcelSource)
                stkExcelAccessOptions.Visibility = Visibility.Visible;
            else
                stkExcelAccessOptions.Visibility = Visibility.Collapsed;
        }

        private void btnSelectSourceFile_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked source file select button in Data Import");
            // Opens in the projects directory. The filter offers .csv, .txt and .xls files plus an
            // all-files choice, so other file types can still reach Reset.
            var selectedPath = DialogUtility.SelectFile("Select Source File", FlowMasterDataContext.PreferenceManager.Application.ProjectsDirectory, "All Supported File Types (*.csv;*.txt;*.xls)|*.csv;*.txt;*.xls|Delimited Text File (*.csv;*.txt)|*.csv;*.txt|Excel Workbook (*.xls)|*.xls|All Files (*.*)|*.*");
            // A cancelled dialog gives an empty result, which leaves the current source and
            // mappings untouched.
            if (!string.IsNullOrEmpty(selectedPath))
            {
                logger.Info("Selected data import path '{0}'", selectedPath);
                Reset(selectedPath);
                // Defaults the image folder to the folder holding the source file.
                // btnSelectImageDir_Click can change it later.
                txtImageDir.Text = new FileInfo(selectedPath).Directory.FullName;
                
                // Shows the file right away, so choosing a file is enough to get a preview and a
                // first mapping.
                PreviewData();
                
            }
        }

        private void btnPreviewData_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Preview Data button in Data Import");
            PreviewData();
        }

        private void cmbSourceTables_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            logger.Info("Changed Source Tables selection in Data Import");
            PreviewData();
        }

        /// <summary>
        /// Reads the whole source into a new DataTable with the current options, rebuilds the
        /// column mappings and binds the grid. Any failure shows a message and leaves _dataLoaded
        /// false. The mapping panels are made visible in either case.
        /// </summary>
        private void PreviewData()
        {
            logger.Info("Loading import data into preview grid");
            try
            {

                // Every flat-file preview starts over through Reset, so the file is read again by
                // a fresh data source. Access and Excel keep their data source, so the selected
                // table stays in place.
                if (!_dataSource.IsMsAccessSource && !_dataSource.IsMsExcelSource)
                {
                    // not auto detected, must be a flat file
                    Reset(txtSourceDataFileName.Text);
                }

                if (_dataSource == null)
                    return;

                // Each source type takes different options. Flat files take the header flag,
                // Access and Excel take the table (sheet) and the header flag.
                switch (_dataSource.SourceType)
                {
                    case FlowImportDataSourceType.FlatFile:
                        _dataSource.HasColumnHeaders = chkHasColumnHeaders.IsChecked.Value;
                        break;
                    case FlowImportDataSourceType.MsAccessFile:
                        // With nothing selected, SelectedValue is null, so SourceTable becomes
                        // null as well. The Excel case below keeps the earlier sheet instead.
                        _dataSource.SourceTable = cmbSourceTables.SelectedValue as string;
                        _dataSource.HasColumnHeaders = chkHasColumnHeaders.IsChecked.Value;
                        break;
                    case FlowImportDataSourceType.MsExcelFile:
                        // With no sheet selected yet, as while the sheet list is refilled, the
                        // first sheet is read.
                        if (cmbSourceTables.SelectedValue != null)
                            _dataSource.SourceTable = cmbSourceTables.SelectedValue as string;
                        _dataSource.HasColumnHeaders = chkHasColumnHeaders.IsChecked.Value;
                        break;
                }

                // Fill returns the table to use, and that returned table is kept rather than the
                // empty one passed in.
                _sourceDataTable = new DataTable();
                _sourceDataTable = _dataSource.Fill(_sourceDataTable);

                ImportColumnStrategies strategy;
                // The two automap checkboxes pick the strategy. For example, automap checked with
                // matched-only unchecked gives AutomapAll, automap with matched-only gives
                // AutomapMatches, and the manual radio gives AssignManually.
                if (rdoColumnAutomap.IsChecked.Value)
                {
                    if (chkAutomapMatchedOnly.IsChecked.Value)
                        strategy = ImportColumnStrategies.AutomapMatches;
                    else
                        strategy = ImportColumnStrategies.AutomapAll;
                }
                else
                    strategy = ImportColumnStrategies.AssignManually;

                // Clearing before Import keeps pairs from an earlier file or sheet out of the new
                // mapping.
                ImportColumnMappings.Clear();
                // Only editable project fields are offered as destinations. The read-only fields
                // named in the filter are the exceptions and can still receive imported values;
                // any other read-only field cannot.
                ImportColumnMappings.Import(_sourceDataTable, CurrentFlowProject.FlowProjectDataContext.ProjectSubjectFields.Where(s =>
                    s.IsReadOnly != true ||
                    s.ProjectSubjectFieldDisplayName == "Ticket Code" ||
                    s.ProjectSubjectFieldDisplayName == "Teacher" ||
                    s.ProjectSubjectFieldDisplayName == "Class" ||
                    s.ProjectSubjectFieldDisplayName == "Grade" ||
                    s.ProjectSubjectFieldDisplayName == "Homeroom" ||
                    s.ProjectSubjectFieldDisplayName == "Team" || 
                    s.ProjectSubjectFieldDisplayName == "Coach"),      // Fixes VC-259 Data Import does not map Coach field
                    strategy);

                lsvColumnMappings.SelectedIndex = 0;

                // Clears the grid's columns before the new view is bound, so no columns from the
                // previous table remain.
                dgcImportData.Columns.Clear();

                _view = new DataGridCollectionView(_sourceDataTable.DefaultView);
                dgcImportData.ItemsSource = _view;

                _dataLoaded = true;

            }
            catch (Exception e)
            {
                new FlowMessageBox("Data Import", @"There was an Error importing your data file.
 Please make sure your import file is formatted correctly") { CancelButtonVisible = false }.ShowDialog();
                // The user sees only a general message, while the full exception goes to the log.
                logger.ErrorException("Exception occured while importing data.", e);
                _dataLoaded = false;
            }

            // These lines run after both success and failure, so the mapping area is visible even
            // when the file could not be read.
            stkColumnMapMapWarnings.Visibility = Visibility.Visible;
            grdColumnMapMap.Visibility = Visibility.Visible;
        }

        private void uxColumnProperties_ColumnMappingContextMenuOpened(object sender, EventArgs<object> e)
        {
            logger.Info("Column mapping context menu opened in Data Import");
            lsvColumnMappings.SelectedItem = e.Data;       //Allows you to right click without missing the column VC-790
        }

        private void uxColumnProperties_SubjectFieldSelected(object sender, EventArgs<ISubjectField> e)
        {
            // The sender's DataContext is the mapping row whose menu was used.
            // AssignDestinationField sets that row's destination to the chosen field.
            var mapping = ((sender as UserControl).DataContext as ImportColumnPair<ProjectSubjectField>);
            ImportColumnMappings.AssignDestinationField(mapping, e.Data);
            logger.Info("Column mapping selected in Data Import: source='{0}' destination='{1}'", mapping.SourceField.SubjectFieldDisplayName, mapping.DestinationField.SubjectFieldDisplayName);
        }

        private void btnCancelImport_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel Import button in Data Import");
            // Returns to the edit view without importing and without clearing the current mapping.
            FlowController.Edit();
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first one that fails, showing the
        /// matching panel. Later checks rely on earlier ones: the not-null check looks up each
        /// required field's mapping, which the mapped check has already confirmed exists.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Import button in Data Import");
            // Blank lines are removed first, and the result replaces _sourceDataTable, so both the
            // checks and the background import see the trimmed table.
            _sourceDataTable = ImportColumnMappings.RemoveBlankLines(_sourceDataTable);

            String fieldName = "";
            String fieldValue = "";

            // The duplicate-key test runs only when the ignore box is unchecked and the user has
            // not yet confirmed. ConfirmDuplicateImportButton_Click sets ImportKeyedDuplicates and
            // calls this method again to skip the test.
            if (chkIgnoreDuplicates.IsChecked == false && !ImportColumnMappings.ImportKeyedDuplicates && ImportColumnMappings.TestForDuplicatesByKey(_sourceDataTable)){
                DuplicateKeyPanelVisibility = Visibility.Visible;
                return;
            }
            // Each Test method returns true when it finds a problem and puts the field at fault in
            // fieldName.
            if (TestForRequiredFieldsMapped(_sourceDataTable, out fieldName))
            {
                MissingRequiredFieldPanelMessage.Text = "Flow has detected that the following required field has not been mapped: " + fieldName + ". Please map this field before you import the data.";
                MissingRequiredFieldPanelVisibility = Visibility.Visible;
                return;
            }
            if (TestForRequiredFieldsNotNull(_sourceDataTable, out fieldName))
            {
                MissingRequiredFieldPanelMessage.Text = "Flow has detected that some of the data has a null value in a required field: " + fieldName + ". Please correct this before you import the data.";
                MissingRequiredFieldPanelVisibility = Visibility.Visible;
                return;
            }
            // Despite its name, this check covers both Date and Int fields and also reports the
            // offending value.
            if (TestForBadDateValues(_sourceDataTable, out fieldName, out fieldValue))
            {
                MissingRequiredFieldPanelMessage.Text = "Flow has detected that some of the data in a Date or Int Field has bad values: " + fieldName + " : " + fieldValue + ".\nPlease correct this before you import the data.";
                MissingRequiredFieldPanelVisibility = Visibility.Visible;
                return;
            }
            // This check gives no field name, so the message is a fixed text.
            if (TestForPackagesNotInCatalog(_sourceDataTable))
            {
                MissingRequiredFieldPanelMessage.Text = "Flow has detected that some of the Packages do not match the Project Catalog.\nPlease correct this before you import the data.";
                MissingRequiredFieldPanelVisibility = Visibility.Visible;
                return;
            }

            // Collapse Column Preferences after import is done. VC-882
            ImportPreferencesExpander.IsExpanded = false;

            // The application panel stays disabled until ImportDataWorker_RunWorkerCompleted
            // enables it again, on both the error path and the success path.
            FlowController.ApplicationPanel.IsEnabled = false;

            // VC-232
            if (!CurrentFlowProject.HasSubjects){
                // A project with no subjects yet has its subject table columns rebuilt from the
                // current field list, saving between the clear and the create, before anything is
                // imported.
                ImportColumnMappings.ImportUnmatched = true;
                CurrentFlowProject.ClearSubjectTableColumns();
                CurrentFlowProject.Save();
                CurrentFlowProject.CreateSubjectTableColumns();
            }

            // FP-1045 Data Import - Option for Import New Rows only
            ImportColumnMappings.ImportUnmatched = !CurrentFlowProject.HasSubjects || chkUpdateImportUnmatched.IsChecked.Value;

            //FP-809 VC-186 VC-187 Allow user to specify up to 3 criteria for matching imported data to existing subjects
            foreach (var m in ImportColumnMappings)
            {
                // Destination fields flagged as key fields are added first. The criteria combos
                // below then add the user's picks.
                if (m.DestinationField != null && m.DestinationField.IsKeyField)
                    ImportColumnMappings.KeyFields.Add(m);

            }
            //Add first criteria
            if (cmbFirstCriteria.SelectedValue != null)
            {
                // A criterion counts only if some mapping still targets the field named by the
                // combo's choice. The pair is then fetched through the collection's indexer by
                // destination display name.
                if (ImportColumnMappings.Any(m => m.DestinationFieldDisplayName == (cmbFirstCriteria.SelectedValue as ImportColumnPair<ProjectSubjectField>).DestinationFieldDisplayName))
                {
                    ImportColumnMappings.KeyFields.Add(ImportColumnMappings[(cmbFirstCriteria.SelectedValue as ImportColumnPair<ProjectSubjectField>).DestinationFieldDisplayName]);
                }
            }
            //Add second criteria
            if (cmbSecondCriteria.SelectedValue != null)
            {
                // The second criterion also needs its checkbox ticked.
                if (chkSecondCriteria.IsChecked == true && ImportColumnMappings.Any(m => m.DestinationFieldDisplayName == (cmbSecondCriteria.SelectedValue as ImportColumnPair<ProjectSubjectField>).DestinationFieldDisplayName))
                {
                    ImportColumnMappings.KeyFields.Add(ImportColumnMappings[(cmbSecondCriteria.SelectedValue as ImportColumnPair<ProjectSubjectField>).DestinationFieldDisplayName]);
                }
            }
            //Add third criteria
            if (cmbThirdCriteria.SelectedValue != null)
            {
                // The third criterion needs its checkbox both ticked and enabled.
                if (chkThirdCriteria.IsChecked == true && chkThirdCriteria.IsEnabled == true && ImportColumnMappings.Any(m => m.DestinationFieldDisplayName == (cmbThirdCriteria.SelectedValue as ImportColumnPair<ProjectSubjectField>).DestinationFieldDisplayName))
                {
                    ImportColumnMappings.KeyFields.Add(ImportColumnMappings[(cmbThirdCriteria.SelectedValue as ImportColumnPair<ProjectSubjectField>).DestinationFieldDisplayName]);
                }
            }

            // Starts the background import and returns at once, so the visible-field update below
            // can run while the import is still in progress.
            BeginDataImport();

            //if this preference is selected then update the visible fields to be the ones selected in the import tool.
            if (ProjectController.CustomSettings.UpdateVisiblefieldsFromMappedDataImport != null && ProjectController.CustomSettings.UpdateVisiblefieldsFromMappedDataImport == true)
            {
                // When the setting is on, each project field is made prominent and shown in edit
                // exactly when some mapping targets it or it is Ticket Code. With the hide setting
                // also on, Ticket Code and Package Summary are forced hidden.
                foreach(var psf in FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.ProjectSubjectFields){

                    // For example, with only a name column mapped, that field and Ticket Code are
                    // shown and every other field is hidden. If the hide setting is also on,
                    // Ticket Code is hidden too.
                    if (ImportColumnMappings.Count(s => s.DestinationField != null && s.DestinationField.ProjectSubjectFieldDisplayName == psf.ProjectSubjectFieldDisplayName) > 0 || psf.ProjectSubjectFieldDisplayName == "Ticket Code")
                    {
                        if(ProjectController.CustomSettings.HideTicketCodeAndPackageSummaryInCapture){
                            if(psf.ProjectSubjectFieldDisplayName == "Ticket Code" || psf.ProjectSubjectFieldDisplayName == "Package Summary"){
                                psf.IsProminentField = false;
                                psf.IsShownInEdit = false;
                                // Changes are submitted here because the continue skips the submit
                                // at the end of the loop body.
                                FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                                continue;
                            }
                        }
                        psf.IsProminentField = true;
                        psf.IsShownInEdit = true;
                    }
                    else{
                        psf.IsProminentField = false;
                        psf.IsShownInEdit = false;
                    }
                    // Changes are submitted once per field, so each field's flags are saved as the
                    // loop reaches it.
                    FlowController.ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
                }
            }
        }


        /// <summary>
        /// Checks each package entry in the chosen package column against the catalog. Entries are
        /// separated by semicolons, and each is a map and a count joined by a hyphen; a comma in
        /// the map part cuts it short. For example, "A,1-2;B-3" yields maps A and B. The catalog's
        /// map is trimmed and lowercased, while the entry's map is only lowercased.
        /// </summary>
        private bool TestForPackagesNotInCatalog(DataTable dataTable){
            bool anyBadPackages = false;

            String mappedField = "";
            
            // With no package column selected, mappedField stays empty, every row is skipped, and
            // the method returns false.
            if ((ImportColumnPair<Schema.LinqModel.DataContext.ProjectSubjectField>)cmbPackageField.SelectedValue != null) {
                mappedField = ((ImportColumnPair<Schema.LinqModel.DataContext.ProjectSubjectField>)cmbPackageField.SelectedValue).SourceField.SubjectFieldDisplayName;
            }

            String mappedFieldValue = "";
            // Test package values separated by ; with map and count separated by -
            foreach (DataRow row in dataTable.Rows)
            {
                mappedFieldValue = "";
                if (mappedField != null && mappedField.Length > 0 && row[mappedField] != null)
                {
                    mappedFieldValue = row[mappedField].ToString();
                }

                if (!string.IsNullOrEmpty(mappedFieldValue)){
                    foreach (var packageString in mappedFieldValue.Split(';').ToList()){
                        // Empty entries, such as one left by a trailing semicolon, and entries
                        // without a hyphen are skipped.
                        if (packageString.Length > 0 && packageString.Contains("-")){
                            var codes = packageString.Split('-');

                            var map = codes[0];
                            var count = codes[1];

                            if(map.Contains(",")){
                                var codes2 = map.Split(',');
                                map = codes2[0];
                            }

                            // A project without a catalog never reports a bad package. The first
                            // map that matches no catalog package ends the scan with true.
                            if (ProjectController.CurrentFlowProject.FlowCatalog != null && !ProjectController.CurrentFlowProject.FlowCatalog.ProductPackageList.Any(pp => pp.Map.Trim().ToLower() == map.ToLower())){
                                anyBadPackages = true;
                                return anyBadPackages;
                            }
                        }
                    }
                }
            }
            return anyBadPackages;
        }


        //VPLAB-258 Test for required bind fields
        public bool TestForRequiredFieldsMapped(DataTable dataTable, out String fieldName)
        {
            fieldName = "";
            // SubjectID, Package Summary and Ticket Code are excluded. For each other required
            // field in ProjectSubjectFieldList order, the method returns true with the first one
            // that no mapping targets.
            foreach (ProjectSubjectField sField in ProjectController.CurrentFlowProject.ProjectSubjectFieldList)
            {
                if (sField.SubjectFieldDisplayName != "SubjectID" && sField.SubjectFieldDisplayName != "Package Summary" && sField.SubjectFieldDisplayName != "Ticket Code" && sField.IsRequiredField)
                {
                    //The field is required, so check to see if it is mapped
                    bool isMappedField = false;

                    foreach (var csmMap in ImportColumnMappings)
                    {
                        if (csmMap.DestinationFieldDisplayName == sField.SubjectFieldDisplayName)
                        {
                            isMappedField = true;
                        }
                    }
                    if (!isMappedField)
                    {
                        fieldName = sField.SubjectFieldDisplayName;
                        return true;
                    }
                }
            }
            return false;
        }
        //VPLAB-258 Test for required bind fields
        public bool TestForRequiredFieldsNotNull(DataTable dataTable, out String fieldName)
        {
            fieldName = "";
            //Go through the project columns to see if the are required fields
            foreach (ProjectSubjectField sField in ProjectController.CurrentFlowProject.ProjectSubjectFieldList)
            {
                if (sField.SubjectFieldDisplayName != "SubjectID" && sField.SubjectFieldDisplayName != "Package Summary" && sField.SubjectFieldDisplayName != "Ticket Code" && sField.IsRequiredField)
                {
                    //The field is required
                    //Get the mapped source data column to check for null values
                    foreach (DataRow csmMap in dataTable.Rows)
                    {
                        // Looks up the mapping by destination display name. This relies on
                        // TestForRequiredFieldsMapped having passed for the same field.
                        string sourceDataField = ImportColumnMappings[sField.SubjectFieldDisplayName].SourceField.SubjectFieldDisplayName.ToString();
                        string sourceDataValue = csmMap[sourceDataField].ToString();
                        if (sourceDataValue == null || sourceDataValue.Trim().Length < 1)
                        {
                            fieldName = sField.SubjectFieldDisplayName;
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        //VPLAB-260 VPLAB-261 VPLAB-262 Test for bad date and int values
        public bool TestForBadDateValues(DataTable dataTable, out String fieldName, out String fieldValue)
        {
            fieldName = "";
            fieldValue = "";

            //Go through the project columns to see if the are standard(int, date) fields
            foreach (ProjectSubjectField sField in ProjectController.CurrentFlowProject.ProjectSubjectFieldList)
            {
                if (sField.SubjectFieldDisplayName != "SubjectID" && sField.SubjectFieldDisplayName != "Package Summary" && sField.SubjectFieldDisplayName != "Ticket Code")
                {
                    if (sField.SubjectFieldDataType == Schema.LinqModel.DataContext.ProjectSubjectField.TYPE_Date)
                    {
                        //Date type field, so check if values are valid date.
                        foreach (DataRow csmMap in dataTable.Rows)
                        {
                            if (ImportColumnMappings.Any(icm => icm.DestinationFieldDisplayName == sField.SubjectFieldDisplayName))
                            {
                                string sourceDataField = ImportColumnMappings[sField.SubjectFieldDisplayName].SourceField.SubjectFieldDisplayName.ToString();
                                string sourceDataValue = csmMap[sourceDataField].ToString();
                                DateTime result;
                                // DateTime.TryParse uses the current culture, so which date
                                // formats are accepted follows the machine's culture settings.
                                if (sourceDataValue != null && sourceDataValue.Trim().Length > 0 && !DateTime.TryParse(sourceDataValue, out result))
                                {
                                    fieldName = sField.SubjectFieldDisplayName;
                                    fieldValue = sourceDataValue;
                                    return true;
                                }
                            }
                        }
                    }
                    if (sField.SubjectFieldDataType == ProjectSubjectField.TYPE_Int)
                    {
                        //int type field, so check if values are valid int.
                        foreach (DataRow csmMap in dataTable.Rows)
                        {
                            if (ImportColumnMappings.Any(icm => icm.DestinationFieldDisplayName == sField.SubjectFieldDisplayName))
                            {
                                string sourceDataField = ImportColumnMappings[sField.SubjectFieldDisplayName].SourceField.SubjectFieldDisplayName.ToString();
                                string sourceDataValue = csmMap[sourceDataField].ToString();
                                int result;
                                // This test trims nothing, so unlike the date check, a cell
                                // holding only spaces is reported as a bad int. Int32.TryParse
                                // also rejects values beyond the int range.
                                if (!string.IsNullOrEmpty(sourceDataValue) && !Int32.TryParse(sourceDataValue, out result))
                                {
                                    fieldName = sField.SubjectFieldDisplayName;
                                    fieldValue = sourceDataValue;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        private void ConfirmDuplicateImportButton_Click(object sender, RoutedEventArgs e)
        {

            logger.Info("Clicked Confirm Duplicate Import button in Data Import");
            DuplicateKeyPanelVisibility = Visibility.Collapsed;
            ImportColumnMappings.ImportKeyedDuplicates = true;
            // After confirmation, rows with duplicate keys are imported rather than rejected. The
            // other checks still run, and the answer holds for this import alone.
            btnImport_Click(sender, e);
            ImportColumnMappings.ImportKeyedDuplicates = false;
        }

        private void CancelDuplicateImportButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel Duplicate Import button in Data Import");
            // Only hides the panel. Nothing is imported, and the mappings stay as they were.
            DuplicateKeyPanelVisibility = Visibility.Collapsed;
        }

        private void CancelMissingFieldImportButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Cancel Missing Field Import button in Data Import");
            // Only hides the panel, so the user can correct the mapping or the data and press
            // Import again.
            MissingRequiredFieldPanelVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Copies the image folder and the chosen image, package and package-image source column
        /// names into fields on the UI thread, shows a progress notification, then starts a
        /// BackgroundWorker. The worker uses those copies and _sourceDataTable rather than reading
        /// the controls.
        /// </summary>
        private void BeginDataImport()
        {
            selectedImageDir = txtImageDir.Text;

            // Resetting to empty means an unselected combo passes an empty string, not the
            // previous import's choice.
            selectedImageField = "";
            selectedPackageField = "";
            selectedPackageImageField = "";

            if ((ImportColumnPair<ProjectSubjectField>)cmbImageField.SelectedValue != null) {
                selectedImageField = ((ImportColumnPair<ProjectSubjectField>)cmbImageField.SelectedValue).SourceField.SubjectFieldDisplayName;
            }

            if ((ImportColumnPair<ProjectSubjectField>)cmbPackageField.SelectedValue != null) {
                selectedPackageField = ((ImportColumnPair<ProjectSubjectField>)cmbPackageField.SelectedValue).SourceField.SubjectFieldDisplayName;
            }

            if ((ImportColumnPair<ProjectSubjectField>)cmbPackageImageField.SelectedValue != null) {
                selectedPackageImageField = ((ImportColumnPair<ProjectSubjectField>)cmbPackageImageField.SelectedValue).SourceField.SubjectFieldDisplayName;
            }

            // The progress display comes from the StructureMap container. The info object starts
            // at zero and is passed to the worker to report through.
            var NotificationProgress = StructureMap.ObjectFactory.GetInstance<IShowsNotificationProgress>();
            var NotificationProgressInfo = new NotificationProgressInfo("Import Subject Data", "Importing...", 0);
            NotificationProgressInfo.NotificationProgress = NotificationProgress;
            NotificationProgress.ShowNotification(NotificationProgressInfo);
            NotificationProgressInfo.Update();

            
            // Bundles the mapping collection and the progress info into the single argument that
            // RunWorkerAsync carries to DoWork.
            ImportThreadParameters threadParameters = new ImportThreadParameters();
            threadParameters.ImportColumnPairMappings = this.ImportColumnMappings;
            threadParameters.NotificationProgressInfo = NotificationProgressInfo;
            
        // A new worker is made for each import. DoWork runs on a pool thread, and
        // RunWorkerCompleted is raised back on the UI thread because the worker was started from
        // it.
        BackgroundWorker _importDataWorker = new BackgroundWorker();
            _importDataWorker.DoWork += new DoWorkEventHandler(BeginDataImportThread);
            _importDataWorker.RunWorkerCompleted += ImportDataWorker_RunWorkerCompleted;
            _importDataWorker.RunWorkerAsync(threadParameters);
            
        }

        /// <summary>
        /// Runs on the worker thread. Every UI step goes through Dispatcher.Invoke, and any
        /// exception is caught here, so RunWorkerCompleted sees no error and depends on
        /// ErrorImporting instead.
        /// </summary>
        private void BeginDataImportThread(object sender, DoWorkEventArgs e)
        {
            var param = (ImportThreadParameters)e.Argument;

            try
            {
                // ImportData receives the dispatcher, the progress info and the copied selections,
                // and returns a list of issue messages.
                var ImportIssues =  CurrentFlowProject.ImportData(param.ImportColumnPairMappings, _sourceDataTable, param.NotificationProgressInfo, this.Dispatcher, selectedImageDir, selectedImageField, ProjectController.CustomSettings.Force8x10Crop, selectedPackageField, CurrentFlowProject.FlowCatalog, selectedPackageImageField);

                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if(FlowController.CaptureController != null && FlowController.CaptureController.CaptureDockPanel.GroupPanel.lstGroups.HasItems){
                        //only call groupchanged if there are group items in the capture debug initially you get a weird error
                        FlowController.CaptureController.CaptureDockPanel.GroupPanel.GroupChanged();
                    }
                    // Each issue is logged and shown in its own modal box, so three issues mean
                    // three dialogs one after another.
                    foreach (var issue in ImportIssues)
                    {
                        logger.Error("DATA IMPORT ERROR: " + issue);
                        new FlowMessageBox("DATA IMPORT ERROR", issue){CancelButtonVisible = false}.ShowDialog();
                    }
                }));
            }
            catch (Exception ex)
            {
                // Invoke is synchronous, so the worker waits here until the error dialog is
                // closed. Only then does DoWork return and completion follow.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ErrorImporting = true;
                    new FlowMessageBox("Error Importing", ex.Message) { CancelButtonVisible = false }.ShowDialog();
                    logger.ErrorException("Error Importing", ex);
                    param.NotificationProgressInfo.Update("Error: " + ex.Message);
                    param.NotificationProgressInfo.ShowDoneButton();
                }));
            }
        }
        

        /// <summary>
        /// Runs after DoWork returns, and therefore after every dialog has been closed. On error,
        /// only the panel is re-enabled and the mappings are kept, so the user can retry. On
        /// success, the selections are cleared and the view moves to capture.
        /// </summary>
        private void ImportDataWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (ErrorImporting)
            {
                FlowController.ApplicationPanel.IsEnabled = true;
                return;
            }

            logger.Info("Data import worker completed");
            FlowController.ApplicationPanel.IsEnabled = true;

            ClearSelections();

            // Switches to capture and refreshes the saved subject count.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                FlowController.Capture();
                ProjectController.UpdatedSavedSubjectCount();
            }));
        }

        /// <summary>
        /// Toggles the required flag on all mapped non-name destinations together. If any of them
        /// is not required, all become required; only when every one already is required are all
        /// cleared. For example, flags true and false become true and true, and a second click
        /// makes them false and false.
        /// </summary>
        private void ToggleIsRequired_Click(object sender, RoutedEventArgs e)
        {
            bool isRequired = false;
            
            var importColumnPairs = ImportColumnMappings.Where(m => m.DestinationField != null && !m.DestinationFieldIsName);
            
            // On first click, set all the appropriate fields to true
            foreach (var column in importColumnPairs)
            {
                if (!column.DestinationField.IsRequiredField)
                {
                    isRequired = true;
                    break;
                }
            }

            // Set all to the value, deselect on subsequent clicks
            foreach (var column in importColumnPairs)
                column.DestinationField.IsRequiredField = isRequired;

        }

        /// <summary>
        /// The checkbox's Tag carries its field. When the box is checked, every other mapped
        /// non-name destination whose description differs from that field loses its scan-key flag.
        /// </summary>
        private void IsScanKey_Check(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = e.OriginalSource as CheckBox;
            if (checkBox != null)
            {
                var parameter = checkBox.Tag as ProjectSubjectField;

                if (parameter != null)
                {
                    foreach (var column in ImportColumnMappings.Where(m => m.DestinationField != null && !m.DestinationFieldIsName))
                    {
                        if (parameter.ProjectSubjectFieldDesc != column.DestinationField.ProjectSubjectFieldDesc)
                        {
                            column.DestinationField.IsScanKeyField = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works the same way as ToggleIsRequired_Click, but on the prominent flag.
        /// </summary>
        private void ToggleIsProminentField_Click(object sender, RoutedEventArgs e)
        {
            bool isProminent = false;
            
            var importColumnPairs = ImportColumnMappings.Where(m => m.DestinationField != null && !m.DestinationFieldIsName);
            
            // On first click, set all the appropriate fields to true
            foreach (var column in importColumnPairs)
            {
                if (!column.DestinationField.IsProminentField)
                {
                    isProminent = true;
                    break;
                }
            }

            // Set all to the value, deselect on subsequent clicks
            foreach (var column in importColumnPairs)
                column.DestinationField.IsProminentField = isProminent;
        }

        /// <summary>
        /// Works like the other toggles, but it includes name destinations as well.
        /// </summary>
        private void ToggleIsSearchable_Click(object sender, RoutedEventArgs e)
        {
            bool searchable = false;

            var importColumnPairs = ImportColumnMappings.Where(m => m.DestinationField != null);

            // On first click, set all the appropriate fields to true
            foreach (var column in importColumnPairs)
            {
                if (!column.DestinationField.IsSearchableField)
                {
                    searchable = true;
                    break;
                }
            }

            // Set all to the value, deselect on subsequent clicks
            foreach (var column in importColumnPairs)
                column.DestinationField.IsSearchableField = searchable;
        }

        /// <summary>
        /// A CommandParameter of "True" means comma; any other value means the other delimiter. A
        /// change made while a file is chosen goes through Reset, which empties the grid until the
        /// next preview.
        /// </summary>
        private void DelimiterRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.CommandParameter != null)
            {
                var commaDelimited = radioButton.CommandParameter.ToString() == "True";

                // Only refresh the data presented if there is a file source
                if (commaDelimited != _commaDelimited && !string.IsNullOrEmpty(txtSourceDataFileName.Text))
                {
                    Reset(txtSourceDataFileName.Text);
                }

                // Stored after the check so that the comparison above uses the previous choice.
                _commaDelimited = commaDelimited;
                logger.Info("Delemiter radio button checked in Data Import: iscommaDelimited={0}", commaDelimited);
            }
        }

        private void chkHasColumnHeaders_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Has Column Headers checkbox in Data Import");
            // The header flag changes which row holds the column names, so the source is read and
            // mapped again.
            PreviewData();
        }

        private void btnSelectImageDir_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Selecting Image Directory in Data Import");
            // An image folder is only asked for once a source file is chosen.
            if (string.IsNullOrEmpty(txtSourceDataFileName.Text))
            {
                new FlowMessageBox("Select Import File", "Please select an import file before you select an image directory") { CancelButtonVisible = false }.ShowDialog();
                return;
            }
            var startPath = FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder;

            // The folder picker opens at the last browsed folder, and a confirmed choice becomes
            // the new last browsed folder.
            var dialog = new CommonOpenFileDialog {InitialDirectory = startPath, IsFolderPicker = true};
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                txtImageDir.Text = dialog.FileName;
                FlowMasterDataContext.PreferenceManager.Application.LastBrowsedFolder = dialog.FileName;
            }
        }

        private void btnDeleteMapping_Click(object sender, RoutedEventArgs e)
        {
            // Deleting a mapping clears its destination field rather than removing the source
            // column from the list.
            var mapping = (sender as Button).DataContext as ImportColumnPair<ProjectSubjectField>;
            ImportColumnMappings.AssignDestinationField(mapping, null);
            logger.Info("Clicked to delete mapping in Data Import: source='{0}' destination='{1}'", mapping.SourceField, mapping.DestinationField);
        }

        /// <summary>
        /// Carries the worker's argument from the UI thread to DoWork.
        /// </summary>
        private class ImportThreadParameters
        {
            public ImportColumnPairCollection<ProjectSubjectField> ImportColumnPairMappings;
            public NotificationProgressInfo NotificationProgressInfo;
        }
    }
}
