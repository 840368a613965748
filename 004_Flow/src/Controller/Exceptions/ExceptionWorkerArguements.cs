/*
 * Pairs an emailer with the attachment path the exception background worker prepares for it.
 */
using Flow.Lib.Net;
namespace Flow.Controller.Exceptions
{
    public class ExceptionWorkerArguements
    {
        public ExceptionWorkerArguements(Emailer emailer)
        {
            Emailer = emailer;
        }

        public Emailer Emailer { get; set; }

        public string AsyncAttatchment { get; set; }
    }
}
