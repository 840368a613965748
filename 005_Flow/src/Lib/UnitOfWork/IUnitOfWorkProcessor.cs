namespace Flow.Lib.UnitOfWork
{
    /// <summary>
    /// Runs batches of work in the background, one after another.
    /// </summary>
    public interface IUnitOfWorkProcessor
    {
        void SubmitBatch(UnitOfWorkBatch batch);
    }
}
