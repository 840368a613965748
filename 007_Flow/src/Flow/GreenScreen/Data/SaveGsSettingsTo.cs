namespace Flow.GreenScreen.Data
{
    /// <summary>
    /// Which images the host applies saved green-screen settings to (PanelData.SetConfigurationXml).
    /// </summary>
    public enum SaveGsSettingsTo
    {
        XThisImage,
        XAllImagesInThisSubject,
        XAllImagesAndAllSubjects,
        XCurrentView
    }
}
