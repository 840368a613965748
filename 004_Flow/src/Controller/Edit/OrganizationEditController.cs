using Flow.View.Edit;

namespace Flow.Controller.Edit
{
    /// <summary>
    /// This class should handle orchestrating between the GUI and the subcomponet controllers.
    /// </summary>
    public class OrganizationEditController
    {
        private OrganizationEditPanel OrganizationEditPanel { get; set; }

        public OrganizationEditController()
        {

        }

        /// <summary>
        /// This is the start up function which passes the GUI display control to the 
        /// specific sub components.
        /// </summary>
        /// <param name="pnl">The display panel that this controller starts off with.</param>
        public void Main(OrganizationEditPanel pnl) 
        {
            // The panel is only stored; no handlers are attached to it here.
            OrganizationEditPanel = pnl;

        }
    }
}
