/*
 * Builds a C1Report layout in code from a FlowReportView and picks one of three layouts from the
 * view's report name. The three layouts are an order form of studio and form-field rows, grids of
 * barcode cards for existing subjects or for fresh tickets, and a tabular report driven by a
 * DataTable. In the tabular report, each column's extended properties (IsGroupField, HideColumn,
 * IsNumeric, CalculationExpression, Format and others) control grouping, visibility, alignment and
 * totals. Generate is the entry point: it clears the report, copies the view's table into the
 * report's recordset, then calls the page footer, header, detail and report footer builders in a
 * fixed order. That order matters because CreateGroups sets the shared group indent that later
 * builders read, and because each DataColumn's measured width is cached on the column so captions,
 * values and totals line up. All positions and sizes are in twips.
 */
using C1.C1Report;
using Flow.Schema.Common;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.Reports;
using Flow.Lib.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Globalization;


namespace Flow.Controller.Reports
{
    /// <summary>
    /// A C1Report subclass whose field layout is rebuilt on each Generate call; the constructor
    /// only fixes paper, font, orientation and margins and registers the page event handlers.
    /// </summary>
    public class FlowReport : C1Report
    {
        /// <summary>
        /// Horizontal offset in twips where data columns start, 200 per grouping level. Only
        /// CreateGroups sets it; the tabular detail and the report footer read it afterwards so
        /// totals sit under their columns. It is 0 until CreateGroups runs.
        /// </summary>
        private double _groupIndent;

        /// <summary>
        /// When both this and ApplicableSubjects are non-null, the subject-field CreateDetail
        /// overload uses them as given and skips its own order-filter pass.
        /// </summary>
        public List<OrderPackage> ApplicablePackages;
        public List<Subject> ApplicableSubjects;

        /// <summary>
        /// Source of nearly every setting the builders read. The parameterless constructor leaves
        /// it null, so it must be assigned before Generate or any of the pass-through properties
        /// below are used.
        /// </summary>
        public FlowReportView FlowReportView { get; set; }

        /// <summary>
        /// These flags read straight through to FlowReportView on every access; nothing is cached
        /// on the report.
        /// </summary>
        public bool DoGroupSort
        {
            get { return FlowReportView.DoGroupSort; }
        }

        public bool ShowGroupByValue
        {
            get { return FlowReportView.ShowGroupByValue; }
        }

        public bool ShowReportName
        {
            get { return FlowReportView.ShowReportName; }
        }

        public bool ShowProjectName
        {
            get { return FlowReportView.ShowProjectName; }
        }

        public Organization ShippingOrganization
        {
            get { return FlowReportView.ShippingOrganization; }
        }

        /// <summary>
        /// Shown as the Order Number value on the order form and keeps its default unless a caller
        /// assigns it.
        /// </summary>
        public string OrderNumber = "None";
        /// <summary>
        /// Shown as the Sort Order value on the order form; it is display text only and sorts
        /// nothing here.
        /// </summary>
        public string SortString = "LastName, FirstName";

        public FlowReport()
        {

        }

        /// <summary>
        /// Sets up paper, font and page geometry once; the fields themselves are added later by
        /// Generate.
        /// </summary>
        public FlowReport(FlowReportView reportView)
            : this()
        {
            this.FlowReportView = reportView;

            // Always use Letter Paper size. Never default to the printer's page size.
            this.C1Document.PageLayout.PageSettings.UsePrinterPaperSize = false;
            this.C1Document.PageLayout.PageSettings.PaperKind = PaperKind.Letter;

            this.Clear();
            this.Font.Name = "Tahoma";
            this.Font.Size = 9;

            Layout l = this.Layout;
            l.Orientation = reportView.Orientation;
            // Page width follows orientation: portrait is 8.5 in (12240 twips at 1440 per inch)
            // and landscape 11 in (15840). Right-aligned header fields and full-width divider
            // lines are placed from this width.
            l.Width = (l.Orientation == OrientationEnum.Portrait ? (8.5 * Constants.TWIPS_PER_INCH) : (11 * Constants.TWIPS_PER_INCH));
            // Half-inch margins on all sides; CreateBarcodeLayouts replaces them for card sheets.
            l.MarginTop = 0.5 * Constants.TWIPS_PER_INCH;
            l.MarginLeft = 0.5 * Constants.TWIPS_PER_INCH;
            l.MarginBottom = 0.5 * Constants.TWIPS_PER_INCH;
            l.MarginRight = 0.5 * Constants.TWIPS_PER_INCH;

            // StartPage re-shows the page header on every page; EndPage is hooked but has an empty
            // body.
            this.StartPage += new ReportEventHandler(FlowReport_StartPage);
            this.EndPage += new ReportEventHandler(FlowReport_EndPage);
        }

        #region LifeCycle Event Handlers

        /// <summary>
        /// Runs as each page starts and makes the page header section visible, so the header built
        /// by CreatePageHeader appears on every page.
        /// </summary>
        private void FlowReport_StartPage(object sender, ReportEventArgs e)
        {
            Section ph = this.Sections[SectionTypeEnum.PageHeader];
            ph.Visible = true;

        }


        private void FlowReport_EndPage(object sender, ReportEventArgs e)
        {
        }

        #endregion
        #region Report Construction

        /// <summary>
        /// Adds one underlined caption per column to the report header, laid out left to right, but
        /// only for ungrouped tables. Grouped tables get their captions from the innermost group
        /// header instead. Numeric columns are right-aligned so their captions sit over
        /// right-aligned values.
        /// </summary>
        private void CreateReportHeader(DataTable dataSource)
        {

            Section header = this.Sections[SectionTypeEnum.Header];
            header.Height = Constants.TWIPS_PER_INCH * .50;

            // Despite its name, top holds the running horizontal position: each caption starts
            // where the previous column's width ended.
            double top = 0.0;
            if ((dataSource != null) && (dataSource.ExtendedProperties.ContainsKey("HasGroupings") == false))
            {
                foreach (DataColumn column in dataSource.Columns)
                {

                    // Width comes from the measurement cached on the column, so these captions
                    // share their widths with the detail columns.
                    double width = GetColumnWidthInTwips(column, 6, false);
                    Field field = header.Fields.Add("H" + column.Ordinal.ToString(), column.Caption, top, 1720, width, 250);
                    field.Font.Underline = true;
                    field.Align = FieldAlignEnum.LeftTop;
                    if (column.ExtendedProperties.ContainsKey("IsNumeric"))
                    {
                        field.Align = FieldAlignEnum.RightTop;
                    }
                    top += width;
                }
            }
        }

        /// <summary>
        /// Builds the report-level totals row: a bold label, a divider across the page, and one
        /// calculated total for each column that carries a CalculationExpression, all 120 twips
        /// below the section top. A null table adds nothing.
        /// </summary>
        private void CreateReportFooter(DataTable dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            Section footer = this.Sections[SectionTypeEnum.Footer];
            footer.Height = 500;
            footer.Visible = true;

            // Starts at the group indent exactly as the tabular detail does, so each total lands
            // under its own column.
            double left = _groupIndent;

            //Buffer line and "Report Totals line
            Field field = footer.Fields.Add("RptTotals", "\"Report Totals: \"", 0, 120, Constants.TWIPS_PER_INCH * 3.0, 250);
            // Calculated turns the quoted text into an expression, which evaluates to the literal
            // label.
            field.Calculated = true;
            field.Font.Bold = true;
            field.Align = FieldAlignEnum.LeftTop;

            // A 20-twip-high field spanning the layout width, with a forward slant and a solid
            // black border, draws the divider.
            field = footer.Fields.Add("RptFooterLine", "", 0, 120, this.Layout.Width, 20);
            field.LineSlant = LineSlantEnum.Forward;
            field.BorderStyle = BorderStyleEnum.Solid;
            field.BorderColor = System.Windows.Media.Colors.Black;

            foreach (DataColumn column in dataSource.Columns)
            {
                double width = GetColumnWidthInTwips(column, 6, false);

                // Grouped and hidden columns take no space in the detail, so they are skipped here
                // as well. Visible columns advance left even when they have no total, which keeps
                // later totals aligned.
                if (column.ExtendedProperties.ContainsKey("IsGroupField") == false && column.ExtendedProperties.ContainsKey("HideColumn") == false)
                {
                    if (column.ExtendedProperties.ContainsKey("CalculationExpression"))
                    {
                        // The expression text comes from the column's extended properties and is
                        // handed to the report engine unchanged, to be evaluated in the report
                        // footer.
                        string expression = column.ExtendedProperties["CalculationExpression"].ToString();
                        field = footer.Fields.Add("RF", expression, left, 120, width, 250);
                        field.Calculated = true;
                        field.Font.Bold = true;
                        field.Align = FieldAlignEnum.RightTop;
                        // An optional Format property replaces the default display format of the
                        // total.
                        if (column.ExtendedProperties.ContainsKey("Format"))
                        {
                            field.Format = column.ExtendedProperties["Format"].ToString();
                        }
                    }

                    left += width;
                }
            }
        }

