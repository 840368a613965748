namespace Flow.Designer.Lib.Service.SnapToService
{
    /// <summary>
    /// Snaps nothing: every coordinate comes back unchanged.
    /// </summary>
    public class NullSnapToService : ISnapToService
    {
        public void Start()
        {
        }

        public double SnapX(double src)
        {
            return src;
        }

        public double SnapY(double src)
        {
            return src;
        }
    }
}
