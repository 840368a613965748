using System.Collections.Generic;
using System.Linq;

namespace Flow.Lib.Preferences.ExportCheckList
{
    /// <summary>
    /// The checks made before a project is exported (CustomSettings/ExportCheckList.xml).
    /// </summary>
    public class ExportCheckList
    {
        public ExportCheckList()
        {
            CheckListItems = new List<CheckListItem>();
        }

        public List<CheckListItem> CheckListItems { get; set; }

        /// <summary>
        /// True when every line is ticked.
        /// </summary>
        public bool IsCompleted
        {
            get { return CheckListItems.All(i => i.IsChecked); }
        }
    }
}
