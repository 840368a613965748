using Flow.Lib.Helpers.TypeEx;
using Flow.Schema.LinqModel.DataContext;
using NLog;



namespace Flow.Schema
{
    /// <summary>
    /// How source columns are assigned to subject fields on import.
    /// </summary>
    public enum ImportColumnStrategies
    {
        Automap,
        AutoMapMatchedOnly,
        ManualAssign
    }

}
