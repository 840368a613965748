using System.Windows.Controls;
using Flow.Controller.Edit;

namespace Flow.View.Edit
{
    /// <summary>
    /// The Edit screen: hosts the edit content panel, which the edit controller drives.
    /// </summary>
    public partial class EditDockPanel : UserControl
    {
        private EditController _editController;

        /// <summary>
        /// Set by EditController.Main once its FlowController is known; the content panel gets the
        /// same FlowController, since its handlers reach the project through it.
        /// </summary>
        public EditController EditController
        {
            get { return _editController; }
            set
            {
                _editController = value;
                if (value != null)
                {
                    EditContentPanel.FlowController = value.FlowController;
                }
            }
        }

        public EditDockPanel()
        {
            InitializeComponent();
        }
    }
}
