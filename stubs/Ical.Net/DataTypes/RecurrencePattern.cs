// Stand-in for Ical.Net 4: an RRULE. Count int.MinValue and Until DateTime.MinValue mean "not set".
using System;
using System.Collections.Generic;
using Ical.Net.Serialization.DataTypes;

namespace Ical.Net.DataTypes
{
    public class RecurrencePattern
    {
        public RecurrencePattern()
        {
        }

        public RecurrencePattern(FrequencyType frequency)
        {
            Frequency = frequency;
        }

        /// <summary>
        /// Parses "FREQ=...;..." with or without a leading "RRULE:"; throws FormatException when
        /// the text is not a valid rule.
        /// </summary>
        public RecurrencePattern(string value)
        {
            ValueSerializer.ParseRecurrence(value, this);
        }

        public FrequencyType Frequency { get; set; }

        public int Interval { get; set; } = 1;

        public int Count { get; set; } = int.MinValue;

        public DateTime Until { get; set; }

        // Parsed rule parts this stand-in does not model (BYDAY, WKST...), written back as they came.
        internal List<string> OtherParts { get; } = new List<string>();
    }
}
