using System.Collections.Generic;

namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer to a request for the albums of a project.
    /// </summary>
    public class GetAlbumsResults
    {
        public List<PostAlbumResultAlbum> albums { get; set; }
    }
}
