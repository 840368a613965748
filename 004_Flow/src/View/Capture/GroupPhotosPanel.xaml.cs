using System.Windows.Controls;
using Flow.Controller;

namespace Flow.View.Capture
{
    /// <summary>
    /// The group photos pane of the capture screen; its data context is the project's group image
    /// list and CaptureController handles the list's events.
    /// </summary>
    public partial class GroupPhotosPanel : UserControl
    {
        public FlowController FlowController { get; set; }

        public GroupPhotosPanel()
        {
            InitializeComponent();
        }
    }
}
