using System;
using System.Collections.ObjectModel;
using System.Data.Linq;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Flow.Schema.Reports;

namespace Flow.Schema.LinqModel.DataContext
{
	/// <summary>
	/// The report settings of the project: the report chosen, what it shows, and the report views
	/// saved with the project.
	/// </summary>
	public partial class FlowProject
	{
		private string _selectedReportName;

		public string SelectedReportName
		{
			get { return _selectedReportName; }
			set
			{
				_selectedReportName = value;
				SendPropertyChanged("SelectedReportName");
			}
		}

		/// <summary>
		/// Which orders the order reports take: "All Orders", "New Orders", "New Online Orders" or
		/// a sent lab order as "id - date".
		/// </summary>
		public string SelectedReportOrderFilter { get; set; } = "All Orders";

		public bool ReportShowPrice { get; set; } = true;

		public bool ReportShowBarCodes { get; set; } = true;

		public bool ReportShowProducts { get; set; } = true;

		public bool ReportShowImageOptions { get; set; } = true;

		public bool IsReportShowFooter { get; set; }

		/// <summary>
		/// Subject barcode sheets are printed in stack order (sorted to be cut and stacked).
		/// </summary>
		public bool IsReportStackSorted { get; set; }

		/// <summary>
		/// The layout the subject barcode report uses.
		/// </summary>
		public string SelectedReportSubjectBarcodesLayout { get; set; }

		/// <summary>
		/// How many new ticket barcodes the new ticket report prints.
		/// </summary>
		public int NewTicketBatchSize { get; set; } = 30;

		/// <summary>
		/// How many copies of each subject's barcode the report prints.
		/// </summary>
		public int SubjectCopies { get; set; } = 1;

		/// <summary>
		/// A field whose change of value starts a new page in the barcode report.
		/// </summary>
		public ProjectSubjectField SelectedPageBreakField { get; set; }

		private ObservableCollection<FlowReportView> _reportViews;

		/// <summary>
		/// The report views saved with the project.
		/// </summary>
		public ObservableCollection<FlowReportView> ReportViews
		{
			get
			{
				if (_reportViews == null)
				{
					_reportViews = new ObservableCollection<FlowReportView>();
					foreach (FlowReportViewDef definition in this.FlowProjectDataContext.FlowReportViewDefs.ToList())
					{
						FlowReportView view = FlowReportView.FromXml(XElement.Parse(Encoding.UTF8.GetString(definition.Data.ToArray())), this);
						view.Definition = definition;
						_reportViews.Add(view);
					}
				}
				return _reportViews;
			}
		}

		/// <summary>
		/// Saves a new report view with the project.
		/// </summary>
		public void SaveReportView(FlowReportView reportView)
		{
			FlowReportView saved = FlowReportView.FromXml(reportView.ToXml(), this);
			ReportViews.Add(saved);
			StoreReportView(saved);
			this.FlowProjectDataContext.SubmitChanges();
		}

		/// <summary>
		/// Saves the changes made to the project's report views.
		/// </summary>
		public void SaveReportViews()
		{
			foreach (FlowReportView view in ReportViews)
			{
				StoreReportView(view);
			}
			this.FlowProjectDataContext.SubmitChanges();
		}

		private void StoreReportView(FlowReportView view)
		{
			if (view.Definition == null)
			{
				view.Definition = new FlowReportViewDef();
				this.FlowProjectDataContext.FlowReportViewDefs.InsertOnSubmit(view.Definition);
			}
			view.Definition.Data = new Binary(Encoding.UTF8.GetBytes(view.ToXml().ToString()));
		}
	}
}
