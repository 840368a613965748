namespace Flow.GreenScreen.Data
{
    /// <summary>
    /// A panel that shows the settings of one tool in the settings panel's CanvasData.
    /// </summary>
    public interface IToolDataPanel
    {
        string GetName();
    }
}
