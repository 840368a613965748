namespace Flow.Lib.Exceptions
{
    /// <summary>
    /// An exception that knows how to report itself to the user; the exception handler calls
    /// Handle instead of showing its own error report.
    /// </summary>
    public interface IRenteLinException
    {
        void Handle();
    }
}
