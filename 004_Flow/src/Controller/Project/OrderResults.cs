namespace Flow.Controller.Project
{
    /// <summary>
    /// The SYDEVEX answer to an order submission (JSON, read with JavaScriptSerializer).
    /// </summary>
    public class OrderResults
    {
        public OrderResultsOrderShort order_short { get; set; }
    }
}
