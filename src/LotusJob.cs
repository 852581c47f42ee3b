namespace LotusNotesAgent
{
    /// <summary>
    /// A mailbox to migrate, as the platform hands it out.
    /// </summary>
    public class LotusJob
    {
        public int ObjectId { get; set; }
        public string SourceEmailAddress { get; set; }
    }
}
