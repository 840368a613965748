namespace Flow.Model.Settings
{
	/// <summary>
	/// The machine's folders, kept by ConfigRepository as ApplicationConfig.xml in the config folder.
	/// </summary>
	public class ApplicationConfig
	{
		public string HotfolderDirectory { get; set; }

		public string ProjectsWorkspace { get; set; }
	}
}
