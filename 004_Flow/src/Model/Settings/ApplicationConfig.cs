namespace Flow.Model.Settings
{
    /// <summary>
    /// The working folders of this machine, kept by ConfigRepository as ApplicationConfig.xml in
    /// the config folder: where projects are worked on and which folder the camera drops into.
    /// </summary>
    public class ApplicationConfig
    {
        public string ProjectsWorkspace { get; set; }
        public string HotfolderDirectory { get; set; }
    }
}
