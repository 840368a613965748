namespace Flow.Lib.Objects
{
    /// <summary>
    /// Data type codes of subject fields (FieldDataType.FieldDataTypeID).
    /// </summary>
    public static class FlowDataTypes
    {
        public const int Money = 5;
    }
}
