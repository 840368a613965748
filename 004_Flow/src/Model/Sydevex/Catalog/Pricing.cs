namespace Flow.Model.Sydevex.Catalog
{
    /// <summary>
    /// A price of a product; the first one is the product's price.
    /// </summary>
    public class Pricing
    {
        /// <summary>Amount in cents.</summary>
        public int Amount { get; set; }
    }
}
