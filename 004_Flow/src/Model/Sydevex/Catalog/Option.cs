namespace Flow.Model.Sydevex.Catalog
{
    /// <summary>
    /// One option of an option group.
    /// </summary>
    public class Option
    {
        public string LabID { get; set; }

        public string Name { get; set; }

        public string SKU { get; set; }

        /// <summary>Price in cents.</summary>
        public int Price { get; set; }
    }
}