        /// <summary>
        /// Fills the page header. The title and project name go on the left, each optional.
        /// Customer and organization names are right-aligned in a 3-inch block. One named report
        /// gets an order-source line, and ungrouped tables get a caption row. The order form calls
        /// this with null and gets only the name fields.
        /// </summary>
        private void CreatePageHeader(DataTable dataSource)
        {
            Section header = this.Sections[SectionTypeEnum.PageHeader];
            header.Height = 1020;

            header.Visible = true;

            // Left-hand lines are stacked 240 twips apart: title at 0, project at 240, order
            // source at 480.
            Field field;
            if (this.ShowReportName)
            {
                field = header.Fields.Add("PHTitle", this.FlowReportView.ReportTitle, 0, 0, 8000, Constants.TWIPS_PER_INCH * 0.5);
                field.Font.Bold = true;
                field.Align = FieldAlignEnum.LeftTop;
            }

            if (this.ShowProjectName)
            {
                field = header.Fields.Add("PHProject", this.FlowReportView.FlowProject.FullProjectDisplayName, 0, 240, 8000, Constants.TWIPS_PER_INCH * 0.5);
                field.Font.Bold = true;
                field.Align = FieldAlignEnum.LeftTop;
            }

            // Only the report with this exact name shows order source, and it reads the first row
            // alone: a non-empty IQOrderID or WebOrderID in row 0 changes the label for the whole
            // report.
            if (FlowReportView.ReportName == "Subject Orders Summary")
            {
                if (dataSource.Columns.Contains("IQOrderID"))
                {
                    string IQdata = "Order Source: Flow";
                    // ToString on a DBNull cell returns an empty string, so a missing ID counts as
                    // empty and the default label stays.
                    if (string.IsNullOrEmpty(dataSource.Rows[0]["IQOrderID"].ToString()) == false)
                    {
                        IQdata = "Order Source: NordaTia";
                    }
                    field = header.Fields.Add("HIQOrderID", IQdata, 0, 480, 8000, Constants.TWIPS_PER_INCH * 0.5);
                    field.Font.Bold = false;
                    field.Align = FieldAlignEnum.LeftTop;
                }

                if (dataSource.Columns.Contains("WebOrderID"))
                {
                    string Web = "Order Source: Flow";
                    if (string.IsNullOrEmpty(dataSource.Rows[0]["WebOrderID"].ToString()) == false)
                    {
                        Web = "Order Source: Web";
                    }
                    field = header.Fields.Add("HWebOrderID", Web, 0, 480, 8000, Constants.TWIPS_PER_INCH * 0.5);
                    field.Font.Bold = false;
                    field.Align = FieldAlignEnum.LeftTop;
                }
            }

            // The right-hand block starts 3 inches before the layout width; in portrait that is
            // 12240 - 4320 = 7920 twips.
            field = header.Fields.Add("PHStudio", FlowReportView.FlowProject.Customer.OrganizationName, this.Layout.Width - (Constants.TWIPS_PER_INCH * 3), 0, Constants.TWIPS_PER_INCH * 3, 240);
            field.Align = FieldAlignEnum.RightTop;

            field = header.Fields.Add("PHOrganization", FlowReportView.FlowProject.Organization.OrganizationName, this.Layout.Width - (Constants.TWIPS_PER_INCH * 3), 240, Constants.TWIPS_PER_INCH * 3, 240);
            field.Align = FieldAlignEnum.RightTop;

            double top = 0.0;
            // Caption row for ungrouped tables. Hidden columns are skipped and take no width,
            // matching the detail row, and top again holds the running x position.
            if ((dataSource != null) && (dataSource.ExtendedProperties.ContainsKey("HasGroupings") == false))
            {
                foreach (DataColumn column in dataSource.Columns)
                {
                    if (column.ExtendedProperties.ContainsKey("HideColumn") == false)
                    {
                        double width = GetColumnWidthInTwips(column, 6, false);
                        // Captions start 0.5 in down in an 840-twip-tall box and are centered
                        // vertically within it; numeric ones are right-aligned.
                        field = header.Fields.Add("H" + column.Ordinal.ToString(), column.Caption, top, Constants.TWIPS_PER_INCH * 0.5, width, 840);

                        field.Font.Underline = true;

                        field.Align = FieldAlignEnum.LeftMiddle;
                        if (column.ExtendedProperties.ContainsKey("IsNumeric"))
                        {
                            field.Align = FieldAlignEnum.RightMiddle;
                        }
                        top += width;
                    }
                }
            }
        }

        /// <summary>
        /// Default page footer: no left offset, 250 twips tall, with a divider line.
        /// </summary>
        private void CreatePageFooter()
        {
            CreatePageFooter(0, 250, true);
        }

        /// <summary>
        /// Page footer with the render time on the left, the project name centered and page
        /// numbering on the right. leftPad shifts all three fields, and bottomPad sets both the
        /// section height and the field heights. The barcode sheets pass 600 and 1/8 inch (180
        /// twips) and no divider.
        /// </summary>
        private void CreatePageFooter(double leftPad, double bottomPad, bool showDivider)
        {
            Section footer = this.Sections[SectionTypeEnum.PageFooter];
            footer.Height = bottomPad;
            footer.Visible = true;

            Field field;

            // Now is a report expression, so the field shows the time of rendering rather than
            // fixed text.
            field = footer.Fields.Add("FldFtrLeft", "Now", 0 + leftPad, 0, 4000, (bottomPad));
            field.Calculated = true;
            field.Align = FieldAlignEnum.LeftMiddle;
            field.Width = Constants.TWIPS_PER_INCH * 4;

            // The project name is wrapped in quotes so the engine treats it as a string literal
            // rather than as an expression.
            field = footer.Fields.Add("FldFtrCenter", "\"" + FlowReportView.FlowProject.FlowProjectName + "\"", 0 + leftPad, 0, this.Layout.Width, (bottomPad));
            field.Calculated = true;
            field.Align = FieldAlignEnum.CenterMiddle;
            // Width is trimmed to run from the field's left edge to the layout width, so the
            // centering is relative to the padded area.
            field.Width = this.Layout.Width - field.Left;

            // Starts 4000 twips right of the pad, and its width becomes Layout.Width - 4000 -
            // leftPad. With a 600 pad in portrait that is 12240 - 4600 = 7640, and the text is
            // right-aligned inside it.
            field = footer.Fields.Add("FldFtrRight", "\"Page \" & Page & \" of \" & Pages", 4000 + leftPad, 0, 4000, (bottomPad));
            field.Calculated = true;
            field.Align = FieldAlignEnum.RightMiddle;
            field.Width = this.Layout.Width - field.Left;


            if (showDivider)
            {

                // The divider sits at the top of the footer, 20 twips high, across the layout
                // width.
                field = footer.Fields.Add("FldLine", "", 0 + leftPad, 0, this.Layout.Width, 20);
                field.LineSlant = LineSlantEnum.Forward;
                field.BorderStyle = BorderStyleEnum.Solid;
                field.BorderColor = System.Windows.Media.Colors.Black;
            }
        }

