namespace Flow.GreenScreen.Data
{
    /// <summary>
    /// The tool the toolbar has made current (PanelData.CurrentTool); each tool manager acts only
    /// while its own tool is current.
    /// </summary>
    public enum ToolType
    {
        None,
        ColorPicker,
        BackgroundDefinition,
        Brush,
        PolygonSelection,
        Bezier,
        Hand,
        Zoom
    }
}
