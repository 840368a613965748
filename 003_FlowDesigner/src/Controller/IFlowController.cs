namespace Flow.Designer.Controller
{
    /// <summary>
    /// Marks a controller of one of the program's screens.
    /// </summary>
    public interface IFlowController
    {
    }
}
