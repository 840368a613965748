/*
 * Offers Error and Info message calls, reached through PlLog.Logger.
 */
namespace RenteLin.Logging
{
    public class ILog
    {

        public void Error(string msg)
        {
            
        }

        public void Info(string msg)
        {
        }

    }
		
}
