namespace Flow.Lib.Preferences
{
    /// <summary>
    /// What an imported order option does: its value goes into a subject field, and/or the
    /// package whose Map matches PackageMap is added (either may be empty).
    /// </summary>
    public class OptionMapping
    {
        public OptionMapping()
        {
        }

        public OptionMapping(string optionName, string subjectField, string packageMap)
        {
            OptionName = optionName;
            SubjectField = subjectField;
            PackageMap = packageMap;
        }

        public string OptionName { get; set; }
        public string SubjectField { get; set; }
        public string PackageMap { get; set; }
    }
}
