using System.Collections.Generic;

namespace Flow.Model.Sydevex.Catalog
{
    /// <summary>
    /// A lab product of the catalog.
    /// </summary>
    public class Product
    {
        public Product()
        {
            Filters = new List<string>();
            Pricing = new List<Pricing>();
            ImageNodes = new List<ImageNode>();
            ProductOptions = new List<OptionGroup>();
        }

        public Product(string id, string catID)
            : this()
        {
            ID = id;
            CatID = catID;
        }

        public string ID { get; set; }

        public string CatID { get; set; }

        /// <summary>A number the lab gives the product; when positive it is the product's key.</summary>
        public int UniqueNumID { get; set; }

        public string Name { get; set; }

        /// <summary>May carry customer tags in brackets, e.g. "Canvas [123]".</summary>
        public string Description { get; set; }

        public string SKU { get; set; }

        public string Map { get; set; }

        /// <summary>IDs of the filters (product groups) the product belongs to.</summary>
        public List<string> Filters { get; set; }

        public List<Pricing> Pricing { get; set; }

        public List<ImageNode> ImageNodes { get; set; }

        public List<OptionGroup> ProductOptions { get; set; }
    }
}
