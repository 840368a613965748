namespace Flow.Controller.Project
{
    /// <summary>
    /// Progress of a download from SYDEVEX, passed with each progress report of the worker.
    /// </summary>
    public class SYDEVEXDownloadStats
    {
        public string LatestMessage { get; set; }
        public int ImagesDownloaded { get; set; }
        public int SubjectsAdded { get; set; }
        public int SubjectsModified { get; set; }
    }
}
