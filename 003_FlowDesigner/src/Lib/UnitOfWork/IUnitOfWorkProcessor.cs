namespace Flow.Lib.UnitOfWork
{
    /// <summary>
    /// Runs a submitted batch of work.
    /// </summary>
    public interface IUnitOfWorkProcessor
    {
        void SubmitBatch(UnitOfWorkBatch batch);
    }
}
