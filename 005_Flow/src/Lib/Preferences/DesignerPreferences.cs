/*
 * Holds the layout designer's print and image output settings, with the constructor supplying the
 * defaults.
 */
namespace Flow.Lib.Preferences
{
    /// <summary>
    /// How the layout designer prints: PrintDestination 0 = printer, 1 = image files.
    /// </summary>
    public class DesignerPreferences
    {
        public DesignerPreferences()
        {
            // The value 1 selects image files, so by default the designer writes jpg files at 300
            // DPI into the program's output folder instead of printing.
            PrintDestination = 1;
            ImageFormat = "jpg";
            ImageDPI = 300;
            RenderQuality = 1;
            ImageOutputFolderPath = FlowContext.FlowOutputDirPath;
        }

        public int PrintDestination { get; set; }
        public string ImageFormat { get; set; }
        public string ImageOutputFolderPath { get; set; }
        public int ImageDPI { get; set; }
        public int RenderQuality { get; set; }
        public bool UseSubjectImageNameInFileName { get; set; }
        public bool UseSubjectNameInFileName { get; set; }
    }
}
