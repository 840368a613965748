namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer to creating (or updating) a photo record.
    /// </summary>
    public class CreateImageResults
    {
        public CreateImageResultsPhoto photo { get; set; }
    }
}
