/*
 * Holds the calendar events of one job as a chunk of type APPOINTMENTS, saved to a file ending in
 * .appointments.
 */
using System.Collections.Generic;

namespace LotusNotesAgent
{
    public class AppointmensChunk : MigrationChunk
    {
        public List<SydedexCalendarEvent> Items { get; set; } = new List<SydedexCalendarEvent>();

        public AppointmensChunk(int projectId, int objectId) : base(projectId, objectId, Types.APPOINTMENTS)
        {
        }
    }
}
