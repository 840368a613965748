/*
 * A WPF user control shows one OrderPackage, taken from its DataContext, and passes its button
 * clicks and child-control events to the host as its own events. The host decides what
 * duplicating, removing, selecting and stepping images mean. The control does handle green-screen
 * backgrounds itself. When a background is picked, it writes the path onto the products, submits
 * the project data context, and recalculates the package price and then the order grand total. On
 * load it tints online orders, and in green-screen projects it gives a package with no default
 * background the default of the order's first package.
 */
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using Flow.Schema.LinqModel.DataContext.FlowMaster;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// Interaction logic for OrderPackageDisplay.xaml
    /// </summary>
    public partial class OrderPackageDisplay : UserControl
    {
        public OrderPackageDisplay()
        {
            InitializeComponent();
        }
        /// <summary>
        /// No default metadata is given, so OptionGroups reads null until a value is set or bound.
        /// </summary>
        protected static DependencyProperty OptionGroupsProperty = DependencyProperty.Register("OptionGroups", typeof(List<NordaTiaOptionGroup>), typeof(OrderPackageDisplay));

        public List<NordaTiaOptionGroup> OptionGroups
        {
            get { return (List<NordaTiaOptionGroup>)GetValue(OptionGroupsProperty); }
            set { SetValue(OptionGroupsProperty, value); }
        } // END OptionGroups

        /// <summary>
        /// This is read from DataContext on every access and is null when the DataContext is not an
        /// OrderPackage, so the events raised with it can carry a null package.
        /// </summary>
        public OrderPackage AssignedOrderPackage
        {
            get
            {
                return DataContext as Schema.LinqModel.DataContext.OrderPackage;
            }
        }

        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check, even when
        /// the host has no subscriber.
        /// </summary>
        public event EventHandler<EventArgs<OrderPackage>> DuplicateOrderPackageInvoked = delegate { };
        private void DuplicateOrderPackageButton_Click(object sender, RoutedEventArgs e)
        {
            DuplicateOrderPackageInvoked(this, new EventArgs<OrderPackage>(AssignedOrderPackage));
        }

        public event EventHandler<EventArgs<OrderPackage>> RemoveOrderPackageInvoked = delegate { };
        private void RemoveOrderPackageButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveOrderPackageInvoked(this, new EventArgs<OrderPackage>(AssignedOrderPackage));
        }

        /// <summary>
        /// The product-level handlers below raise these with the child list's original sender and
        /// arguments. The package-wide buttons raise them with this control as sender, once per
        /// node.
        /// </summary>
        public event EventHandler<EventArgs<OrderProductNode>> AssignPreviousImageRequested = delegate { };
        public event EventHandler<EventArgs<OrderProductNode>> AssignNullImageRequested = delegate { };
        public event EventHandler<EventArgs<OrderProductNode>> AssignNextImageRequested = delegate { };

        public event EventHandler<EventArgs<OrderPackage>> OrderPackageSelected = delegate { };

        private void OrderProductImageListDisplay_AssignNextImageRequested(object sender, EventArgs<OrderProductNode> e)
        {
            AssignNextImageRequested(sender, e);
        }

        private void OrderProductImageListDisplay_AssignNullImageRequested(object sender, EventArgs<OrderProductNode> e)
        {
            AssignNullImageRequested(sender, e);
        }

        private void OrderProductImageListDisplay_AssignPreviousImageRequested(object sender, EventArgs<OrderProductNode> e)
        {
            AssignPreviousImageRequested(sender, e);
        }

        /// <summary>
        /// Clicking the control's body reports the current package as selected.
        /// </summary>
        private void OrderPackageDisplay_Click(object sender, RoutedEventArgs e)
        {
            OrderPackageSelected(this, new EventArgs<OrderPackage>(AssignedOrderPackage));
        }

        public event SelectionChangedEventHandler OptionListSelectionChanged = delegate { };

        /// <summary>
        /// The sender and arguments from the product option list pass through unchanged, so
        /// subscribers see the inner ListBox rather than this control.
        /// </summary>
        private void OrderProductOptionListDisplay_OptionListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OptionListSelectionChanged(sender, e);
        }

        public event SelectionChangedEventHandler OptionListMasterSelectionChanged = delegate { };

        /// <summary>
        /// This is the same pass-through, but for the master option list, so the host can tell the
        /// two lists apart by event.
        /// </summary>
        private void OrderProductOptionListDisplayMaster_OptionListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OptionListMasterSelectionChanged(sender, e);
        }

        public event EventHandler<EventArgs<OrderPackage>> AssignMainPreviousImageRequested = delegate { };
        public event EventHandler<EventArgs<OrderPackage>> AssignMainNextImageRequested = delegate { };
        public event EventHandler<EventArgs<OrderPackage>> AssignMainNullImageRequested = delegate { };

        private void cmbPackageGreenScreen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// This returns when there is no DataContext or when the selection has just been cleared,
        /// because SelectedItem is null in both cases. Otherwise the chosen GreenScreenBackground's
        /// FullPath is applied to the whole package.
        /// </summary>
        private void lbxPackageGreenScreen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((DataContext == null))
            {
                return;
            }
            if (((sender as ListBox).SelectedItem == null))
            {
                return;
            }
            OrderPackage thisOP = DataContext as OrderPackage;
            string gsBack = ((sender as ListBox).SelectedItem as GreenScreenBackground).FullPath;
            SetOrderPackageBackground(thisOP, gsBack);
        }

        /// <summary>
        /// The steps run in this order: every product's path is set and marked changed, then the
        /// package default is flagged, the changes are submitted to the project data context, the
        /// thumbnail layout is refreshed, the package price is recalculated, and last the order's
        /// grand total. If the package has no products, only the package-level steps run.
        /// </summary>
        private void SetOrderPackageBackground(OrderPackage thisOP, string gsBack)
        {
            foreach (OrderProduct item in thisOP.OrderProducts)
            {
                item.GreenScreenBackground = gsBack;
                item.GreenScreenBackgroundObjectChanged();
            }
            thisOP.DefaultBackgroundChanged();
            thisOP.SubjectOrder.Subject.FlowProjectDataContext.SubmitChanges();
            DefaultBackgroundThumbnail.UpdateLayout();
            thisOP.ReCalculatePrice();
            thisOP.SubjectOrder.ReCalculateGrandTotal();
        }

        /// <summary>
        /// This is the per-product picker. The OrderProduct comes from the ListBox's own
        /// DataContext, a product row, but the guard still checks this control's DataContext.
        /// Unlike the package-wide path, it does not refresh the thumbnail layout.
        /// </summary>
        private void lbxPackageGreenScreen2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((DataContext == null))
            {
                return;
            }
            if (((sender as ListBox).SelectedItem == null))
            {
                return;
            }
            OrderProduct thisOP = (sender as ListBox).DataContext as OrderProduct;
            thisOP.GreenScreenBackground = ((sender as ListBox).SelectedItem as GreenScreenBackground).FullPath;
            thisOP.GreenScreenBackgroundObjectChanged();
            thisOP.OrderPackage.DefaultBackgroundChanged();

            thisOP.OrderPackage.SubjectOrder.Subject.FlowProjectDataContext.SubmitChanges();
            thisOP.OrderPackage.ReCalculatePrice();
            thisOP.OrderPackage.SubjectOrder.ReCalculateGrandTotal();
        }

        /// <summary>
        /// Lets the host open the background combo box from code.
        /// </summary>
        public void ExpandBackgrounds()
        {
            cmbPackageGreenScreen.IsDropDownOpen = true;
        }

        /// <summary>
        /// Load-time setup reads the package from DataContext and does nothing if the package is
        /// missing.
        /// </summary>
        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            OrderPackage op = DataContext as OrderPackage;
            if (op == null) { return; }
            // If the package has no SubjectOrder, the control asks the host to remove it and skips
            // all setup, since the steps below read through SubjectOrder.
            if (op.SubjectOrder == null) { RemoveOrderPackageInvoked(this, new EventArgs<OrderPackage>(AssignedOrderPackage)); return; }
            if (op.IsOnlineOrder)
            {
                // This is dark green at alpha 64 of 255, about a quarter opacity, applied to all
                // three containers so online orders stand out.
                Brush backColor = new SolidColorBrush(Color.FromArgb(64, 0, 100, 0));
                pnlMainPackage.Background = backColor;
                gridAll.Background = backColor;
                expMainPackage.Background = backColor;
            }
            // Every part must hold: this package has no default, the project is green-screen, the
            // order has packages, and the first package has a default. When this control shows the
            // first package itself, its own default is null, so the last test fails and nothing is
            // copied.
            if ((op.DefaultBackgound == null && op.SubjectOrder.Subject.FlowProjectDataContext.FlowProject.IsGreenScreen == true && op.SubjectOrder.OrderPackages != null && op.SubjectOrder.OrderPackages.Count > 0 && op.SubjectOrder.OrderPackages[0].DefaultBackgound != null))
            {
                // Copying the path goes through the full package-wide routine, so loading can
                // submit changes and recalculate totals.
                SetOrderPackageBackground(op, op.SubjectOrder.OrderPackages[0].DefaultBackgound.FullPath);
            }
            foreach (OrderProduct op1 in op.OrderProducts)
            {
                // Only products whose path is null or empty get the package default object; a
                // product's explicit choice is kept. The assigned value can be null when the
                // package has no default.
                if ((string.IsNullOrEmpty(op1.GreenScreenBackground)))
                {
                    op1.GreenScreenBackgroundObject = op.DefaultBackgound;
                }
            }
        }

        /// <summary>
        /// The package comes from the button's DataContext. One request is raised for each node
        /// that has a SubjectImage, and null nodes or nodes without an image are skipped. For
        /// example, two products with three nodes each, one of them without an image, raise five
        /// events.
        /// </summary>
        private void AssignPreviousImageButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                OrderPackage currentPackage = btn.DataContext as OrderPackage;
                if (currentPackage != null)
                {
                    foreach (OrderProduct product in currentPackage.OrderProducts)
                    {
                        foreach (OrderProductNode node in product.OrderProductNodes)
                        {
                            if (node != null)
                            {
                                if (node.SubjectImage != null)
                                {
                                    AssignPreviousImageRequested(this, new EventArgs<OrderProductNode>(node));
                                }
                            }
                        }
                    }
                }
                // Runs after every node has been handled, so the package's first image reflects
                // all the reassignments. It is skipped when the button's DataContext is not an
                // OrderPackage.
                if (currentPackage != null)
                {
                    currentPackage.UpdateFirstImage();
                }
            }
        }

        /// <summary>
        /// This follows the same walk as the previous-image button. Here each node that currently
        /// has an image gets a request to clear it. Nodes that already have no image raise nothing.
        /// </summary>
        private void AssignNullImageButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                OrderPackage currentPackage = btn.DataContext as OrderPackage;
                if (currentPackage != null)
                {
                    foreach (OrderProduct product in currentPackage.OrderProducts)
                    {
                        foreach (OrderProductNode node in product.OrderProductNodes)
                        {
                            if (node != null)
                            {
                                if (node.SubjectImage != null)
                                {
                                    AssignNullImageRequested(this, new EventArgs<OrderProductNode>(node));
                                }
                            }
                        }
                    }
                }
                if (currentPackage != null)
                {
                    currentPackage.UpdateFirstImage();
                }
            }
        }

        /// <summary>
        /// This is the same walk again, asking the host to move each imaged node to its next image.
        /// The package's first image is refreshed once, after all requests are raised.
        /// </summary>
        private void AssignNextImageButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                OrderPackage currentPackage = btn.DataContext as OrderPackage;
                if (currentPackage != null)
                {
                    foreach (OrderProduct product in currentPackage.OrderProducts)
                    {
                        foreach (OrderProductNode node in product.OrderProductNodes)
                        {
                            if (node != null)
                            {
                                if (node.SubjectImage != null)
                                {
                                    AssignNextImageRequested(this, new EventArgs<OrderProductNode>(node));
                                }
                            }
                        }
                    }
                }
                if (currentPackage != null)
                {
                    currentPackage.UpdateFirstImage();
                }
            }
        }

        private void Label_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
        }

        private void expMainPackage_Expanded(object sender, RoutedEventArgs e)
        {
        }
    }
}
