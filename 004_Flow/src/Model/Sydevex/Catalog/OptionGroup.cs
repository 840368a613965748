using System.Collections.Generic;

namespace Flow.Model.Sydevex.Catalog
{
    /// <summary>
    /// A group of options (order, image or product options), keyed by the lab's ID.
    /// </summary>
    public class OptionGroup
    {
        public OptionGroup()
        {
            Options = new List<Option>();
        }

        public string LabID { get; set; }

        public string Name { get; set; }

        public bool Required { get; set; }

        /// <summary>More than one option of the group may be chosen (the service's field name).</summary>
        public bool MulitSelect { get; set; }

        public List<Option> Options { get; set; }
    }
}
