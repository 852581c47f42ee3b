// Stand-in for Ical.Net 4: writes one CalendarEvent as an RFC 5545 VEVENT (no VCALENDAR around it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization.DataTypes;

namespace Ical.Net.Serialization
{
    /// <summary>
    /// This stub's serializer is internal and standalone, whereas Ical.Net's EventSerializer is a
    /// public class built on its component serializer.
    /// </summary>
    internal class EventSerializer : IStringSerializer
    {
        private const int MaxLineOctets = 75;

        /// <summary>
        /// Lines are joined with CRLF and the text does not end with one: the caller appends its
        /// own CRLF before END:VCALENDAR. Null properties are left out.
        /// </summary>
        public string SerializeToString(object obj)
        {
            var evt = obj as CalendarEvent;
            if (evt == null)
            {
                throw new ArgumentException("Not a CalendarEvent", nameof(obj));
            }

            bool dateOnly = evt.IsAllDay;
            // Only the properties modeled here are written, and always in this fixed order,
            // whereas Ical.Net writes every property the event holds, including custom ones.
            var lines = new List<string> { "BEGIN:VEVENT" };
            AddText(lines, "UID", evt.Uid);
            if (evt.DtStamp != null)
            {
                AddDate(lines, "DTSTAMP", evt.DtStamp, dateOnly);
            }
            else
            {
                AddDate(lines, "DTSTAMP", new CalDateTime(DateTime.UtcNow), false);
            }
            AddDate(lines, "DTSTART", evt.DtStart, dateOnly);
            AddDate(lines, "DTEND", evt.DtEnd, dateOnly);
            AddText(lines, "SUMMARY", evt.Summary);
            AddText(lines, "DESCRIPTION", evt.Description);
            AddText(lines, "LOCATION", evt.Location);
            if (evt.Organizer != null)
            {
                lines.Add("ORGANIZER:" + evt.Organizer.Value);
            }
            foreach (Attendee attendee in evt.Attendees.Where(a => a != null))
            {
                var line = new StringBuilder("ATTENDEE");
                AddParameter(line, "CN", attendee.CommonName);
                AddParameter(line, "ROLE", attendee.Role);
                AddParameter(line, "PARTSTAT", attendee.ParticipationStatus);
                lines.Add(line + ":" + attendee.Value);
            }
            if (evt.Status != null)
            {
                lines.Add("STATUS:" + evt.Status);
            }
            if (evt.Class != null)
            {
                lines.Add("CLASS:" + evt.Class);
            }
            // RFC 5545 requires FREQ, so a rule without a frequency is not written.
            foreach (RecurrencePattern rule in evt.RecurrenceRules.Where(r => r != null && r.Frequency != FrequencyType.None))
            {
                lines.Add("RRULE:" + ValueSerializer.FormatRecurrence(rule, dateOnly));
            }
            // Values of one RDATE line share their parameters, so a list mixing zones is split.
            foreach (PeriodList dates in evt.RecurrenceDates.Where(d => d != null))
            {
                foreach (var group in dates.Values.Where(v => v != null).GroupBy(v => ValueSerializer.DateParameters(v, dateOnly)))
                {
                    lines.Add("RDATE" + group.Key + ":" + string.Join(",", group.Select(v => ValueSerializer.FormatDate(v, dateOnly))));
                }
            }
            lines.Add("END:VEVENT");
            return string.Join("\r\n", lines.Select(Fold));
        }

        private static void AddText(List<string> lines, string name, string value)
        {
            if (value != null)
            {
                lines.Add(name + ":" + ValueSerializer.EscapeText(value));
            }
        }

        private static void AddDate(List<string> lines, string name, CalDateTime value, bool dateOnly)
        {
            if (value != null)
            {
                lines.Add(name + ValueSerializer.DateParameters(value, dateOnly) + ":" + ValueSerializer.FormatDate(value, dateOnly));
            }
        }

        private static void AddParameter(StringBuilder line, string name, string value)
        {
            if (value != null)
            {
                line.Append(';').Append(name).Append('=').Append(ValueSerializer.ParameterValue(value));
            }
        }

        // Splits a content line so no line is longer than 75 octets of UTF-8, never inside a character.
        private static string Fold(string line)
        {
            var folded = new StringBuilder();
            int octets = 0;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                int count = 1;
                int size = c < 0x80 ? 1 : c < 0x800 ? 2 : 3;
                if (char.IsHighSurrogate(c) && i + 1 < line.Length && char.IsLowSurrogate(line[i + 1]))
                {
                    count = 2;
                    size = 4;
                }
                if (octets + size > MaxLineOctets)
                {
                    folded.Append("\r\n ");
                    octets = 1;
                }
                folded.Append(line, i, count);
                octets += size;
                i += count - 1;
            }
            return folded.ToString();
        }
    }
}
