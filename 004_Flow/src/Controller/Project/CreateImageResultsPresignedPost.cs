using System.Collections.Generic;

namespace Flow.Controller.Project
{
    /// <summary>
    /// Where to post a photo's file, and the form fields to post with it unchanged.
    /// </summary>
    public class CreateImageResultsPresignedPost
    {
        public string url { get; set; }
        public Dictionary<string, string> fields { get; set; }
    }
}
