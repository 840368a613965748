/*
 * Shows a ProjectGallery summary and, on the import button's click, raises LoadOrdersInvoked with
 * the gallery from DataContext so the host loads its orders.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Flow.Schema.LinqModel.DataContext;
using Flow.Lib.Helpers;
using Flow.Controls;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// Interaction logic for NordaTiaGalleryOrderSummary.xaml
    /// </summary>
    public partial class NordaTiaGalleryOrderSummary : UserControl
    {

        public event EventHandler<EventArgs<ProjectGallery>> LoadOrdersInvoked = (e, g) => { return; };

        /// <summary>
        /// Initializes a new instance of the <see cref="NordaTiaGalleryOrderSummary"/> class.
        /// </summary>
        public NordaTiaGalleryOrderSummary()
        {
            InitializeComponent();
        }

        private void btnImportOrders_Click(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if DataContext holds another type, while null reaches
            // handlers as a null gallery.
            ProjectGallery projectGallery = (ProjectGallery)this.DataContext;
            LoadOrdersInvoked(this, new EventArgs<ProjectGallery>(projectGallery));
        }
    }
}
