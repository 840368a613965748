using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// The options of an order product (the DataContext), one choice list per option group of the
    /// product's catalog.
    /// </summary>
    public partial class OrderProductOptionListDisplay : UserControl
    {
        /// <summary>
        /// Raised when the user picks an option; the sender is the option's ComboBox, whose
        /// DataContext is the OrderProductOption and whose SelectedItem is the NordaTiaOption.
        /// </summary>
        public event SelectionChangedEventHandler OptionListSelectionChanged = delegate { };

        public OrderProductOptionListDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills a group's list from the catalog of the product's package; a copy of a product
        /// reaches its package through TempOrderPackage.
        /// </summary>
        private void cmbOption_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            OrderProductOption option = comboBox.DataContext as OrderProductOption;
            OrderProduct product = DataContext as OrderProduct;
            if (option == null || product == null)
                return;

            OrderPackage package = product.OrderPackage ?? product.TempOrderPackage;
            if (package == null || package.ProductPackage == null)
                return;

            NordaTiaOptionGroup group = package.ProductPackage.FlowCatalog.OptionGroupList
                .FirstOrDefault(g => g.PrimaryKey == option.NordaTiaOptionGroupPk);
            if (group != null)
                comboBox.ItemsSource = group.OptionList;
        }

        /// <summary>
        /// Only a choice the user makes is passed on, not the selection the binding restores when
        /// the list is filled.
        /// </summary>
        private void cmbOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox.IsDropDownOpen || comboBox.IsKeyboardFocusWithin)
                OptionListSelectionChanged(sender, e);
        }
    }
}
