namespace Flow.GreenScreen.Managers.Panels
{
    /// <summary>
    /// The manager of a variant's settings panel (ImageMatchSettingPanelManager,
    /// DRAROTIXSettingsPanelManager); ManagerTracker.SettingsPanelManager holds the one in use.
    /// </summary>
    public interface ISettingsPanelManager
    {
    }
}
