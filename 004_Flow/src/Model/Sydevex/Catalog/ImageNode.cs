namespace Flow.Model.Sydevex.Catalog
{
    /// <summary>
    /// An image position of a product (in the product's units).
    /// </summary>
    public class ImageNode
    {
        public ImageNode()
        {
        }

        /// <summary>A node known only by its key; a numeric key is its ID.</summary>
        public ImageNode(string id)
        {
            int parsed;
            if (int.TryParse(id, out parsed))
                ID = parsed;
        }

        public int ID { get; set; }

        public double? X { get; set; }

        public double? Y { get; set; }

        public double? Width { get; set; }

        public double? Height { get; set; }
    }
}
