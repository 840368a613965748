/*
 * Shows one NordaTiaProduct from DataContext. Add, delete and a-la-carte clicks are re-raised as
 * events carrying that product, and a further button toggles a details panel. Add and delete set a
 * flag that the toggle handler consumes, so the first toggle click after either one changes
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Flow.Schema.LinqModel.DataContext;
using Flow.Lib.Helpers;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// Interaction logic for NordaTiaProductRecordDisplay.xaml
    /// </summary>
    public partial class NordaTiaProductRecordDisplay : UserControl
    {
        /// <summary>
        /// Set by add and delete, and cleared by the next Button_Click, which then returns without
        /// toggling. The flag stays set until such a click arrives.
        /// </summary>
        bool ItemAddOrRemoved = false;
        public Visibility AssignmentButtonsVisibility
        {
            get { return (Visibility)GetValue(AssignmentButtonsVisibilityProperty); }
            set { SetValue(AssignmentButtonsVisibilityProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the default is the Visibility enum's zero value,
        /// Visible, and the assignment buttons show unless a binding changes it.
        /// </summary>
        protected static DependencyProperty AssignmentButtonsVisibilityProperty = DependencyProperty.Register("AssignmentButtonsVisibility", typeof(Visibility), typeof(NordaTiaProductRecordDisplay));
                
        public NordaTiaProduct AssignedNordaTiaProduct
        {
            get
            {
                // Returns null when the DataContext is not an NordaTiaProduct, and the events
                // then carry null.
                return DataContext as NordaTiaProduct;
            }
        }

        /// <summary>
        /// Empty initial handlers let the click handlers raise these events without a null check.
        /// </summary>
        public event EventHandler<EventArgs<NordaTiaProduct>> AddItemInvoked = (e, g) => { return; };
        public event EventHandler<EventArgs<NordaTiaProduct>> DeleteItemInvoked = (e, g) => { return; };
        public event EventHandler<EventArgs<NordaTiaProduct>> AddALaCarteInvoked = (e, g) => { return; };

        /// <summary>
        /// Initializes a new instance of the <see cref="NordaTiaProductRecordDisplay"/> class.
        /// </summary>
        public NordaTiaProductRecordDisplay()
        {
            InitializeComponent();
        }

        private void AddItemButton_Click(object sender, RoutedEventArgs e)
        {
            ItemAddOrRemoved = true;
            AddItemInvoked(this, new EventArgs<NordaTiaProduct>(AssignedNordaTiaProduct));
        }

        private void DeleteItemButton_Click(object sender, RoutedEventArgs e)
        {
            ItemAddOrRemoved = true;
            DeleteItemInvoked(this, new EventArgs<NordaTiaProduct>(AssignedNordaTiaProduct));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // For example, clicking Add sets the flag, the next Button_Click clears it and leaves
            // productDetails alone, and a later click switches Visible to Collapsed or back.
            if (ItemAddOrRemoved)
            {
                ItemAddOrRemoved = false;
                return;
            }
            if (productDetails.Visibility == Visibility.Visible)
            {
                productDetails.Visibility = Visibility.Collapsed;
            }
            else
            {
                productDetails.Visibility = Visibility.Visible;
            }
        }

        private void AddALaCarteButton_Click(object sender, RoutedEventArgs e)
        {
            AddALaCarteInvoked(this, new EventArgs<NordaTiaProduct>(AssignedNordaTiaProduct));
        }
    }
}
