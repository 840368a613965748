/*
 * Render background source, GsSettings or Order, with fixed values 0 and 1.
 */
namespace Flow.Schema.LinqModel.DataContext
{
    public enum RenderBgSource
    {
        GsSettings = 0,

        Order = 1
        
    }
}
