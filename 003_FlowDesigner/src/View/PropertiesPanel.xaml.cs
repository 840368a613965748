namespace Flow.Designer.View
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PropertiesPanel.xaml
    /// </summary>
    public partial class PropertiesPanel : UserControl {

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertiesPanel" /> class.
        /// </summary>
        public PropertiesPanel() {
            // Builds the XAML content, which starts as the empty uxContentPanel until an editor is
            // assigned.
            this.InitializeComponent();
        }

		#endregion

		#region Properties

		public UserControl SelectedPropertiesElement {
			get {
				return (UserControl)this.Content;
			}
			set {
				// Assigning Content replaces the DockPanel declared in XAML, so uxContentPanel
				// leaves the visual tree once an editor is shown.
				this.Content = value;
			}
		}
		#endregion

	}
}
