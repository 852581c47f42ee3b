namespace LotusNotesAgent
{
    /// <summary>
    /// The agent's settings, read from configuration.json in the working folder.
    /// </summary>
    public class Configuration
    {
        public int ProjectId { get; set; }

        /// <summary>
        /// Base address of the migration platform's API.
        /// </summary>
        public string PlatformUrl { get; set; }

        /// <summary>
        /// The agent's credentials: the header name and the token sent with every request.
        /// </summary>
        public Security Security { get; set; }

        public LotusAgentConfiguration LotusAgentConfiguration { get; set; }
    }
}