        /// <summary>
        /// Builds the order form. A fixed block of studio, contact, order number, sort order and
        /// ship-to rows comes first, then one row per order-form field. Each row is a bold label at
        /// 0 and a value at 4500 twips, rows advance 350 twips, and a light gray 311-twip band is
        /// laid under every other row.
        /// </summary>
        private void CreateDetail(FlowProject flowProject)
        {
            // With a null table, the page header gets only the title, project and organization
            // names and no caption row.
            CreatePageHeader(null);

            double top = 0;

            Section detail = this.Sections[SectionTypeEnum.Detail];
            detail.Height = 0.50 * Constants.TWIPS_PER_INCH;
            detail.Visible = true;

            // First throws InvalidOperationException when no organization matches the project's
            // StudioID.
            Organization studio = flowProject.FlowMasterDataContext.Organizations.Where(o => o.OrganizationID == (int)flowProject.StudioID).First();

            Field field;


            // Gray bands span 11000 twips; in the fixed block they fall on the studio name,
            // contact name, contact email and sort order rows.
            field = detail.Fields.Add("UnderLine", "", 0, top, 11000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = false;
            field.Height = 311;
            field.BackColor = System.Windows.Media.Colors.LightGray;
            field.Align = FieldAlignEnum.LeftMiddle;

            field = detail.Fields.Add("FieldName", "Studio Name:", 0, top, 4000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = true;
            field.Align = FieldAlignEnum.LeftTop;

            field = detail.Fields.Add("FieldValue", studio.OrganizationName, 4500, top, 6000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = false;
            field.Align = FieldAlignEnum.LeftTop;

            // Each fixed row sits 350 twips below the previous one.
            top += 350;
            field = detail.Fields.Add("FieldName", "Account Number:", 0, top, 4000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = true;
            field.Align = FieldAlignEnum.LeftTop;

            field = detail.Fields.Add("FieldValue", studio.LabCustomerID, 4500, top, 6000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = false;
            field.Align = FieldAlignEnum.LeftTop;

            top += 350;

            field = detail.Fields.Add("UnderLine", "", 0, top, 11000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = false;
            field.Height = 311;
            field.BackColor = System.Windows.Media.Colors.LightGray;
            field.Align = FieldAlignEnum.LeftMiddle;

            field = detail.Fields.Add("FieldName", "Contact Name:", 0, top, 4000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = true;
            field.Align = FieldAlignEnum.LeftTop;

            field = detail.Fields.Add("FieldValue", studio.OrganizationContactName, 4500, top, 6000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = false;
            field.Align = FieldAlignEnum.LeftTop;

            top += 350;
            field = detail.Fields.Add("FieldName", "Contact Phone:", 0, top, 4000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = true;
            field.Align = FieldAlignEnum.LeftTop;

            field = detail.Fields.Add("FieldValue", studio.OrganizationContactPhone, 4500, top, 6000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = false;
            field.Align = FieldAlignEnum.LeftTop;

            top += 350;

            field = detail.Fields.Add("UnderLine", "", 0, top, 11000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = false;
            field.Height = 311;
            field.BackColor = System.Windows.Media.Colors.LightGray;
            field.Align = FieldAlignEnum.LeftMiddle;

            field = detail.Fields.Add("FieldName", "Contact Email:", 0, top, 4000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = true;
            field.Align = FieldAlignEnum.LeftTop;

            field = detail.Fields.Add("FieldValue", studio.OrganizationContactEmail, 4500, top, 6000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = false;
            field.Align = FieldAlignEnum.LeftTop;

            top += 350;

            field = detail.Fields.Add("FieldName", "Order Number:", 0, top, 4000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = true;
            field.Align = FieldAlignEnum.LeftTop;

            field = detail.Fields.Add("FieldValue", OrderNumber, 4500, top, 6000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = false;
            field.Align = FieldAlignEnum.LeftTop;

            top += 350;

            field = detail.Fields.Add("UnderLine", "", 0, top, 11000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = false;
            field.Height = 311;
            field.BackColor = System.Windows.Media.Colors.LightGray;
            field.Align = FieldAlignEnum.LeftMiddle;

            field = detail.Fields.Add("FieldName", "Sort Order:", 0, top, 4000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = true;
            field.Align = FieldAlignEnum.LeftTop;

            field = detail.Fields.Add("FieldValue", SortString, 4500, top, 6000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = false;
            field.Align = FieldAlignEnum.LeftTop;

            top += 350;
            field = detail.Fields.Add("FieldName", "Ship To:", 0, top, 4000, 0.50 * Constants.TWIPS_PER_INCH);
            field.Visible = true;
            field.CanGrow = true;
            field.Font.Size = 10;
            field.Font.Bold = true;
            field.Align = FieldAlignEnum.LeftTop;

            // With a shipping organization, ship-to takes three rows: name, first address line,
            // then city, state and zip. Without one, the label stands alone and a single row is
            // skipped.
            if (ShippingOrganization != null)
            {
                field = detail.Fields.Add("FieldValue", ShippingOrganization.OrganizationName, 4500, top, 6000, 0.50 * Constants.TWIPS_PER_INCH);
                field.Visible = true;
                field.CanGrow = true;
                field.Font.Size = 10;
                field.Font.Bold = false;
                field.Align = FieldAlignEnum.LeftTop;

                top += 350;

                field = detail.Fields.Add("FieldValue", ShippingOrganization.OrganizationShippingAddressLine1, 4500, top, 6000, 0.50 * Constants.TWIPS_PER_INCH);
                field.Visible = true;
                field.CanGrow = true;
                field.Font.Size = 10;
                field.Font.Bold = false;
                field.Align = FieldAlignEnum.LeftTop;

                top += 350;

                // City and state code are joined with a comma and space, then the zip code follows
                // after one space.
                field = detail.Fields.Add("FieldValue", ShippingOrganization.OrganizationShippingCity + ", " + ShippingOrganization.OrganizationShippingStateCode + " " + ShippingOrganization.OrganizationShippingZipCode, 4500, top, 6000, 0.50 * Constants.TWIPS_PER_INCH);
                field.Visible = true;
                field.CanGrow = true;
                field.Font.Size = 10;
                field.Font.Bold = false;
                field.Align = FieldAlignEnum.LeftTop;

                top += 350;
            }
            else
            {
                top += 350;
            }

            // rows counts form fields only, so the banding pattern restarts with the first form
            // field regardless of the fixed block above.
            int rows = 0;
            // Form fields print in ascending SortOrder.
            foreach (var fieldData in flowProject.FlowProjectDataContext.OrderFormFieldLocalList.OrderBy(o => o.SortOrder))
            {
                double width = 6000;
                // Estimates how many lines the value wraps into at 6000 twips. The measurement
                // uses the same number of X characters, so it tracks length rather than the real
                // glyphs. For example, a value measured at 13000 twips gives ceil(2.17) = 3 lines.
                int lines2 = Convert.ToInt32(Math.Ceiling((GetStringWidthInTwips(fieldData.SelectedValue, "Arial", 10, false) / width)));
                // An empty value measures 0 and would give 0 lines; the clamp to 1 keeps every row
                // taking space.
                if (lines2 < 1)
                {
                    lines2 = 1;
                }

                // The test uses the count before it is incremented, so the first, third, fifth and
                // later odd-numbered form fields get a band.
                if (rows++ % 2 == 0)
                {
                    field = detail.Fields.Add("UnderLine", "", 0, top, 11000, 0.50 * Constants.TWIPS_PER_INCH);
                    field.Visible = true;
                    field.CanGrow = true;
                    field.Font.Size = 10;
                    field.Font.Bold = false;
                    // The band grows with the estimated line count, 311 twips per line.
                    field.Height = (311) * lines2;
                    field.BackColor = System.Windows.Media.Colors.LightGray;
                    field.Align = FieldAlignEnum.LeftMiddle;
                }

                detail.Visible = true;
                // KeepTogether asks the engine not to split the detail section across pages.
                detail.KeepTogether = true;

                field = detail.Fields.Add("FieldName", fieldData.FieldName, 0, top, 4000, 0.50 * Constants.TWIPS_PER_INCH);
                field.Visible = true;
                field.CanGrow = true;
                field.Font.Size = 10;
                field.Font.Bold = true;
                field.Align = FieldAlignEnum.LeftTop;

                field = detail.Fields.Add("FieldValue", fieldData.SelectedValue, 4500, top, 6000, 0.50 * Constants.TWIPS_PER_INCH);
                field.Visible = true;
                field.CanGrow = true;
                field.Font.Size = 10;
                field.Font.Bold = false;
                field.Align = FieldAlignEnum.LeftTop;

                // Advances 350 twips per estimated line, for example 1050 for a three-line value,
                // so the next row clears the wrapped text.
                top += 350 * lines2;
            }


        }
        /// <summary>
        /// Chooses which order packages and subjects appear in the per-subject order summary, based
        /// on the project's SelectedReportOrderFilter, then hands both lists to the layout
        /// overload. Preset ApplicableSubjects and ApplicablePackages bypass the filtering.
        /// </summary>
        private void CreateDetail(FlowProject flowProject, IEnumerable<ProjectSubjectField> subjectFields)
        {
            if (ApplicableSubjects != null && ApplicablePackages != null)
            {
                CreateDetail(flowProject, subjectFields, ApplicablePackages, ApplicableSubjects);
                return;
            }

            string reportOrderFilter = flowProject.SelectedReportOrderFilter;
            
            // skipping encodes the filter mode. It is null for the two new-order filters and an
            // order ID taken from a filter containing ' - '. It is "ALL" for any other filter.
            string skipping = "ALL";

            if (reportOrderFilter == "New Orders" ||
                reportOrderFilter == "New Online Orders")
            {
                skipping = null;
            }
            if (reportOrderFilter.Contains(" - "))
            {
                // Splitting on a char array splits at every space and every hyphen, so element 0
                // is the text before the first space or hyphen. For example, 'ORD7 - batch' gives
                // 'ORD7', but 'A-7 - batch' gives 'A'.
                skipping = reportOrderFilter.Split(" - ".ToCharArray())[0];

            }

            List<OrderPackage> applicableOrderPackages = new List<OrderPackage>();
            List<Subject> applicableSubjects = new List<Subject>();
            // Subjects are visited in FormalFullName order, which fixes the order of the summary
            // pages; subject orders marked for deletion are passed over.
            foreach (Subject subject in flowProject.SubjectList.OrderBy(o => o.FormalFullName))
            {
                foreach (SubjectOrder subjectOrder in subject.SubjectOrders)
                {
                    if (subjectOrder.IsMarkedForDeletion == false)
                    {
                        foreach (OrderPackage orderPackage in subjectOrder.OrderPackages)
                        {
                            if (skipping == null)
                            {
                                // New Online Orders keeps online packages that have no LabOrderID
                                // yet.
                                if (reportOrderFilter == "New Online Orders")
                                {
                                    if (orderPackage.IsOnlineOrder && !orderPackage.LabOrderID.HasValue)
                                    {
                                        applicableOrderPackages.Add(orderPackage);
                                        // The Contains check keeps each subject in the list once
                                        // even when several of its packages qualify.
                                        if (!applicableSubjects.Contains(subject))
                                        {
                                            applicableSubjects.Add(subject);
                                        }
                                    }
                                }
                                else
                                {
                                    // New Orders keeps packages whose order history is null or
                                    // empty.
                                    if (orderPackage.OrderHistories == null || orderPackage.OrderHistories.Count < 1)
                                    {
                                        applicableOrderPackages.Add(orderPackage);
                                        if (!applicableSubjects.Contains(subject))
                                        {
                                            applicableSubjects.Add(subject);
                                        }
                                    }
                                }
                            }

                            else if (skipping == "ALL")
                            {
                                // A filter that is neither a new-order filter nor contains ' - '
                                // includes every package.
                                applicableOrderPackages.Add(orderPackage);
                                if (!applicableSubjects.Contains(subject))
                                {
                                    applicableSubjects.Add(subject);
                                }
                            }

                            else
                            {
                                // An empty or one-character ID includes every package. A longer ID
                                // keeps only packages with a history entry carrying that OrderID,
                                // and the package is added once per matching entry. The layout
                                // overload only tests membership, so repeated entries have no
                                // effect there.
                                if (skipping != null && skipping.Length > 1)
                                {
                                    foreach (var it in orderPackage.OrderHistories)
                                    {
                                        if (it.OrderID == skipping)
                                        {
                                            if (!applicableSubjects.Contains(subject))
                                            {
                                                applicableSubjects.Add(subject);
                                            }
                                            applicableOrderPackages.Add(orderPackage);
                                        }
                                    }
                                }
                                else
                                {
                                    if (!applicableSubjects.Contains(subject))
                                    {
                                        applicableSubjects.Add(subject);
                                    }
                                    applicableOrderPackages.Add(orderPackage);
                                }
                            }
                        }
                    }
                }
            }

            CreateDetail(flowProject, subjectFields, applicableOrderPackages, applicableSubjects);
        }


        /// <summary>
        /// Lays out one summary page per subject that has at least one applicable package. A detail
        /// field titled Order Details carries a subreport with its own header showing the title,
        /// project, customer and organization names. The subreport's detail lists the subject's
        /// packages and products, and a footer total is added when prices are shown.
        /// </summary>
        private void CreateDetail(FlowProject flowProject, IEnumerable<ProjectSubjectField> subjectFields, List<OrderPackage> applicableOrderPackages, List<Subject> applicableSubjects)
        {
            bool showPrice = flowProject.ReportShowPrice;

            Section detail = this.Sections[SectionTypeEnum.Detail];
            detail.Height = 0.5 * Constants.TWIPS_PER_INCH;
            detail.Visible = true;

            foreach (Subject subject in applicableSubjects)
            {
                // Only packages in the subject's SubjectOrder.OrderPackageList are matched against
                // the applicable list, by membership, so a package listed twice there still prints
                // once.
                if (subject.SubjectOrder.OrderPackageList.Where(op => applicableOrderPackages.Contains(op)).Count() > 0)
                {
                    detail.Visible = true;
                    detail.KeepTogether = true;

                    Field summaryField = detail.Fields.Add("Summary", "Order Details", 0, 0, 8000, 0.50 * Constants.TWIPS_PER_INCH);
                    summaryField.Visible = true;
                    summaryField.CanGrow = true;
                    summaryField.Font.Size = 14;
                    summaryField.Font.Bold = true;
                    summaryField.Align = FieldAlignEnum.LeftTop;

                    var details = "";
                    // A fresh C1Report per subject; the fields added to its sections below become
                    // that subject's summary.
                    var subreport = new C1Report();
                    Section summaryHeader = subreport.Sections[SectionTypeEnum.Header];
                    Section summaryFooter = subreport.Sections[SectionTypeEnum.Footer];
                    Section summaryDetail = subreport.Sections[SectionTypeEnum.Detail];
                    summaryDetail.Visible = true;
                    summaryDetail.KeepTogether = true;
                    summaryFooter.Visible = true;
                    summaryFooter.KeepTogether = true;
                    summaryHeader.Visible = true;
                    summaryHeader.KeepTogether = true;
                    subreport.ReportName = "Summary";


                    Field field = summaryDetail.Fields.Add("", "Orders for: " + subject.FormalFullName, 0, Constants.TWIPS_PER_INCH * 0.5, 8000, Constants.TWIPS_PER_INCH * 0.5);
                    field.Visible = true;
                    field.CanGrow = true;
                    field.Font.Size = 14;
                    field.Font.Bold = true;
                    field.Align = FieldAlignEnum.LeftTop;
                    var totalOrdervalue = 0m;

                    // Builds one text block. Each package contributes its description, optionally
                    // ' - ' and its price text, a newline, then a tab-indented 'quantity : label'
                    // line per product and a blank line. A package with two products yields 'Pkg',
                    // newline, tab '2 : A', newline, tab '1 : B', then two newlines.
                    foreach (OrderPackage orderPackage in subject.SubjectOrder.OrderPackageList.Where(op => applicableOrderPackages.Contains(op)))
                    {
                        details += orderPackage.ProductPackageDesc;
                        if (showPrice)
                        {
                            details = details + " - " + orderPackage.ExpandedPriceDisplayText;
                        }
                        details += "\n";

                        // ExpandedPrice is summed even when prices are hidden; the total is shown
                        // only when showPrice is set.
                        totalOrdervalue += orderPackage.ExpandedPrice;

                        foreach (OrderProduct orderProduct in orderPackage.OrderProductList)
                        {
                            details = details + "\t" + orderProduct.Quantity.ToString() + " : " + orderProduct.OrderProductLabel + "\n";
                        }
                        details += "\n";
                    }

                    field = summaryDetail.Fields.Add("", details, 150, 1200, 8000, Constants.TWIPS_PER_INCH * 0.5);
                    field.Visible = true;
                    field.CanGrow = true;
                    field.Font.Size = 10;
                    field.Font.Bold = false;
                    field.Align = FieldAlignEnum.LeftTop;

                    if (showPrice)
                    {
                        // Decimal ToString keeps the largest scale among the added values and uses
                        // the current culture, so 20.00 + 25.5 prints 45.50 after the dollar sign.
                        var total = "Report Total: $" + totalOrdervalue.ToString();

                        field = summaryFooter.Fields.Add("", total, 50, 0, 8000, Constants.TWIPS_PER_INCH * 0.5);
                        field.Visible = true;
                        field.CanGrow = true;
                        field.Font.Size = 11;
                        field.Font.Bold = true;
                        field.Align = FieldAlignEnum.LeftTop;
                    }

                    #region Report Header
                    Field field2;
                    field2 = summaryHeader.Fields.Add("FldTitle", this.FlowReportView.ReportTitle, 0, 0, 8000, Constants.TWIPS_PER_INCH * 0.5);
                    field2.Font.Size = 12;
                    field2.Font.Bold = true;
                    field2.Align = FieldAlignEnum.LeftTop;

                    field2 = summaryHeader.Fields.Add("FldProject", this.FlowReportView.FlowProject.FullProjectDisplayName, 0, Constants.TWIPS_PER_INCH * 0.25, 8000, Constants.TWIPS_PER_INCH * 0.5);
                    field2.Font.Bold = true;
                    field2.Align = FieldAlignEnum.LeftTop;

                    // The right-hand fields are placed from this report's layout width, not the
                    // subreport's.
                    field2 = summaryHeader.Fields.Add("FldStudio", this.FlowReportView.FlowProject.Customer.OrganizationName, this.Layout.Width - (Constants.TWIPS_PER_INCH * 3), 0, Constants.TWIPS_PER_INCH * 3, 240);
                    field2.Align = FieldAlignEnum.RightTop;


                    field2 = summaryHeader.Fields.Add("FldOrganization", this.FlowReportView.FlowProject.Organization.OrganizationName, this.Layout.Width - (Constants.TWIPS_PER_INCH * 3), 240, Constants.TWIPS_PER_INCH * 3, 240);
                    field2.Align = FieldAlignEnum.RightTop;
                    #endregion

                    // Attaching the subreport and forcing a page break after its host field puts
                    // each subject on its own page.
                    summaryField.Subreport = subreport;
                    summaryField.ForcePageBreak = ForcePageBreakEnum.After;
                }

            }
        }

        /// <summary>
        /// Builds the tabular layout from a DataTable: the page header captions, optional groups,
        /// then one calculated detail field per visible column. Groups must exist before the column
        /// loop, because the loop adds extra fields to the outermost group header and starts
        /// columns at the indent CreateGroups sets.
        /// </summary>
        private void CreateDetail(DataTable dataSource, bool doGroupSort, bool showGroupByValue, bool showPrice)
        {
            if (dataSource != null)
            {
                //Prepares the Report for Data Column displays
                CreatePageHeader(dataSource);

                //Page Context Grouping and Sorting 
                if (dataSource.ExtendedProperties.ContainsKey("HasGroupings"))
                {
                    CreateGroups(dataSource, doGroupSort, showGroupByValue, showPrice);
                }
            }

            // Detail rows are 500 twips by default, but CanGrow lets wrapped values enlarge them.
            Section detail = this.Sections[SectionTypeEnum.Detail];
            detail.Height = 500;
            detail.Visible = true;
            detail.CanGrow = true;

            Field field;
            double left = _groupIndent;

            // A null table still yields a one-field detail saying there is no data, indented where
            // data would start.
            if (dataSource == null)
            {
                field = detail.Fields.Add("FNoData", "No report data.", left, 0, Constants.TWIPS_PER_INCH * 1.0, 250);
                field.Align = FieldAlignEnum.LeftTop;

                return;
            }

            foreach (DataColumn column in dataSource.Columns)
            {
                // These extra header fields apply only when grouping produced groups. They all go
                // into Groups[0], the first and outermost group's header. Matching uses substring
                // Contains, so any column whose name includes the text triggers a branch.
                if (this.Groups.Count > 0)
                {
                    if (column.ExtendedProperties.ContainsKey("IsPageSubTitle"))
                    {
                        //Override Group's header area to append subtitle
                        Section groupHeader = this.Groups[0].SectionHeader;
                        // Each branch below sets the outermost group header to 40 twips, replacing
                        // the 375 that CreateGroup gave it.
                        groupHeader.Height = 40;

                        // The expression joins an empty string with the column, producing the
                        // current record's value as text.
                        field = groupHeader.Fields.Add("GH2" + column.ColumnName, "\"\" & " + column.ColumnName, 1550, 0, 8000, 10);
                        field.Calculated = true;
                        field.CanGrow = true;
                        field.Font.Bold = true;
                        field.Font.Size = 12;
                        field.Align = FieldAlignEnum.LeftTop;
                    }

                    // Ticket IDs appear at the left of the group header only when groups are not
                    // sorted.
                    if (column.ColumnName.Contains("TicketID") && !doGroupSort)
                    {
                        Section groupHeader = this.Groups[0].SectionHeader;
                        groupHeader.Height = 40;

                        field = groupHeader.Fields.Add("GH2" + column.ColumnName, "\"\" & " + column.ColumnName, 0, 0, 1550, 10);
                        field.Calculated = true;
                        field.CanGrow = true;
                        field.Font.Bold = false;
                        field.Font.Size = 11;
                        field.Align = FieldAlignEnum.LeftTop;
                    }

                    // Ship-to block: a label at 5300, then name, address and city/state values at
                    // 6250 with vertical offsets of 0, 20 and 40 twips.
                    if (column.ColumnName.Contains("ShipName"))
                    {
                        Section groupHeader = this.Groups[0].SectionHeader;
                        groupHeader.Height = 40;

                        field = groupHeader.Fields.Add("GH" + column.ColumnName, "\"Ship To: \"", 5300, 0, 1250, 10);
                        field.Calculated = true;
                        field.CanGrow = true;
                        field.Font.Bold = false;
                        field.Font.Size = 10 ;
                        field.Align = FieldAlignEnum.LeftTop;

                        field = groupHeader.Fields.Add("GH2" + column.ColumnName, "\"\" & " + column.ColumnName, 6250, 0, 8000, 10);
                        field.Calculated = true;
                        field.CanGrow = true;
                        field.Font.Bold = false;
                        field.Font.Size = 10;
                        field.Align = FieldAlignEnum.LeftMiddle;
                    }
                    if (column.ColumnName.Contains("ShipAddress"))
                    {
                        Section groupHeader = this.Groups[0].SectionHeader;
                        groupHeader.Height = 40;

                        field = groupHeader.Fields.Add("GH2" + column.ColumnName, "\"\" & " + column.ColumnName, 6250, 20, 8000, 10);
                        field.Calculated = true;
                        field.CanGrow = true;
                        field.Font.Bold = false;
                        field.Font.Size = 10;
                        field.Align = FieldAlignEnum.LeftMiddle;
                    }
                    if (column.ColumnName.Contains("ShipCityState"))
                    {
                        Section groupHeader = this.Groups[0].SectionHeader;
                        groupHeader.Height = 40;

                        field = groupHeader.Fields.Add("GH2" + column.ColumnName, "\"\" & " + column.ColumnName, 6250, 40, 8000, 10);
                        field.Calculated = true;
                        field.CanGrow = true;
                        field.Font.Bold = false;
                        field.Font.Size = 10;
                        field.Align = FieldAlignEnum.LeftMiddle;
                    }
                    if (column.ColumnName.Contains("IQID"))
                    {
                        Section groupHeader = this.Groups[0].SectionHeader;
                        groupHeader.Height = 40;
                        var IQdata = "Order Source: Flow";
                        // Order source is decided from the first row only. When that row has an
                        // IQID, the label is followed by the column's value at 2400 twips;
                        // otherwise the default label stands alone.
                        if (string.IsNullOrEmpty(dataSource.Rows[0]["IQID"].ToString()) == false)
                        {
                            IQdata = "Order Source: NordaTia - ";
                        }
                        field = groupHeader.Fields.Add("GH2" + IQdata, "\"" + IQdata + "\"", 0, 40, 2400, 10);
                        field.Calculated = true;
                        field.CanGrow = true;
                        field.Font.Bold = false;
                        field.Font.Size = 10;
                        field.Align = FieldAlignEnum.LeftMiddle;
                        if (string.IsNullOrEmpty(dataSource.Rows[0]["IQID"].ToString()) == false)
                        {
                            field = groupHeader.Fields.Add("GH2" + column.ColumnName, "\"\" & " + column.ColumnName, 2400, 40, 2000, 10);
                            field.Calculated = true;
                            field.CanGrow = true;
                            field.Font.Bold = false;
                            field.Font.Size = 10;
                            field.Align = FieldAlignEnum.LeftMiddle;
                        }
                    }
                }

                // IsBold is a presence flag; the key's value is never read.
                bool isBold = false;
                if (column.ExtendedProperties.Contains("IsBold"))
                {
                    isBold = true;
                }

                // The width is cached on the column by its first measurement, so isBold changes it
                // only if no earlier call measured this column. CreatePageHeader, for example,
                // measures first and passes false.
                double width = GetColumnWidthInTwips(column, 6, isBold);

                //Assets non-grouped columns and fields
                if (column.ExtendedProperties.Contains("IsGroupField") == false
                    && column.ExtendedProperties.Contains("HideColumn") == false
                    )
                {
                    // The field text is the column name with Calculated set, so the engine
                    // evaluates it per record and shows that row's value; the 150-twip height
                    // grows with the content.
                    field = detail.Fields.Add("F" + column.Ordinal.ToString(), column.ColumnName, left, 0, width, 150);

                    field.Calculated = true;
                    field.Align = FieldAlignEnum.LeftTop;
                    field.CanGrow = true;

                    // HideDuplicates blanks a value equal to the previous record's, so a run of
                    // equal values prints once.
                    if (column.ExtendedProperties.Contains("HideDuplicates"))
                    {
                        field.HideDuplicates = true;
                    }

                    if (isBold)
                    {
                        field.Font.Bold = true;
                    }

                    if (column.ExtendedProperties.Contains("fontSize"))
                    {
                        // The stored value must be a boxed float; a boxed double or int fails this
                        // unboxing cast with InvalidCastException.
                        field.Font.Size = (float)column.ExtendedProperties["fontSize"];
                    }


                    // SubjectName always hides duplicates, whether or not the column carries the
                    // HideDuplicates property.
                    if(column.ColumnName == "SubjectName")
                    {
                        field.HideDuplicates = true;
                    }
                    //Right Align Numerics
                    if (column.ExtendedProperties.ContainsKey("IsNumeric"))
                    {
                        field.Align = FieldAlignEnum.RightTop;
                    }

                    //Override the default field format
                    if (column.ExtendedProperties.ContainsKey("Format"))
                    {
                        field.Format = column.ExtendedProperties["Format"].ToString();
                    }

                    // Only visible, non-group columns advance left, the same rule the report
                    // footer and the group footers follow.
                    left += width;
                }
            }
        }



        /// <summary>
        /// Lays out camera cards in a grid of frames on each page. Each card shows a name, a ticket
        /// code, the barcode text, the organization and the selected subject fields. The layout key
        /// chooses the default 3-column by 10-row sheet, a 2 by 4 sheet, or a 2 by 5 sheet. The
        /// cards for each grid page go into a new subreport attached to the main detail, and a
        /// change in the page-break field's value also starts a new subreport.
        /// </summary>
        private void CreateBarcodeLayouts(FlowProject flowProject, bool newCardsOnly)
        {
            this.RecordsPerPage = 0;

            string preselectedLayout = flowProject.SelectedReportSubjectBarcodesLayout;

            bool sortedInStack = flowProject.IsReportStackSorted;
            int newTicketBatchSize = flowProject.NewTicketBatchSize;

            double leftMargin = 190;
            double topMargin = 440;
            double rightMargin = 0;
            double bottomMargin = 400;
            double topContentMargin = 100;
            double subjectIdOffset = 2580;
            double secondLeftMargin = 0;

            // Default sheet: 12550 usable twips wide split into 3 columns of about 4183, and 15800
            // - 840 = 14960 twips tall split into 10 rows of 1496.
            double usableWidth = 12740 - (leftMargin + rightMargin);
            double usableHeight = 15800 - (topMargin + bottomMargin);

            //Helper to format multiple records across the page
            double rows = 10;
            double columns = 3;

            float normalFontSize = 10;
            float secondFontSize = 18;
            float smallFontSize = 8;

            double firstSpacing = 250;
            double secondSpacing = 370;
            double thirdSpacing = 170;

            //'-' Barcode Font
            string fontBarcode = "BC C39 2 to 1 Medium";

            int numCardsPerPage = 30;

            // Substring match on the lowercased key; a key naming 10-up does not match this 8-up
            // test.
            if (preselectedLayout.ToLower().Contains("8-up"))
            {
                leftMargin = 720;
                topMargin = 720;
                rightMargin = 720;
                bottomMargin = 600;
                topContentMargin = 100;
                subjectIdOffset = 3000;
                secondLeftMargin = 100;

                // 8-up frames are 9540 / 2 = 4770 twips wide and (15840 - 1320) / 4 = 3630 tall.
                usableWidth = 9540;
                usableHeight = 15840 - topMargin - bottomMargin;

                rows = 4;
                columns = 2;

                normalFontSize = 14;
                secondFontSize = 40;
                smallFontSize = 9;

                firstSpacing = 350;
                secondSpacing = 400;
                thirdSpacing = 200;

                fontBarcode = "BC C39 2 to 1 Narrow";

                numCardsPerPage = 8;
            }

            if (preselectedLayout.ToLower().Contains("10-up"))
            {
                leftMargin = 1220;
                topMargin = 0;
                rightMargin = 220;
                bottomMargin = 1200;
                topContentMargin = 350;
                subjectIdOffset = 3420;
                secondLeftMargin = 1340;

                // 10-up frames are (12240 - 2780) / 2 = 4730 twips wide and (16240 - 1200) / 5 =
                // 3008 tall; secondLeftMargin also shifts fields in later columns right by 1340.
                usableWidth = 12240 - (leftMargin + rightMargin + secondLeftMargin);
                usableHeight = 16240 - topMargin - bottomMargin;

                rows = 5;
                columns = 2;

                normalFontSize = 14;
                secondFontSize = 40;
                smallFontSize = 9;

                firstSpacing = 350;
                secondSpacing = 400;
                thirdSpacing = 200;

                fontBarcode = "BC C39 2 to 1 Narrow";
                base.RecordsPerPage = 0;
                numCardsPerPage = 10;
            }

            // Page margins come from the chosen layout, except the bottom margin, which is set to
            // 150 twips for every layout.
            this.Layout.MarginBottom = 150;
            this.Layout.MarginLeft = leftMargin;
            this.Layout.MarginRight = rightMargin;
            this.Layout.MarginTop = topMargin;

            double currentRow = 0;
            double currentColumn = 0;

            double frameWidth = usableWidth / columns;
            double frameHeight = usableHeight / rows;

            // Vertical offsets inside a frame: the barcode sits at topContentMargin + firstSpacing
            // (350 by default), and the organization at that plus secondSpacing (720 by default).
            double barcodeTop = topContentMargin + firstSpacing;
            double organizationTop = barcodeTop + secondSpacing;


            Section detail = this.Sections[SectionTypeEnum.Detail];

            detail.Visible = true;
            detail.CanGrow = true;
            detail.Repeat = false;

            List<Subject> orderedSubjects = new List<Subject>();

            FlowObservableCollection<Subject> subjectList = flowProject.SubjectList;
            // Subjects are taken in the collection view's current order, each repeated
            // SubjectCopies times, so 2 copies of A and B give A, A, B, B.
            for (int index = 0; index < subjectList.View.Count; index++)
            {
                for (int copies = 0; copies < flowProject.SubjectCopies;copies++)
                {
                    orderedSubjects.Add((Subject)subjectList.View.GetItemAt(index));
                }
            }

            List<Subject> finalOrderedSubjects = new List<Subject>();

            int totalIterationCount = 0;
            // New-ticket mode prints NewTicketBatchSize cards and ignores the subject list.
            if (newCardsOnly)
            {
                totalIterationCount = newTicketBatchSize;
            }
            else
            {
                if(sortedInStack)
                {
                    // Stack sorting fills slot i of page r with subject r + i * pages, so reading
                    // one slot across consecutive pages gives consecutive subjects. With 25
                    // subjects and 10 cards per page, pages = ceil(2.5) = 3, and page 0 holds
                    // subjects 0, 3, 6, ..., 24 followed by a null for index 27.
                    int universalCount = orderedSubjects.Count;
                    int rowNumberOfNumberOfColumns = Convert.ToInt32(Math.Ceiling((double)universalCount / (double)numCardsPerPage));

                    for (int rowNumber = 0; rowNumber < rowNumberOfNumberOfColumns; rowNumber++)
                    {
                        for (int i = 0; i < numCardsPerPage; i++)
                        {
                            int searchIndex = rowNumber + (i * rowNumberOfNumberOfColumns);

                            if (searchIndex < universalCount)
                            {
                                finalOrderedSubjects.Add(orderedSubjects[searchIndex]);
                            }
                            else
                            {
                                // Indexes past the end become null placeholders that still occupy
                                // a grid slot but get no fields, so the list holds pages *
                                // numCardsPerPage entries.
                                finalOrderedSubjects.Add(null);
                            }

                        }
                    }
                }
                else
                {
                    finalOrderedSubjects = orderedSubjects;
                }
                totalIterationCount = finalOrderedSubjects.Count();
            }

            Section subReport = null;

            int count = 0;
            int subReportCount = 0;

            string valuePrevious = "";

            for (int i = 0; i< totalIterationCount; i++)
            {
                // Defaults used for new-ticket cards and for null placeholders: a blank name line
                // and a freshly generated 8-character code.
                var subjectName = "Name: _________________";
                var subjectId = TicketGenerator.GenerateTicketString(8);
                Subject subject = null;

                if (!newCardsOnly)
                {
                    subject = finalOrderedSubjects[i];

                    if(subject != null)
                    {
                        subjectName = subject.FormalFullName;

                        // A subject without a ticket code receives the generated one, and
                        // SubmitChanges persists it through the project data context immediately.
                        // An existing code is reused, so a reprint shows the same code.
                        if (subject.TicketCode == null || subject.TicketCode.Length == 0)
                        {
                            subject.TicketCode = subjectId;
                            flowProject.FlowProjectDataContext.SubmitChanges();
                        }
                        else
                        {
                            subjectId = subject.TicketCode;
                        }
                    }
                }

                bool createNewSubreport = false;

                // Page-break grouping applies only to unsorted stacks. The selected field's value
                // is compared with the previous card's, and any change, including to or from null,
                // starts a new subreport.
                if(flowProject.SelectedPageBreakField != null && flowProject.IsReportStackSorted == false)
                {
                    SubjectDatum subjectDatum = subject == null ? null : subject.SubjectData.FirstOrDefault(sd => sd.FieldDesc == flowProject.SelectedPageBreakField.ProjectSubjectFieldDesc);

                    string value = subjectDatum == null || subjectDatum.Value == null ? null : subjectDatum.Value.ToString();


                    if (i == 0)
                    {
                        // The first card only seeds the comparison value and never starts a break.
                        valuePrevious = value;
                    }

                    if(i > 0 && value != valuePrevious)
                    {
                        createNewSubreport = true;
                        valuePrevious = value;
                    }
                }

                // A new subreport starts at the top-left frame of each grid page and whenever the
                // break value changes.
                if ((currentRow == 0 && currentColumn == 0) || createNewSubreport)
                {
                    subReportCount++;
                    // The host field starts at 1 by 1 twip and is set to grow.
                    Field subReportField = detail.Fields.Add("FSummary " + subReportCount.ToString(), "Camera Cards", 0, 0, 1.0, 1.0); //default Top, left, width, height
                    if (createNewSubreport)
                    {
                        // A break in the middle of a page resets the grid so the new group starts
                        // at the first frame.
                        if(currentRow > 0 || currentColumn > 0)
                        {
                            subReportField.ForcePageBreak = ForcePageBreakEnum.Before;
                            currentRow = 0;
                            currentColumn = 0;
                        }
                    }

                    subReportField.ZOrder = subReportCount;
                    subReportField.Visible = true;
                    subReportField.CanGrow = true;
                    subReportField.Font.Bold = true;
                    subReportField.Align = FieldAlignEnum.LeftTop;

                    // Each grid page is its own C1Report whose detail section receives the card
                    // fields; subReport keeps pointing at that section until the next one starts.
                    C1Report subreport = new C1Report();
                    subReport = subreport.Sections[SectionTypeEnum.Detail];
                    subReport.Repeat = false;
                    subReport.Visible = true;
                    subReportField.Subreport = subreport;
                    subReportField.ForcePageBreak = ForcePageBreakEnum.After;
                    subreport.ReportName = "Camera Cards " + subReportCount.ToString();
                }

                count++;

                // The frame origin comes from the grid position; on the default sheet, column 2 of
                // row 1 is at x of about 8367 and y = 1496.
                double left = currentColumn * frameWidth;
                double top = currentRow * frameHeight;

                //Omit formatting blank rows on final page
                if (subject != null || newCardsOnly)
                {
                    GetStringWidthInTwips(subjectName, "Tacoma", normalFontSize, false);

                    // Fields in columns after the first shift right by secondLeftMargin, which is
                    // 0 on the default sheet.
                    double subjectNameLeft = left;
                    if (currentColumn > 0)
                    {
                        subjectNameLeft += secondLeftMargin;
                    }

                    // Field names include the running card count so each card's fields get
                    // distinct names.
                    Field field = subReport.Fields.Add("F" + count.ToString() + "subname", subjectName, subjectNameLeft, top + topContentMargin, frameWidth, 0.25 * Constants.TWIPS_PER_INCH);
                    field.Align = FieldAlignEnum.LeftTop;
                    field.CanGrow = true;
                    field.Font.Size = normalFontSize;
                    field.HideDuplicates = true;

                    GetStringWidthInTwips(subjectId, "Tacoma", smallFontSize, false);

                    // The ticket code shares the name line, offset subjectIdOffset from the
                    // frame's left edge (2580 twips by default).
                    subjectNameLeft = left + subjectIdOffset;
                    if (currentColumn > 0)
                    {
                        subjectNameLeft += secondLeftMargin;
                    }

                    field = subReport.Fields.Add("Ftxt" + count.ToString() + "subIdView", subjectId, subjectNameLeft, top + topContentMargin, frameWidth, 0.25 * Constants.TWIPS_PER_INCH);
                    field.Align = FieldAlignEnum.LeftTop;
                    field.CanGrow = true;
                    field.Font.Size = smallFontSize;
                    field.HideDuplicates = true;

                    GetStringWidthInTwips("*.NST." + subjectId + "*", fontBarcode, secondFontSize, false);

                    subjectNameLeft = left;
                    if (currentColumn > 0)
                    {
                        subjectNameLeft += secondLeftMargin;
                    }

                    // The barcode text wraps the code in asterisks after a fixed prefix and is
                    // drawn in the barcode font at the layout's large size.
                    field = subReport.Fields.Add("Fbar" + count.ToString() + "subId", "*.NST." + subjectId + "*", subjectNameLeft, top + barcodeTop, frameWidth, 0.25 * Constants.TWIPS_PER_INCH);
                    field.Align = FieldAlignEnum.LeftTop;
                    field.Font.Name = fontBarcode;
                    field.CanGrow = true;
                    field.Font.Size = secondFontSize;
                    field.HideDuplicates = true;

                    string orgName = flowProject.Organization.OrganizationName;

                    GetStringWidthInTwips(orgName, "Tacoma", smallFontSize, false);

                    subjectNameLeft = left;
                    if (currentColumn > 0)
                    {
                        subjectNameLeft += secondLeftMargin;
                    }

                    field = subReport.Fields.Add("F" + count.ToString() + "OrgName", orgName, subjectNameLeft, top + organizationTop, frameWidth, 0.25 * Constants.TWIPS_PER_INCH);
                    field.Align = FieldAlignEnum.LeftTop;
                    field.Font.Bold = true;
                    field.CanGrow = true;
                    field.Font.Size = smallFontSize;
                    field.HideDuplicates = true;

                    int Indexer = 1;
                    // One line per field in the view's SubjectFieldList, stacked thirdSpacing
                    // apart below the organization line; on the default sheet they sit 890, 1060,
                    // 1230 and so on twips below the frame top.
                    foreach (ProjectSubjectField subjectDataField in this.FlowReportView.SubjectFieldList)
                    {
                        string subjectFieldValue = "____________________________";
                        // New-ticket cards show a line to fill in. Subject cards show the value,
                        // or empty text when the field or its value is missing. subject is
                        // non-null here because the enclosing test admits a null subject only in
                        // new-ticket mode.
                        if (!newCardsOnly)
                        {
                            if (subject.SubjectData[subjectDataField.SubjectFieldDisplayName] != null && subject.SubjectData[subjectDataField.SubjectFieldDisplayName].Value != null)
                            {
                                subjectFieldValue = subject.SubjectData[subjectDataField.SubjectFieldDisplayName].Value.ToString();
                            }
                            else
                            {
                                subjectFieldValue = "";
                            }
                        }

                        double subjectFieldLeft = left;
                        if (currentColumn > 0)
                        {
                            subjectFieldLeft += secondLeftMargin;
                        }

                        double subjectFieldValueTop = top + organizationTop + thirdSpacing * Indexer;

                        field = subReport.Fields.Add("F" + count.ToString() + "_" + Indexer.ToString(), subjectDataField.SubjectFieldDisplayName + ": " + subjectFieldValue, subjectFieldLeft, subjectFieldValueTop, frameWidth, 0.25 * Constants.TWIPS_PER_INCH);

                        field.Align = FieldAlignEnum.LeftTop;
                        field.CanGrow = true;
                        field.Font.Size = smallFontSize;
                        field.HideDuplicates = true;
                        Indexer++;
                    }
                }

                // Cards advance left to right, then down. After the last row the row wraps to 0,
                // which starts the next subreport on the following pass; on the default sheet card
                // 31 lands back at row 0, column 0.
                if (currentColumn < columns - 1)
                {
                    currentColumn++;
                }
                else
                {
                    currentColumn = 0;
                    currentRow++;
                }

                if (currentRow > rows - 1)
                {
                    currentRow = 0;
                }
            }
        }

        /// <summary>
        /// Creates one report group per column flagged IsGroupField, in table column order, so the
        /// first flagged column becomes the outermost level. It also sets the shared indent to 200
        /// twips per level, so two levels give 400.
        /// </summary>
        private void CreateGroups(DataTable dataSource, bool doGroupSort, bool showGroupByValue, bool showPrice)
        {
            // how many levels of groups are there?
            IEnumerable<DataColumn> groupFields = from DataColumn c in dataSource.Columns where c.ExtendedProperties.ContainsKey("IsGroupField") select c;
            int numGroupLevels = groupFields.Count();
            _groupIndent = numGroupLevels * 200;

            // build each group
            for (int level = 0; level < numGroupLevels; level++)
            {
                DataColumn groupField = groupFields.ElementAt<DataColumn>(level);
                bool isLastGroupLevel = (level == numGroupLevels - 1);
                // Levels passed to CreateGroup are 1-based, and only the last level gets the
                // column caption row.
                CreateGroup(level + 1, groupField, dataSource, isLastGroupLevel, doGroupSort, showGroupByValue, showPrice);
            }
        }

        /// <summary>
        /// Configures one group: its sort direction, a repeating header with the group label
        /// indented level * 200 twips, and a footer that forces a page break after each group
        /// value. When prices are shown, the footer also holds totals for columns with a
        /// CalculationExpression.
        /// </summary>
        private void CreateGroup(int level, DataColumn field, DataTable dataSource, bool isLastGroupLevel, bool doGroupSort, bool showGroupByValue, bool showPrice)
        {
            double top = 0.0;

            // Create group
            SortEnum groupSortEnum = SortEnum.NoSort;
            if (doGroupSort)
            {
                groupSortEnum = SortEnum.Ascending;
            }

            // The group breaks on the column named by ColumnName, sorted ascending only when
            // doGroupSort is set.
            C1.C1Report.Group group = this.Groups.Add("G" + field.ColumnName, field.ColumnName, groupSortEnum);

            Field groupField;

            //  Create the ColumnName header and footer sections
            Section sectionHeader = group.SectionHeader;
            Section sectionFooter = group.SectionFooter;
            sectionHeader.Height = 375;
            sectionHeader.Visible = true;
            // Repeat reprints the header at the top of each page the group spans.
            sectionHeader.Repeat = true;
            sectionFooter.Height = 500;
            sectionFooter.Visible = true;
            // Each group value ends its page, so the next value starts on a new page.
            sectionFooter.ForcePageBreak = ForcePageBreakEnum.After;




            if (showGroupByValue)
            {
                // With group values shown, the header expression reads 'Region: West' for a Region
                // column holding West; otherwise the header field is empty.
                groupField = sectionHeader.Fields.Add("GH" + field.ColumnName, "\"" + field.ColumnName + ": \" & " + field.ColumnName, level * 200, top, 4.0 * Constants.TWIPS_PER_INCH, 250);
            }
            else
            {
                groupField = sectionHeader.Fields.Add("GH" + field.ColumnName, "", level * 200, top, 4.0 * Constants.TWIPS_PER_INCH, 250);
            }
            groupField.Calculated = true;
            groupField.Font.Bold = true;
            groupField.Align = FieldAlignEnum.LeftTop;


            // Column positions start at the full indent at every level, matching the detail rows.
            double left = _groupIndent;

            foreach (DataColumn column in dataSource.Columns)
            {
                //Assets non-grouped columns and fields
                if (column.ExtendedProperties.ContainsKey("HideColumn") == false)
                {
                    double width = GetColumnWidthInTwips(column, 6, false);

                    if (column.ExtendedProperties.ContainsKey("IsGroupField") == false
                        && column.ExtendedProperties.ContainsKey("HideColumn") == false
                        )
                    {
                        // Only the innermost level carries the caption row, 250 twips down under
                        // the label, and a black line across its footer.
                        if (isLastGroupLevel)
                        {
                            // Dark Separator line
                            groupField = sectionFooter.Fields.Add("FldLine", "", 0, top, this.Layout.Width, 20);
                            groupField.LineSlant = LineSlantEnum.Forward;
                            groupField.BorderStyle = BorderStyleEnum.Solid;
                            groupField.BorderColor = System.Windows.Media.Colors.Black;

                            groupField = sectionHeader.Fields.Add("GH" + level.ToString() + "F" + column.Ordinal.ToString(), column.Caption, left, 250, width, 250);

                            groupField.Font.Underline = true;
                            if (column.ExtendedProperties.ContainsKey("IsNumeric"))
                            {
                                groupField.Align = FieldAlignEnum.RightTop;
                            }
                        }

                        if (showPrice && column.ExtendedProperties.ContainsKey("CalculationExpression"))
                        {

                            string expression = column.ExtendedProperties["CalculationExpression"].ToString();

                            if (showGroupByValue)
                            {
                                // The totals label reads like 'Totals for Region: West' when group
                                // values are shown, otherwise 'Total: '.
                                groupField = sectionFooter.Fields.Add("GF" + field.ColumnName, "\"Totals for " + field.ColumnName + ": \" & " + field.ColumnName, level * 200, top, 4.0 * Constants.TWIPS_PER_INCH, 250);
                            }
                            else
                            {
                                groupField = sectionFooter.Fields.Add("GF" + field.ColumnName, "\"Total: \"", level * 200, top, 4.0 * Constants.TWIPS_PER_INCH, 250);
                            }
                            groupField.Calculated = true;
                            groupField.Font.Bold = true;
                            groupField.Align = FieldAlignEnum.LeftTop;

                            // The total sits under its column at the same left as the detail
                            // field, right-aligned and using the column's Format if present; its
                            // expression is evaluated in this group's footer.
                            groupField = sectionFooter.Fields.Add("GF" + level.ToString() + "F" + column.Ordinal.ToString(), expression, left, top, width, 250);
                            groupField.Calculated = true;
                            groupField.Font.Bold = true;
                            groupField.Align = FieldAlignEnum.RightTop;
                            if (column.ExtendedProperties.ContainsKey("Format"))
                            {
                                groupField.Format = column.ExtendedProperties["Format"].ToString();
                            }
                        }
                        // As in the detail, only visible non-group columns advance the position.
                        left += width;
                    }
                }
            }
        }


        #endregion

        #region Helper Methods

        /// <summary>
        /// Clears the layout first, so repeated calls rebuild the report instead of adding to it,
        /// then returns this report.
        /// </summary>
        public C1Report Generate()
        {
            // Clear
            this.Clear();

            DataTable dataSource = FlowReportView.DataSource;
            bool isReportShowFooter = FlowReportView.FlowProject.IsReportShowFooter;
            if (dataSource != null)
            {
                // DefaultView.ToTable copies the rows in the view's current sort and filter, so
                // the report shows exactly that order and subset.
                this.DataSource.Recordset = dataSource.DefaultView.ToTable();
            }

            // The report name picks the layout; any name not listed here gets the tabular report.
            if (FlowReportView.ReportName == "Order Form")
            {
                if (isReportShowFooter)
                {
                    CreatePageFooter();
                }
                CreateDetail(FlowReportView.FlowProject);

                if (isReportShowFooter)
                {
                    CreateReportFooter(dataSource);
                }
            }
            else if (FlowReportView.ReportName == "Subject Barcodes")
            {
                if (isReportShowFooter)
                {
                    // Barcode sheets use a 600-twip left pad, a 1/8-inch footer and no divider.
                    CreatePageFooter(600, Constants.TWIPS_PER_INCH * .125, false);
                }
                CreateBarcodeLayouts(FlowReportView.FlowProject, false);
            }
            else if (FlowReportView.ReportName == "New Ticket Barcodes")
            {
                if (isReportShowFooter)
                {
                    CreatePageFooter(600, Constants.TWIPS_PER_INCH * .125, false);
                }
                CreateBarcodeLayouts(FlowReportView.FlowProject, true);
            }
            else
            {
                if (isReportShowFooter)
                {
                    CreatePageFooter();
                }

                // Call order matters: the report header and the detail measure and cache column
                // widths, CreateDetail builds the groups and sets the indent, and the report
                // footer reads that indent afterwards.
                CreateReportHeader(dataSource);
                CreateDetail(dataSource, DoGroupSort, ShowGroupByValue, FlowReportView.FlowProject.ReportShowPrice);

                if (isReportShowFooter)
                {
                    CreateReportFooter(dataSource);
                }
            }

            return this;
        }

        /// <summary>
        /// Estimates how wide text renders by measuring a string of the same number of X characters
        /// in the given font and size, so the result depends only on length, not content. The
        /// platform measures in 1/96-inch units, and each unit is 15 twips (1440 / 96), so 100
        /// units give 1500 twips. text must not be null.
        /// </summary>
        private double GetStringWidthInTwips(string text, string font, float size, bool isBold)
        {
            string sample = new string('X', text.Length);
            Typeface typeface = new Typeface(font);
            FormattedText ft = new FormattedText(sample, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, size, Brushes.Black);
            if (isBold)
            {
                ft.SetFontWeight(FontWeights.Bold);
            }
            double width = ft.WidthIncludingTrailingWhitespace * 15;
            return width;
        }

        /// <summary>
        /// This method is used by the data column header's and data detail's, and returns the 
        /// column's estimated width in twips. Since the default x size might be large, this 
        /// numeric is cached in the column's extended property's collection.
        /// </summary>
        private double GetColumnWidthInTwips(DataColumn column, int padding, bool isBold)
        {
            // The first call per column measures MaxTextLength plus padding X characters in Tahoma
            // 9 and stores the twips under WidthInTwips. Later calls return that stored value
            // whatever isBold is. With MaxTextLength 10 and padding 6, 16 Xs are measured.
            if (column.ExtendedProperties.ContainsKey("WidthInTwips") == false)
            {
                int numChars = padding;
                // The property collection returns null for a missing key, so a column without
                // MaxTextLength is sized for the padding alone, which is 6 in every call here. A
                // stored length must be a boxed int for the cast.
                if (column.ExtendedProperties["MaxTextLength"] != null)
                {
                    numChars = (int)column.ExtendedProperties["MaxTextLength"] + padding;
                }
                string sample = new string('X', numChars);
                Typeface typeface = new Typeface("Tahoma");
                FormattedText ft = new FormattedText(sample, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, 9, Brushes.Black);

                if (isBold)
                {
                    ft.SetFontWeight(FontWeights.Bold);
                }
                double width = ft.WidthIncludingTrailingWhitespace * 15;

                // This runs only when the key is absent, so Add never meets a duplicate key here.
                column.ExtendedProperties.Add("WidthInTwips", width);
            }

            return (double)column.ExtendedProperties["WidthInTwips"];
        }

        #endregion
    }
}
