namespace Flow.Controller.Project
{
    /// <summary>
    /// One SYDEVEX album (JSON, read with JavaScriptSerializer).
    /// </summary>
    public class PostAlbumResultAlbum
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
