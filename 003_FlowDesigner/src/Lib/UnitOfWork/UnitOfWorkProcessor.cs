namespace Flow.Lib.UnitOfWork
{
    /// <summary>
    /// Runs a batch at once on the calling thread. Layout rendering submits from its own STA
    /// thread, which the WPF drawing in the units needs.
    /// </summary>
    public class UnitOfWorkProcessor : IUnitOfWorkProcessor
    {
        public void SubmitBatch(UnitOfWorkBatch batch)
        {
            batch.Run();
        }
    }
}
