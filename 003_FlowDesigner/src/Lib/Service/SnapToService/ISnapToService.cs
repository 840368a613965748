/*
 * Maps X and Y coordinates to snapped values, with Start to begin snapping.
 */
namespace Flow.Designer.Lib.Service.SnapToService
{
    public interface ISnapToService
    {
        void Start();

        double SnapX(double src);

        double SnapY(double src);
    }
}
