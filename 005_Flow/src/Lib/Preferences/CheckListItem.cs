using System.Xml.Serialization;

namespace Flow.Lib.Preferences
{
    /// <summary>
    /// One line of a checklist the user ticks off (before capture, before export). The lists
    /// come from XML files in the CustomSettings folder; whether a line is ticked is not stored.
    /// </summary>
    public class CheckListItem
    {
        public string Description { get; set; }

        [XmlIgnore]
        public bool IsChecked { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
