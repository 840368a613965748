using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.Reports;

namespace Flow.View.Reports
{
	/// <summary>
	/// The Reports screen; its DataContext is the current project. The view list holds the working
	/// (unsaved) view of the project first, then the views saved with the project. ReportsController
	/// wires the buttons and the print, PDF and CSV requests.
	/// </summary>
	public partial class ReportsDockPanel : UserControl
	{
		public event EventHandler<object> PrintButtonInvoked = delegate { };
		public event EventHandler<object> PdfButtonInvoked = delegate { };
		public event EventHandler<object> CsvButtonInvoked = delegate { };

		private FlowReportView _workingView;

		public ReportsDockPanel()
		{
			this.InitializeComponent();
			this.DataContextChanged += ReportsDockPanel_DataContextChanged;
		}

		public FlowReportView SelectedReportView
		{
			get { return ReportViewComboBox.SelectedItem as FlowReportView; }
		}

		public KeyValuePair<string, string> SelectedExportFormat
		{
			get { return (KeyValuePair<string, string>)ExportFormatComboBox.SelectedItem; }
		}

		private void ReportsDockPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			FlowProject project = e.NewValue as FlowProject;
			if (project == null)
			{
				ReportViewComboBox.ItemsSource = null;
				return;
			}
			CompositeCollection views = new CompositeCollection();
			_workingView = new FlowReportView(project.SelectedReportName, project);
			views.Add(_workingView);
			views.Add(new CollectionContainer { Collection = project.ReportViews });
			ReportViewComboBox.ItemsSource = views;
		}

		/// <summary>
		/// The working view takes the name of the report chosen, as its title too.
		/// </summary>
		private void ReportComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_workingView != null && ReportComboBox.SelectedItem != null)
				_workingView.ReportName = _workingView.ReportTitle = (string)ReportComboBox.SelectedItem;
		}

		private void PrintButton_Click(object sender, RoutedEventArgs e)
		{
			PrintButtonInvoked(this, e);
		}

		private void PdfButton_Click(object sender, RoutedEventArgs e)
		{
			PdfButtonInvoked(this, e);
		}

		private void CsvButton_Click(object sender, RoutedEventArgs e)
		{
			CsvButtonInvoked(this, e);
		}
	}
}
