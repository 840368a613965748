/*
 * Shows one catalog option as a record that the user can switch into an inline edit mode for three
 * inputs: map text, price text and a taxed check box. Clicking Edit saves a snapshot of the
 * current values. Cancel puts that snapshot back. Save only locks the inputs again and raises
 * SaveChangesInvoked, so whoever handles that event does the persisting. Add passes the current
 * DataContext to AddCatalogOptionInvoked as a FlowCatalogOption, so the control expects to be
 * bound to one.
 */
using System;
using System.Data.Linq;

using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

using System.Windows;
using System.Windows.Controls;





namespace Flow.Controls.View.RecordDisplay {
    /// <summary>
    /// Interaction logic for CatalogOptionRecordDisplay.xaml
    /// </summary>
    public partial class CatalogOptionRecordDisplay : UserControl {

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without checking for null
        /// subscribers.
        /// </summary>
        public event EventHandler<EventArgs<FlowCatalogOption>> AddCatalogOptionInvoked = (e, g) => { };
        public event EventHandler<EventArgs> SaveChangesInvoked = (e, g) => { };
        public event EventHandler<EventArgs<ProductPackage>> EditCatalogItemInvoked = (e, g) => { };

        /// <summary>
        /// When nothing is assigned, the control reports CatalogAssignment as its display context.
        /// </summary>
        protected static DependencyProperty CatalogOptionDisplayContextProperty = DependencyProperty.Register("CatalogOptionDisplayContext",
                                                                                                        typeof(CatalogOptionItemDisplayContext),
                                                                                                        typeof(CatalogOptionRecordDisplay),
                                                                                                        new PropertyMetadata(CatalogOptionItemDisplayContext.CatalogAssignment)
                                                                                                      );
        public CatalogOptionItemDisplayContext CatalogOptionDisplayContext {
            get {
                return (CatalogOptionItemDisplayContext)GetValue(CatalogOptionDisplayContextProperty);
            }
            set {
                SetValue(CatalogOptionDisplayContextProperty, value);
            }
        }

        /// <summary>
        /// These hold the input values captured when editing starts. Only the cancel handler reads
        /// them back.
        /// </summary>
        string oldMap = "";
        string oldPrice = "";
        bool oldTaxed;

        public CatalogOptionRecordDisplay() {
            InitializeComponent();
        }



        private void AddCatalogPackageButton_Click(object sender, RoutedEventArgs e) {
            // The DataContext is cast directly, so any context that is not a FlowCatalogOption
            // throws InvalidCastException here. A null context is passed on as null.
            AddCatalogOptionInvoked(this, new EventArgs<FlowCatalogOption>((FlowCatalogOption)this.DataContext));
        }

        private void EditCatalogOptionItemButton_Click(object sender, RoutedEventArgs e) {
            EditCatalogOptionItemButton.Visibility = Visibility.Collapsed;
            CancelCatalogOptionItemButton.Visibility = Visibility.Visible;
            SaveCatalogOptionItemButton.Visibility = Visibility.Visible;
            txtMap.IsEnabled = true;
            txtPrice.IsEnabled = true;
            cmbTaxed.IsEnabled = true;

            // The snapshot is taken before any typing, so Cancel returns to the values shown when
            // Edit was clicked.
            oldMap = txtMap.Text;
            oldPrice = txtPrice.Text;
            // IsChecked.Value requires the check box to hold true or false. It throws when
            // IsChecked is null.
            oldTaxed = cmbTaxed.IsChecked.Value;
        }

        private void SaveCatalogOptionItemButton_Click(object sender, RoutedEventArgs e) {
            EditCatalogOptionItemButton.Visibility = Visibility.Visible;
            CancelCatalogOptionItemButton.Visibility = Visibility.Collapsed;
            SaveCatalogOptionItemButton.Visibility = Visibility.Collapsed;
            txtMap.IsEnabled = false;
            txtPrice.IsEnabled = false;
            cmbTaxed.IsEnabled = false;
            // The arguments are null, so handlers of SaveChangesInvoked must not read them.
            SaveChangesInvoked(this, null);
        }

        private void CancelCatalogOptionItemButton_Click(object sender, RoutedEventArgs e) {
            // This restores the snapshot from the last Edit click. Before any Edit, the strings
            // are empty and the taxed flag is false.
            txtMap.Text = oldMap;
            txtPrice.Text = oldPrice;
            cmbTaxed.IsChecked = oldTaxed;
            EditCatalogOptionItemButton.Visibility = Visibility.Visible;
            CancelCatalogOptionItemButton.Visibility = Visibility.Collapsed;
            SaveCatalogOptionItemButton.Visibility = Visibility.Collapsed;
            txtMap.IsEnabled = false;
            txtPrice.IsEnabled = false;
            cmbTaxed.IsEnabled = false;

        }

        private void ControlButton_Click(object sender, RoutedEventArgs e) {

        }
    }
}
