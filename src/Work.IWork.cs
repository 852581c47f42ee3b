namespace LotusNotesAgent
{
    /// <summary>
    /// Marks a unit of work that a WorkQueue can run.
    /// </summary>
    public interface IWork
    {
    }
}
