using Flow.Schema.LinqModel.DataContext;


namespace Flow.Designer.Model.Settings
{
    /// <summary>
    /// Load comes in two forms, one taking an explicit data context and one without.
    /// </summary>
    public interface IPrintSettingsRepository
    {
        /// <summary>
        /// Loads settings from the database
        /// </summary>
        PrintSettings Load(FlowMasterDataContext fmdc);

        /// <summary>
        /// Loads settings from the database
        /// </summary>
        PrintSettings Load();

        /// <summary>
        /// Updates the database with new settings
        /// </summary>
        void Save(PrintSettings ps);
    }
}
