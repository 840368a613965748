namespace Flow.Lib.Preferences
{
    /// <summary>
    /// Where projects and image-match exports are uploaded to.
    /// </summary>
    public class ProjectTransferPreferences
    {
        public string HostAddress { get; set; }
        public string RemoteImageMatchDirectory { get; set; }
    }
}
