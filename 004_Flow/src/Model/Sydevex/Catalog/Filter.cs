using System.Collections.Generic;

namespace Flow.Model.Sydevex.Catalog
{
    /// <summary>
    /// A product group of the catalog. Products name the filters they belong to by ID.
    /// </summary>
    public class Filter
    {
        public Filter()
        {
            Filters = new List<Filter>();
        }

        public string ID { get; set; }

        public string Name { get; set; }

        /// <summary>Sub-groups; when there are any, the products go into these.</summary>
        public List<Filter> Filters { get; set; }
    }
}
