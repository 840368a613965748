using System.Collections.Generic;
using System.Xml;

namespace Flow.Lib.UpdateCheckSync
{
    /// <summary>
    /// What an update check brings: project templates, one XML document each.
    /// </summary>
    public class UpdateCheckStore
    {
        public UpdateCheckStore()
        {
            xmlFiles = new List<XmlDocument>();
        }

        public List<XmlDocument> xmlFiles { get; set; }
    }
}
