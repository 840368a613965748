/*
 * Displays one OrderImageOption record taken from DataContext and raises DeleteImageOptionInvoked
 * with that record when its delete button is clicked, so the host does the removal. A dependency
 * property carries the display context, which defaults to ImageAssignment. On load, records from
 * online orders get a tinted background.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Flow.Lib.Helpers;
using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// Interaction logic for ImageOptionRecordDisplay.xaml
    /// </summary>
    public partial class ImageOptionRecordDisplay : UserControl
    {
        public ImageOptionItemDisplayContext ImageOptionDisplayContext
        {
            get { return (ImageOptionItemDisplayContext)GetValue(ImageOptionDisplayContextProperty); }
            set { SetValue(ImageOptionDisplayContextProperty, value); }
        }

        protected static DependencyProperty ImageOptionDisplayContextProperty = DependencyProperty.Register("ImageOptionDisplayContext", typeof(ImageOptionItemDisplayContext), typeof(ImageOptionRecordDisplay), new PropertyMetadata(ImageOptionItemDisplayContext.ImageAssignment));

        public event EventHandler<EventArgs<OrderImageOption>> DeleteImageOptionInvoked = (e, g) => { return; };

        public ImageOptionRecordDisplay()
        {
            InitializeComponent();
        }

        private void DeleteImageOptionButton_Click(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if DataContext holds another type, while a null DataContext
            // reaches handlers as a null payload.
            DeleteImageOptionInvoked(this, new EventArgs<OrderImageOption>((OrderImageOption)DataContext));
        }

        private void EditImageOptionItemButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ControlButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The tint is decided from isOnlineOrder when Loaded fires, not when DataContext changes.
        /// A context that is not an OrderImageOption keeps the XAML background.
        /// </summary>
        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            OrderImageOption imageOption = DataContext as OrderImageOption;

            if (imageOption == null) return;
            if (imageOption.isOnlineOrder)
            {
                // Alpha 64 of 255 makes the dark green about a quarter opaque, so the row content
                // stays readable.
                SolidColorBrush newSpecialColor = new SolidColorBrush(Color.FromArgb(64, 0, 100, 0));
                gridAll.Background = newSpecialColor;
            }
        }
    }
}
