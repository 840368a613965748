/*
 * A WPF order-entry panel that passes the actions of its child record displays on as its own
 * events, so a handler outside the panel can act on them, and handles a few actions itself. It
 * reads the current project and subject through a ProjectController taken from the DataContext, so
 * that must be set before any handler runs. Option choices in combo boxes are either submitted at
 * once or passed to OrderEntryController.AddImageOption. The direct-ship checkbox calls
 * UpdatePackagesShipmentType, which sets the order's shipping fields and the shipment type of
 * packages with no LabOrderDate that are not online orders. It then calls
 * UpdateDirectShipmentData, which copies an address onto direct packages and submits the project's
 * data context.
 */
using Flow.Controller.Catalog;
using Flow.Controller.Project;
using Flow.Lib;
using Flow.Lib.Database;
using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Flow.View.Capture;
using Flow.Controls.View.RecordDisplay;
using Flow.View.Dialogs;
using Flow.Controls;
using System.Windows.Controls;
using System.Windows.Input;
using Flow.Schema.LinqModel;

namespace Flow.View.Catalog
{
    /// <summary>
    /// Interaction logic for OrderEntryPanel.xaml
    /// </summary>
    public partial class OrderEntryPanel : UserControl
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        #region Order Entry Events

        /// <summary>
        /// Each event starts with an empty delegate, so the handlers below can raise it without a
        /// null check even when nothing has subscribed.
        /// </summary>
        public event EventHandler<Lib.Helpers.EventArgs<OrderImageOption>> RemoveImageOptionInvoked = delegate { };
        public event EventHandler<Lib.Helpers.EventArgs<OrderSubjectOrderOption>> RemoveSubjectOrderOptionInvoked = delegate { };
        public event EventHandler<Lib.Helpers.EventArgs<FlowCatalogOption>> AddCatalogOptionInvoked = delegate { };
        public event EventHandler<Lib.Helpers.EventArgs<ProductPackage>> AddOrderPackageInvoked = delegate { };
        public event EventHandler<Lib.Helpers.EventArgs<KeyValuePair<ProductPackage, string>>> AddOrderPackageToAllInvoked = delegate { };
        public event EventHandler<Lib.Helpers.EventArgs<OrderPackage>> DuplicateOrderPackageInvoked = delegate { };
        public event EventHandler<Lib.Helpers.EventArgs<OrderPackage>> RemoveOrderPackageInvoked = delegate { };
        public event EventHandler<Lib.Helpers.EventArgs<OrderProductNode>> AssignPreviousImageRequested = delegate { };
        public event EventHandler<Lib.Helpers.EventArgs<OrderProductNode>> AssignNullImageRequested = delegate { };
        public event EventHandler<Lib.Helpers.EventArgs<OrderProductNode>> AssignNextImageRequested = delegate { };
        public event EventHandler<RoutedEventArgs> CloseOrderEntryRequested = delegate { };
        public event EventHandler<MouseButtonEventArgs> ClearKeyHistoryRequested = delegate { };

        #endregion

        // Set by OrderEntryController.Main, with the DataContext, on capture and edit alike.
        public OrderEntryController OrderEntryController { get; set; }

        /// <summary>
        /// Null whenever the DataContext is not a ProjectController; every handler that reads the
        /// current project goes through this property.
        /// </summary>
        ProjectController ProjectController
        {
            get { return this.DataContext as ProjectController; }
        }

        public OrderEntryPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called from the Loaded handler, so the key-map label holds keyboard focus when the panel
        /// first shows.
        /// </summary>
        public void SetDefaultFocus()
        {
            lblKeyMapReady.Focus();
        }


        /// <summary>
        /// Raising the event runs its subscribers synchronously, so a package they add is already
        /// on the order when the shipment type is applied after it. Passing null makes the type
        /// follow the order's Directship flag.
        /// </summary>
        void ProductPackageRecordDisplay_AddOrderPackageInvoked(object sender, Lib.Helpers.EventArgs<ProductPackage> e)
        {
            AddOrderPackageInvoked(sender, e);
            UpdatePackagesShipmentType(ProjectController.CurrentFlowProject.SubjectList.CurrentItem, null);
        }

        void ProductPackageRecordDisplay_AddOrderPackageToAllInvoked(object sender, Lib.Helpers.EventArgs<KeyValuePair<ProductPackage, string>> e)
        {
            AddOrderPackageToAllInvoked(sender, e);
        }

