namespace Flow.Lib.Preferences
{
    /// <summary>
    /// One entry of a string dictionary as the preferences store it (XmlSerializer cannot write
    /// dictionaries).
    /// </summary>
    public class StringPair
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
