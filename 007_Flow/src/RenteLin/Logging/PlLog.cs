/*
 * Creates one shared ILog on the first access to Logger and returns that same instance afterwards.
 */
namespace RenteLin.Logging
{
    public class PlLog
    {
        private static ILog _logger = null;

        public static ILog Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = new ILog();
                }
                return _logger;
            }
        }

    }

}
