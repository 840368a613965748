namespace Flow.GreenScreen.Data
{
    /// <summary>
    /// The job file handed to the outside renderer (JalriDexRenderer.exe): the foreground saved as a
    /// PNG, its keying settings, the background and where the composite goes.
    /// </summary>
    public class ExternalGsRenderData
    {
        public string OriginalImageFilename { get; set; }
        public string ConfigXml { get; set; }
        public string BackgroundPath { get; set; }
        public string RenderedImageFilename { get; set; }
    }
}
