/*
 * Switches every field in the two data columns into edit mode by setting each item's IsEditing
 * flag, then hands each column its list back.
 */
using Flow.Controls.Model;
using System.Windows.Controls;

namespace Flow.Controls.DataDisplay
{
    /// <summary>
    /// Interaction logic for KeyFieldsGridLayout.xaml
    /// </summary>
    public partial class KeyFieldsGridLayout : UserControl
    {
        public KeyFieldsGridLayout()
        {
            InitializeComponent();
        }

        #region public methods

        /// <summary>
        /// Make all data in the grid editable
        /// </summary>
        public void EditCurrentRecord()
        {
            // Both columns must already hold a KeyFieldsGridLayoutData as ItemsSource. Any other
            // source makes the cast yield null, and the loop then throws.
            KeyFieldsGridLayoutData dataLeft = uxLeftDataCol.ItemsSource as KeyFieldsGridLayoutData;

            foreach (EditableFieldData field in dataLeft)
                field.IsEditing = true;

            uxLeftDataCol.ItemsSource = dataLeft;

            KeyFieldsGridLayoutData dataRight = uxRightDataCol.ItemsSource as KeyFieldsGridLayoutData;

            foreach (EditableFieldData field in dataRight)
                field.IsEditing = true;

            uxRightDataCol.ItemsSource = dataRight;
        }
        #endregion
    }
}
