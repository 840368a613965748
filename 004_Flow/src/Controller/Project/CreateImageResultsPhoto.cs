namespace Flow.Controller.Project
{
    /// <summary>
    /// A photo record; presigned_post is the form the file itself is sent with, and is missing
    /// when the service already holds the file (merge_duplicate).
    /// </summary>
    public class CreateImageResultsPhoto
    {
        public string id { get; set; }
        public CreateImageResultsPresignedPost presigned_post { get; set; }
    }
}