        /// <summary>
        /// Same order as adding: the copy must exist before the shipment type pass, so it gets the
        /// subject's current type.
        /// </summary>
        void OrderPackageDisplay_DuplicateOrderPackageInvoked(object sender, Lib.Helpers.EventArgs<OrderPackage> e)
        {
            DuplicateOrderPackageInvoked(sender, e);
            UpdatePackagesShipmentType(ProjectController.CurrentFlowProject.SubjectList.CurrentItem, null);
        }

        /// <summary>
        /// Removing a package needs no shipment update, so only the event is raised.
        /// </summary>
        void OrderPackageDisplay_RemoveOrderPackageInvoked(object sender, Lib.Helpers.EventArgs<OrderPackage> e)
        {
            RemoveOrderPackageInvoked(sender, e);
        }

        /// <summary>
        /// The three image-assignment handlers only pass the product node on to the panel's
        /// matching event.
        /// </summary>
        void OrderProductImageListDisplay_AssignNextImageRequested(object sender, Lib.Helpers.EventArgs<OrderProductNode> e)
        {
            AssignNextImageRequested(sender, e);
        }

        void OrderProductImageListDisplay_AssignNullImageRequested(object sender, Lib.Helpers.EventArgs<OrderProductNode> e)
        {
            AssignNullImageRequested(sender, e);
        }

        void OrderProductImageListDisplay_AssignPreviousImageRequested(object sender, Lib.Helpers.EventArgs<OrderProductNode> e)
        {
            AssignPreviousImageRequested(sender, e);
        }

        void OrderPackageDisplay_OptionListSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // For a new project nothing is submitted here, whatever was chosen.
            if (ProjectController.CurrentFlowProject.IsNew)
                return;

