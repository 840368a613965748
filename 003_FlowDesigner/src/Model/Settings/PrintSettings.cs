/*
 * Options for printing or exporting: the destination, either printer or image, plus image format,
 * output folder, DPI and file-naming flags. New instances default to image output, "jpg" and the
 * folder "output".
 */
namespace Flow.Designer.Model.Settings
{
    public class PrintSettings
    {
        public enum PrintDestiations : int
        {
            Printer = 0,
            Image = 1
        }

        public PrintDestiations PrintDestination { get; set; }

        public string ImageFormat { get; set; }
        public string ImageOutputFolderPath { get; set; }

        /// <summary>
        /// The constructor does not set this, so it starts at 0.
        /// </summary>
        public int ImageDPI { get; set; }

        public bool UseSubjectImageNameInFileName { get; set; }

        public bool UseSubjectNameInFileName { get; set; }

        public PrintSettings()
        {
            ImageFormat = "jpg";
            ImageOutputFolderPath = "output";
            PrintDestination = PrintDestiations.Image;
        }
    }
}
