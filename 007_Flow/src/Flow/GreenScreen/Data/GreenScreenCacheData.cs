namespace Flow.GreenScreen.Data
{
    /// <summary>
    /// One composite to render or to find in the green-screen cache: the foreground image, its
    /// orientation in degrees, its keying settings (SelectionConfiguration XML, null for a PNG that
    /// already has its transparency), the background and the file the composite is written to.
    /// Serialized as XML for the outside render program.
    /// </summary>
    public class GreenScreenCacheData
    {
        public string ForegroundPath { get; set; }
        public string RenderPath { get; set; }
        public int Orientation { get; set; }
        public string BackgroundPath { get; set; }
        public string GreenScreenSettings { get; set; }
    }
}
