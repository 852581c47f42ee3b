namespace LotusNotesAgent
{
    /// <summary>
    /// A database read for a user besides the own mail file: an archive or a shared mailbox.
    /// </summary>
    public class LotusMailbox
    {
        public string Email { get; set; }

        /// <summary>
        /// The file lies on a network share, so it is opened by path and not on a server.
        /// </summary>
        public bool NetworkFile { get; set; }

        public string DominoServer { get; set; }
        public string NSFFilePath { get; set; }
    }
}
