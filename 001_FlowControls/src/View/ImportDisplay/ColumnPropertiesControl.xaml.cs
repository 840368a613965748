using System;
using System.Windows;
using System.Windows.Controls;
using Flow.Lib.Helpers;
using Flow.Schema;

namespace Flow.Controls.View.ImportDisplay
{
    /// <summary>
    /// One column of an import: its source column and the project field it goes into. The
    /// DataContext is the column's ImportColumnPair; the menu lists the pair's SubjectFields, and
    /// the host assigns the field picked.
    /// </summary>
    public partial class ColumnPropertiesControl : UserControl
    {
        /// <summary>
        /// Raised with the column's pair when its field menu opens.
        /// </summary>
        public event EventHandler<EventArgs<object>> ColumnMappingContextMenuOpened = delegate { };

        /// <summary>
        /// Raised with the field picked from the menu.
        /// </summary>
        public event EventHandler<EventArgs<ISubjectField>> SubjectFieldSelected = delegate { };

        public ColumnPropertiesControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A left click opens the same menu as a right click.
        /// </summary>
        private void btnDestinationField_Click(object sender, RoutedEventArgs e)
        {
            mnuSubjectFields.PlacementTarget = btnDestinationField;
            mnuSubjectFields.IsOpen = true;
        }

        private void mnuSubjectFields_Opened(object sender, RoutedEventArgs e)
        {
            ColumnMappingContextMenuOpened(this, new EventArgs<object>(DataContext));
        }

        private void mnuSubjectFields_Click(object sender, RoutedEventArgs e)
        {
            if ((e.OriginalSource as MenuItem)?.DataContext is ISubjectField field)
                SubjectFieldSelected(this, new EventArgs<ISubjectField>(field));
        }
    }
}
