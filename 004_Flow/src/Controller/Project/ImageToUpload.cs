using Flow.Schema.LinqModel.DataContext;

namespace Flow.Controller.Project
{
    /// <summary>
    /// One file to make from a subject image for a SYDEVEX upload: the original as it is
    /// (useGSOriginal) or a render over BackgroundPath, as JPEG or PNG, with the chroma_key value
    /// to send.
    /// </summary>
    internal class ImageToUpload
    {
        public SubjectImage SubjectImage { get; set; }
        public string BackgroundPath { get; set; }
        public bool uploadPng { get; set; }
        public bool useGSOriginal { get; set; }
        public string chromakeyString { get; set; }
    }
}
