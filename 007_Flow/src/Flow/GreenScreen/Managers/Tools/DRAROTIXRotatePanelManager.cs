using Flow.GreenScreen.Data;
using Flow.GreenScreen.Panels;

namespace Flow.GreenScreen.Managers.Tools
{
    /// <summary>
    /// The rotate panel's buttons turn the view of the image a quarter turn; the image and its
    /// settings stay as they are.
    /// </summary>
    public class DRAROTIXRotatePanelManager : GenericManager
    {
        public DRAROTIXRotatePanelManager(DRAROTIXRotatePanel panel, PanelData data)
            : base(data)
        {
            panel.buttonRotateLeft.Click += (s, e) => ManagerTracker.ImageDisplayManager.Rotate(-90);
            panel.buttonRotateRight.Click += (s, e) => ManagerTracker.ImageDisplayManager.Rotate(90);
        }
    }
}
