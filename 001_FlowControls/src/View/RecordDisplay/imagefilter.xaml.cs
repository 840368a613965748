/*
 * Re-raises this control's filter inputs as its own public events: a combo-box selection change,
 * and changes to the selected date of two date pickers. The constructor watches each picker's
 * SelectedDate dependency property through a value-changed handler, so a host subscribes only to
 * this control's events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// Interaction logic for ImageFilter.xaml
    /// </summary>
    public partial class ImageFilter : UserControl
    {
        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check when no host
        /// has subscribed.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> ImageFilterChanged = (e, g) => { return; };
        public event EventHandler<EventArgs> ImageFilterBeginDateChanged = (e, g) => { return; };
        public event EventHandler<EventArgs> ImageFilterEndDateChanged = (e, g) => { return; };
        public event EventHandler<EventArgs> ImageSourceChanged = (e, g) => { return; };

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageFilter"/> class.
        /// </summary>
        public ImageFilter()
        {
            InitializeComponent();

            // Subscribe to date changed events
            DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(Xceed.Wpf.Controls.DatePicker.SelectedDateProperty, typeof(Xceed.Wpf.Controls.DatePicker));
            
            // One descriptor serves both pickers, and the instance passed chooses which picker is
            // watched. This must follow InitializeComponent, which assigns the named pickers.
            descriptor.AddValueChanged(this.FilterBeginSearchDate, new EventHandler(this.FilterBeginDate_Changed));
            descriptor.AddValueChanged(this.FilterEndSearchDate, new EventHandler(this.FilterEndDate_Changed));
        }

        private void cmbImageFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ImageFilterChanged(sender, e);
        }

        private void FilterBeginDate_Changed(object sender, EventArgs e)
        {
            ImageFilterBeginDateChanged(sender, e);
        }

        private void FilterEndDate_Changed(object sender, EventArgs e)
        {
            ImageFilterEndDateChanged(sender, e);
        }

        private void cmbImageSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }



    }
}
