using System;

namespace Flow.Controller.Project
{
    /// <summary>
    /// A photo of an album; upload_verified_at stays empty until its file upload is verified, and
    /// presigned_get is the address to download the file from.
    /// </summary>
    public class SYDEVEXAlbumPhoto
    {
        public string id { get; set; }
        public string upload_file_name { get; set; }
        public DateTime? upload_verified_at { get; set; }
        public string presigned_get { get; set; }
        public string photographer_external_id { get; set; }
    }
}
