using System;

namespace Flow.Lib.Exceptions
{
    /// <summary>
    /// The program's handler of errors that nothing else caught (the exception controller).
    /// </summary>
    public interface IExceptionHandler
    {
        void HandleException(object sender, Exception e);
    }
}