            // Only an NordaTia option choice is saved straight away. Other selections wait for a
            // later submit.
            if (((System.Windows.Controls.ComboBox)sender).SelectionBoxItem.GetType() == typeof(NordaTiaOption))
            {
                ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();
            }
        }
        void OrderPackageDisplay_OptionListMasterSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A missing sender or DataContext, or a SelectedIndex of -1 (no item selected), ends
            // the handler before any lookup.
            if (sender == null || ((System.Windows.Controls.ComboBox)sender).DataContext == null || ((System.Windows.Controls.ComboBox)sender).SelectedIndex < 0)
                return;

            var productOption = ((System.Windows.Controls.ComboBox)sender).DataContext as OrderProductOption;
            // The option is looked up first in the master data context by the NordaTiaOptionPk
            // stored on the product option. Only when no row matches is the combo box's selected
            // item used instead.
            var iqOption = ProjectController.FlowMasterDataContext.NordaTiaOptions.FirstOrDefault(i => i.PrimaryKey == productOption.NordaTiaOptionPk);
            if (iqOption == null)
                iqOption = ((System.Windows.Controls.ComboBox)sender).SelectedItem as NordaTiaOption;
            string resourceURL = null;

            // A resource URL is passed only for PUD or SYDEVEX projects. Elsewhere it stays null.
            if (ProjectController.CurrentFlowProject.isPUD || ProjectController.CurrentFlowProject.isSYDEVEX)
            {
                resourceURL = iqOption.ResourceURL;
            }
            if (productOption != null && iqOption != null)
            {
                // An option without a group passes an empty group label rather than null.
                string groupLabel = "";
                if (iqOption.NordaTiaOptionGroup != null)
                    groupLabel = iqOption.NordaTiaOptionGroup.Label;

                OrderEntryController.AddImageOption(productOption, iqOption.Label, groupLabel, resourceURL);
            }
        }

        /// <summary>
        /// Logs the click, then leaves the closing to whoever handles CloseOrderEntryRequested.
        /// </summary>
        private void btnCloseOrderEntry_Click(object sender, RoutedEventArgs e)
        {
            logger.Info("Clicked Close Order Entry button");
            CloseOrderEntryRequested(sender, e);
        }

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            SetDefaultFocus();
        }

        /// <summary>
        /// Releasing the left mouse button over the key-map label asks the subscriber to clear the
        /// key history; the panel itself keeps none.
        /// </summary>
        private void lblCurrentKeyMap_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ClearKeyHistoryRequested(sender, e);
        }

        /// <summary>
        /// Catalog, image and subject-order option actions are passed on unchanged; the two delete
        /// handlers raise the panel's Remove events.
        /// </summary>
        private void CatalogOptionRecordDisplay_AddCatalogOptionInvoked(object sender, Lib.Helpers.EventArgs<FlowCatalogOption> e)
        {
            AddCatalogOptionInvoked(sender, e);
        }

        private void ImageOptionRecordDisplay_DeleteImageOptionInvoked(object sender, Lib.Helpers.EventArgs<OrderImageOption> e)
        {
            RemoveImageOptionInvoked(sender, e);
        }

        private void SubjectOrderOptionRecordDisplay_DeleteSubjectOrderOptionInvoked(object sender, Lib.Helpers.EventArgs<OrderSubjectOrderOption> e)
        {
            RemoveSubjectOrderOptionInvoked(sender, e);
        }

        private void chkDirectShip_Checked(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Sets the subject order's shipping fields and its packages' shipment type. It then copies
        /// the address onto direct packages and saves through UpdateDirectShipmentData. A null
        /// subject, or a subject with no order, leaves everything unchanged.
        /// </summary>
        private void UpdatePackagesShipmentType(Subject subject, string newType)
        {
            if (subject != null && subject.SubjectOrder != null)
            {
                // With no type given, the order flag decides: Directship true gives direct, while
                // false or null (null ?? false) gives pickup.
                if (newType == null)
                {
                    if (((subject.SubjectOrder.Directship) ?? false) == true)
                        newType = "direct";
                    else
                        newType = "pickup";
                }

                if (newType == "direct")
                {
                    // Each lookup compares FieldDesc in lower case, so a field named FirstName or
                    // FIRSTNAME matches. When names repeat, the first match wins.
                    var firstName = subject.SubjectData.FirstOrDefault((SubjectDatum sd) =>
                    {
                        return sd.FieldDesc.ToLower() == "firstname";
                    });
                    var lastName = subject.SubjectData.FirstOrDefault((SubjectDatum sd) =>
                    {
                        return sd.FieldDesc.ToLower() == "lastname";
                    });
                    var parent = subject.SubjectData.FirstOrDefault((SubjectDatum sd) =>
                    {
                        return sd.FieldDesc.ToLower() == "parent";
                    });
                    var address = subject.SubjectData.FirstOrDefault((SubjectDatum sd) =>
                    {
                        return sd.FieldDesc.ToLower() == "address";
                    });
                    var city = subject.SubjectData.FirstOrDefault((SubjectDatum sd) =>
                    {
                        return sd.FieldDesc.ToLower() == "city";
                    });
                    var state = subject.SubjectData.FirstOrDefault((SubjectDatum sd) =>
                    {
                        return sd.FieldDesc.ToLower() == "state";
                    });
                    var zip = subject.SubjectData.FirstOrDefault((SubjectDatum sd) =>
                    {
                        return sd.FieldDesc.ToLower() == "zip";
                    });

                    var curOrder = subject.SubjectOrder;
                    // Only empty order fields are filled, so a shipping value already on the order
                    // is kept. The parent field is tried first. If its value is not a string it
                    // gives null, the name stays empty, and the first and last name step below
                    // fills it.
                    if (parent != null && String.IsNullOrEmpty(curOrder.ShippingName))
                    {
                        curOrder.ShippingName = parent.Value as string;
                    }
                    // Example: with no parent field, a first name of Ann and a last name of Lee
                    // give Ann Lee; a null last name gives Ann followed by a space.
                    if (firstName != null && lastName != null && String.IsNullOrEmpty(curOrder.ShippingName))
                    {
                        curOrder.ShippingName = ((firstName.Value as string) + " " + lastName.Value?.ToString());
                    }
                    if (address != null && String.IsNullOrEmpty(curOrder.ShippingAddress))
                    {
                        curOrder.ShippingAddress = address.Value as string;
                    }
                    if (city != null && String.IsNullOrEmpty(curOrder.ShippingCity))
                    {
                        curOrder.ShippingCity = city.Value as string;
                    }
                    if (state != null && String.IsNullOrEmpty(curOrder.ShippingState))
                    {
                        curOrder.ShippingState = state.Value as string;
                    }
                    if (zip != null && String.IsNullOrEmpty(curOrder.ShippingZipCode))
                    {
                        curOrder.ShippingZipCode = zip.Value as string;
                    }
                }
                else
                {
                    // Any type other than direct, such as pickup, clears all five shipping fields,
                    // including ones typed by hand.
                    var curOrder = subject.SubjectOrder;
                    curOrder.ShippingName = "";
                    curOrder.ShippingAddress = "";
                    curOrder.ShippingCity = "";
                    curOrder.ShippingState = "";
                    curOrder.ShippingZipCode = "";
                }
                // Only packages with no LabOrderDate that are not online orders change type; the
                // rest keep theirs.
                foreach (OrderPackage package in subject.SubjectOrder.OrderPackageList)
                {
                    if (!package.LabOrderDate.HasValue)
                    {
                        if (!package.IsOnlineOrder)
                        {
                            package.ShipmentType = newType;
                            package.UpdateShipmentType();
                        }
                    }
                }
                // The address copy and the save in UpdateDirectShipmentData both run before
                // UpdateOrderPackages is called on the subject's order.
                UpdateDirectShipmentData(subject);
                subject.SubjectOrder.UpdateOrderPackages();
            }
        }

        private void chkDirectShip_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Copies a shipping address onto the subject's direct packages that have no LabOrderDate
        /// and are not online orders. It then submits the project's data context, so each call
        /// saves every pending change on that context, not only these.
        /// </summary>
        private void UpdateDirectShipmentData(Subject subject)
        {
            foreach (OrderPackage package in subject.SubjectOrder.OrderPackages)
            {
                if (package.ShipmentType == "direct")
                {
                    if (!package.LabOrderDate.HasValue)
                    {
                        if (!package.IsOnlineOrder)
                        {
                            // The city text box decides the source. A typed city makes all five
                            // text boxes the source, even if the others are blank. Example: a city
                            // of Boise with an empty name box gives each package an empty first
                            // name. With no city, the order's shipping fields are used.
                            if (!String.IsNullOrEmpty(txtDirectShipCity.Text))
                            {
                                package.ShippingFirstName = txtDirectShipName.Text;
                                package.ShippingAddress = txtDirectShipAddress.Text;
                                package.ShippingCity = txtDirectShipCity.Text;
                                package.ShippingState = txtDirectShipState.Text;
                                package.ShippingZip = txtDirectShipZip.Text;
                            }
                            else
                            {
                                package.ShippingFirstName = subject.SubjectOrder.ShippingName;
                                package.ShippingAddress = subject.SubjectOrder.ShippingAddress;
                                package.ShippingCity = subject.SubjectOrder.ShippingCity;
                                package.ShippingState = subject.SubjectOrder.ShippingState;
                                package.ShippingZip = subject.SubjectOrder.ShippingZipCode;
                            }
                            package.UpdateShipLabel();
                        }
                    }
                }
            }

            ProjectController.CurrentFlowProject.FlowProjectDataContext.SubmitChanges();

        }

        private void txtDirectShip_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Marking the tunneling key event handled stops keys from reaching the combo box, so the
        /// keyboard cannot change the chosen catalog.
        /// </summary>
        private void FlowCatalogComboBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void FlowCatalogComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Once a catalog is chosen, the prompt label and the combo box are both collapsed.
            lblSelectCatalog.Visibility = System.Windows.Visibility.Collapsed;
            FlowCatalogComboBox.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void txtField_LostFocus(object sender, RoutedEventArgs e)
        {
            RemoveScanPrefixFromShippingData();
        }

        private void RemoveScanPrefixFromShippingData()
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Applies the shipping address again to the current subject's direct packages and
            // saves, without changing any package's shipment type.
            Subject currentSubject = ProjectController.CurrentFlowProject.SubjectList.CurrentItem;
            UpdateDirectShipmentData(currentSubject);
        }

        private void chkAutoExpandOrders_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Click fires on user toggles, not when IsChecked is set from code, so a binding that
        /// changes the box does not run this handler.
        /// </summary>
        private void chkDirectShip_Click(object sender, RoutedEventArgs e)
        {
            if (chkDirectShip.IsChecked == true)
            {
                // Only the subject list's current item is updated. The capture controller's
                // subject (none on the Edit screen before Capture opens) is read just to log when
                // the two differ.
                Subject subject1 = ProjectController.CurrentFlowProject.SubjectList.CurrentItem;
                Subject subject2 = ProjectController.FlowController.CaptureController?.SubjectRecordController.CurrentSubject;
                if (subject1 != subject2)
                {
                    logger.Info("test");
                }
                UpdatePackagesShipmentType(subject1, "direct");
            }
            else
            {
                Subject subject1 = ProjectController.CurrentFlowProject.SubjectList.CurrentItem;
                Subject subject2 = ProjectController.FlowController.CaptureController?.SubjectRecordController.CurrentSubject;
                if (subject1 != subject2)
                {
                    logger.Info("test");
                }
                // Unchecking sets pickup, which clears the order's shipping fields before the
                // packages are updated.
                UpdatePackagesShipmentType(subject1, "pickup");
            }
        }
    }
}
