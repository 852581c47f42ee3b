namespace LotusNotesAgent
{
    /// <summary>
    /// How the agent reaches Notes and what it migrates.
    /// </summary>
    public class LotusAgentConfiguration
    {
        /// <summary>
        /// Password of the Notes ID; "-p" on the command line replaces it.
        /// </summary>
        public string Password { get; set; }

        public int Threads { get; set; }

        /// <summary>
        /// Folder of the chunk files.
        /// </summary>
        public string TempDirectory { get; set; }

        public string ServerName { get; set; }

        /// <summary>
        /// File name of the Domino directory, and its title, tried when the file is not found.
        /// </summary>
        public string AddressBookDatabaseName { get; set; }
        public string AddressBookDatabaseLabel { get; set; }

        /// <summary>
        /// Reads the directory on this machine instead of on ServerName.
        /// </summary>
        public bool UseLocalAddressBook { get; set; }

        public bool MigrateArchives { get; set; }
        public bool MigrateMailboxes { get; set; }
    }
}
