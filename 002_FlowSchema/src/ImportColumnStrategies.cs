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
        ManualAssign,

        // The names the import panel and the column pairs use for the same three strategies.
        AutoAssignOrClone = Automap,
        AutomapAll = Automap,
        AutomapMatches = AutoMapMatchedOnly,
        AssignManually = ManualAssign
    }

}
