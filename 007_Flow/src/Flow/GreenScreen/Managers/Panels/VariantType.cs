namespace Flow.GreenScreen.Managers.Panels
{
    /// <summary>
    /// Which green-screen panel is built. Visible: the plain panel with a recordset line;
    /// ImageMatch: the default toolbar and settings; DRAROTIX: rotation, the background list and
    /// saving to the host (the form Flow uses).
    /// </summary>
    public enum VariantType
    {
        Visible,
        ImageMatch,
        DRAROTIX
    }
}
