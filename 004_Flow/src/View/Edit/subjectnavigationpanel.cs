/*
 * Code-behind for the subject navigation panel: its constructor only loads the XAML-defined
 * content through InitializeComponent, and the class adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

using Xceed.Wpf.DataGrid;
using Flow.Schema.LinqModel.DataContext;
using Flow.Lib.Helpers;
using Flow.Controls.View.RecordDisplay;
using System.Dynamic;

namespace Flow.View.Edit
{
    /// <summary>
    /// Interaction logic for SubjectNavigationPanel.xaml
    /// </summary>
    public partial class SubjectNavigationPanel : UserControl
    {
        #region constructors

        public SubjectNavigationPanel()
            : base()
        {
            this.InitializeComponent();
        }
        #endregion
    }

}
