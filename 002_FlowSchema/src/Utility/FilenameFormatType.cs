namespace Flow.Schema.Utility
{
    /// <summary>
    /// The image file name formats a template or project can choose (its ImageFormatTypeID); the
    /// numbers match ImageFileNameFormatter's format types.
    /// </summary>
    public enum FilenameFormatType
    {
        /// <summary>
        /// The original file name with the image sequence appended, and no field prefixes.
        /// </summary>
        SingleField = 1
    }
}
