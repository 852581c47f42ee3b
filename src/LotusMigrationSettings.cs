using System;

namespace LotusNotesAgent
{
    /// <summary>
    /// What to migrate for one job. Mails dated outside StartTime and EndTime are skipped.
    /// </summary>
    public class LotusMigrationSettings
    {
        public bool MigrateMails { get; set; }
        public bool MigrateAppointments { get; set; }
        public bool MigrateContacts { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
