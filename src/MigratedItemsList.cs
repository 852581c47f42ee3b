using System.Collections.Generic;

namespace LotusNotesAgent
{
    /// <summary>
    /// Ids of the items a job has already migrated: message ids, appointment UNIDs and contact
    /// note ids. Each list is empty until loaded.
    /// </summary>
    public class MigratedItemsList
    {
        public List<string> MailIds { get; set; } = new List<string>();
        public List<string> AppointementIds { get; set; } = new List<string>();
        public List<string> ContactIds { get; set; } = new List<string>();
    }
}
