using System.Collections.Generic;

namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer to a request for the photos of an album.
    /// </summary>
    public class SYDEVEXAlbumPhotos
    {
        public List<SYDEVEXAlbumPhoto> photos { get; set; }
    }
}
