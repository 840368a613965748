namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer to creating an album.
    /// </summary>
    public class PostAlbumResult
    {
        public PostAlbumResultAlbum album { get; set; }
    }
}
