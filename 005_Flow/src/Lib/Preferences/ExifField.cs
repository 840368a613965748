namespace Flow.Lib.Preferences
{
    /// <summary>
    /// One EXIF tag of a sample image, offered for meta matching: the tag number (Id), its name
    /// and the value it had in the sample.
    /// </summary>
    public class ExifField
    {
        public ExifField()
        {
        }

        public ExifField(string id, string name, string value)
        {
            Id = id;
            Name = name;
            Value = value;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// The same tag, so a field read back from the preferences selects its entry in a list
        /// of a new sample's fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            ExifField other = obj as ExifField;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id == null ? 0 : Id.GetHashCode();
        }

        public override string ToString()
        {
            return Name + ": " + Value;
        }
    }
}
