using System.Collections.Generic;
using System.Linq;

namespace Flow.Lib.Preferences.PreCaptureCheckList
{
    /// <summary>
    /// The checks made before capture starts (CustomSettings/PreCaptureCheckList.xml).
    /// </summary>
    public class PreCaptureCheckList
    {
        public PreCaptureCheckList()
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
