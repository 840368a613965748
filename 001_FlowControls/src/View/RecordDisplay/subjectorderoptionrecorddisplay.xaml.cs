/*
 * Displays one OrderSubjectOrderOption from DataContext and, when its delete button is clicked,
 * raises DeleteSubjectOrderOptionInvoked carrying that record so the host removes it. A dependency
 * property holds the display context, which defaults to ImageAssignment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Flow.Schema.LinqModel.DataContext;
using Flow.Lib.Helpers;

namespace Flow.Controls.View.RecordDisplay
{
    /// <summary>
    /// Interaction logic for SubjectOrderOptionRecordDisplay.xaml
    /// </summary>
    public partial class SubjectOrderOptionRecordDisplay : UserControl
    {
        public SubjectOrderOptionItemDisplayContext SubjectOrderOptionDisplayContext
        {
            get { return (SubjectOrderOptionItemDisplayContext)GetValue(SubjectOrderOptionDisplayContextProperty); }
            set { SetValue(SubjectOrderOptionDisplayContextProperty, value); }
        }

        protected static DependencyProperty SubjectOrderOptionDisplayContextProperty = DependencyProperty.Register("SubjectOrderOptionDisplayContext", typeof(SubjectOrderOptionItemDisplayContext), typeof(SubjectOrderOptionRecordDisplay), new PropertyMetadata(SubjectOrderOptionItemDisplayContext.ImageAssignment));
 
        /// <summary>
        /// The empty initial handler lets the click handler raise the event without a null check.
        /// </summary>
        public event EventHandler<EventArgs<OrderSubjectOrderOption>> DeleteSubjectOrderOptionInvoked = (e, g) => { return; };

        public SubjectOrderOptionRecordDisplay()
        {
            InitializeComponent();
        }

        private void DeleteSubjectOrderOptionButton_Click(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if DataContext holds another type, while null reaches
            // handlers as a null payload.
            DeleteSubjectOrderOptionInvoked(this, new EventArgs<OrderSubjectOrderOption>((OrderSubjectOrderOption)DataContext));
        }

        private void EditSubjectOrderOptionItemButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ControlButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
