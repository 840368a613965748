/*
 * Holds the properties panel's state: the item being edited, the graphics units, the controller,
 * and a ShowNewFeatures flag read from FlowContext.
 */
using Flow.Designer.Controller;
using Flow.Designer.Lib.Service;
using Flow.Designer.Model.Settings;
using Flow.Lib;

namespace Flow.Designer.Model.Designer
{
    public class PropertiesPanelModel
    {
        public ILayoutItem LayoutItem { get; set; }
        public GraphicsUnits GraphicsUnits { get; set; }
        public PropertiesController PropertiesController { get; set; }

        public bool ShowNewFeatures { get; set; }

        public PropertiesPanelModel(PropertiesController propertiesController)
        {
            PropertiesController = propertiesController;
            // The flag is copied once, so later changes to FlowContext.ShowNewFeatures do not
            // reach an existing instance.
            ShowNewFeatures = FlowContext.ShowNewFeatures;
        }
    }
}
