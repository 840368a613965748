/*
 * Supplies the horizontal and vertical coordinate lists that positions can snap to.
 */
namespace Flow.Designer.Lib.Service.SnapToService
{
    public interface ISnapLocationProvider
    {
        double[] XSnapLocations { get; }

        double[] YSnapLocations { get; }
    }
}
