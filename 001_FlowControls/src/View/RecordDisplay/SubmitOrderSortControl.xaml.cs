using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// The two subject fields an order is sorted by. Each list offers "[None]" and the display names
    /// of the current project's fields, read from CurrentFlowProject of the DataContext.
    /// </summary>
    public partial class SubmitOrderSortControl : UserControl
    {
        private const string NoField = "[None]";

        public SubmitOrderSortControl()
        {
            InitializeComponent();

            cmbSortField1.ItemsSource = new[] { NoField };
            cmbSortField1.SelectedIndex = 0;
            cmbSortField2.ItemsSource = new[] { NoField };
            cmbSortField2.SelectedIndex = 0;

            SetBinding(SubjectFieldsProperty, new Binding("CurrentFlowProject.ProjectSubjectFieldList"));
        }

        private static readonly System.Windows.DependencyProperty SubjectFieldsProperty = System.Windows.DependencyProperty.Register(
            "SubjectFields", typeof(IEnumerable), typeof(SubmitOrderSortControl));

        /// <summary>
        /// "[None]" when no field is chosen, which the order writers read as no sort key.
        /// </summary>
        public string SortField1
        {
            get { return cmbSortField1.SelectedItem as string ?? NoField; }
        }

        public string SortField2
        {
            get { return cmbSortField2.SelectedItem as string ?? NoField; }
        }

        /// <summary>
        /// The lists are rebuilt on opening, so they follow the project open at that moment; a
        /// chosen field that the project still has stays chosen.
        /// </summary>
        private void cmbSortField_DropDownOpened(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            string selected = comboBox.SelectedItem as string;

            List<string> fieldNames = new List<string> { NoField };
            IEnumerable fields = (IEnumerable)GetValue(SubjectFieldsProperty);
            if (fields != null)
                fieldNames.AddRange(fields.OfType<ProjectSubjectField>().Select(f => f.ProjectSubjectFieldDisplayName));

            comboBox.ItemsSource = fieldNames;
            comboBox.SelectedItem = fieldNames.Contains(selected) ? selected : NoField;
        }
    }
}
