// Stand-in for Ical.Net 4: a date-time value, floating, UTC (DateTimeKind.Utc) or in a named zone.
using System;

namespace Ical.Net.DataTypes
{
    public class CalDateTime
    {
        public CalDateTime(DateTime value)
            : this(value, null)
        {
        }

        public CalDateTime(DateTime value, string tzId)
        {
            Value = value;
            TzId = string.IsNullOrEmpty(tzId) ? null : tzId;
        }

        internal DateTime Value { get; }

        internal string TzId { get; }

        public CalDateTime AddDays(double days)
        {
            return new CalDateTime(Value.AddDays(days), TzId);
        }
    }
}
