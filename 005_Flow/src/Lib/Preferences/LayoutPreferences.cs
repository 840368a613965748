/*
 * Holds the layout settings: the layouts and graphics folders, which start at FlowContext's paths,
 * the unit for graphics sizes, and the designer's own preferences.
 */
namespace Flow.Lib.Preferences
{
    public class LayoutPreferences
    {
        public LayoutPreferences()
        {
            // The folder paths are read from FlowContext once, when the object is built.
            LayoutsDirectory = FlowContext.FlowLayoutsDirPath;
            GraphicsDirectory = FlowContext.FlowGraphicsDirPath;
            GraphicsUnits = "Inches";
            Designer = new DesignerPreferences();
        }

        public string LayoutsDirectory { get; set; }
        public string GraphicsDirectory { get; set; }

        /// <summary>
        /// "Inches", "Pixels" or "Centimeters".
        /// </summary>
        public string GraphicsUnits { get; set; }

        public DesignerPreferences Designer { get; set; }
    }
}
