using System.Collections.Generic;

namespace Flow.Model.Sydevex.Catalog
{
    /// <summary>
    /// A lab product catalog as the SYDEVEX catalog service sends it (JSON, read with
    /// JavaScriptSerializer into CatalogContent.content), or as the program builds it from a local
    /// lab catalog. Property names are the JSON field names.
    /// </summary>
    public class Catalog
    {
        public Catalog()
        {
            Filters = new List<Filter>();
            OrderOptions = new List<OptionGroup>();
            ImageOptions = new List<OptionGroup>();
            Products = new List<Product>();
        }

        public string Name { get; set; }

        /// <summary>Kept as the text received; the sync compares it, as a date, with the stored catalog's.</summary>
        public string LastModifiedDate { get; set; }

        public int SchemaVersion { get; set; }

        /// <summary>Product groups; a filter with sub-filters becomes one group per sub-filter.</summary>
        public List<Filter> Filters { get; set; }

        /// <summary>Options that apply to a whole order.</summary>
        public List<OptionGroup> OrderOptions { get; set; }

        /// <summary>Options that apply to one image.</summary>
        public List<OptionGroup> ImageOptions { get; set; }

        public List<Product> Products { get; set; }
    }
}
