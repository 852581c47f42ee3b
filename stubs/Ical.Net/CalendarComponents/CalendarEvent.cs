// Stand-in for Ical.Net 4: a VEVENT with the properties the agent sets.
using System.Collections.Generic;
using Ical.Net.DataTypes;

namespace Ical.Net.CalendarComponents
{
    public class CalendarEvent
    {
        /// <summary>
        /// Uid starts null in this stub, unlike Ical.Net, which assigns a new GUID when the event
        /// is constructed.
        /// </summary>
        public string Uid { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public Organizer Organizer { get; set; }
        public string Status { get; set; }
        public string Class { get; set; }
        public bool IsAllDay { get; set; }
        public CalDateTime DtStart { get; set; }
        public CalDateTime DtEnd { get; set; }
        public CalDateTime DtStamp { get; set; }
        public IList<Attendee> Attendees { get; } = new List<Attendee>();
        public IList<RecurrencePattern> RecurrenceRules { get; } = new List<RecurrencePattern>();
        public IList<PeriodList> RecurrenceDates { get; } = new List<PeriodList>();
    }
}
