namespace Flow.Controller.Project
{
    /// <summary>
    /// The submitted order in short; sequential_id is the lab's order number.
    /// </summary>
    public class OrderResultsOrderShort
    {
        public string id { get; set; }
        public long sequential_id { get; set; }
    }
}
