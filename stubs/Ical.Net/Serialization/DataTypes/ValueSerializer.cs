// Stand-in for Ical.Net 4: reads and writes iCalendar values (TEXT, DATE/DATE-TIME, RECUR).
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Ical.Net.DataTypes;

namespace Ical.Net.Serialization.DataTypes
{
    internal static class ValueSerializer
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// Escapes a TEXT value: backslash, semicolon, comma, and any line break as \n.
        /// </summary>
        public static string EscapeText(string value)
        {
            return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,")
                .Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\\n");
        }

        /// <summary>
        /// Quotes a parameter value holding ':', ';' or ','; double quotes and line breaks,
        /// which a parameter cannot hold, become a quote and a space.
        /// </summary>
        public static string ParameterValue(string value)
        {
            value = value.Replace('"', '\'').Replace('\r', ' ').Replace('\n', ' ');
            return value.IndexOfAny(new[] { ':', ';', ',' }) >= 0 ? "\"" + value + "\"" : value;
        }

        /// <summary>
        /// The parameters of a date property: ";VALUE=DATE" for a date, ";TZID=..." for a zoned
        /// date-time, nothing for a UTC or floating date-time.
        /// </summary>
        public static string DateParameters(CalDateTime value, bool dateOnly)
        {
            if (dateOnly)
            {
                return ";VALUE=DATE";
            }
            return value.TzId != null ? ";TZID=" + ParameterValue(value.TzId) : string.Empty;
        }

        /// <summary>
        /// 20260105 for a date, 20260105T093000Z for UTC (no zone id), else 20260105T093000.
        /// </summary>
        public static string FormatDate(CalDateTime value, bool dateOnly)
        {
            return FormatDate(value.Value, dateOnly, value.TzId == null && value.Value.Kind == DateTimeKind.Utc);
        }

        public static string FormatRecurrence(RecurrencePattern rule, bool dateOnly)
        {
            var text = new StringBuilder("FREQ=" + rule.Frequency.ToString().ToUpperInvariant());
            if (rule.Interval > 1)
            {
                text.Append(";INTERVAL=").Append(rule.Interval.ToString(Invariant));
            }
            // RFC 5545 allows COUNT or UNTIL, not both; COUNT wins.
            if (rule.Count > 0)
            {
                text.Append(";COUNT=").Append(rule.Count.ToString(Invariant));
            }
            else if (rule.Until != DateTime.MinValue)
            {
                text.Append(";UNTIL=").Append(FormatDate(rule.Until, dateOnly, rule.Until.Kind == DateTimeKind.Utc));
            }
            foreach (string part in rule.OtherParts)
            {
                text.Append(';').Append(part);
            }
            return text.ToString();
        }

        /// <summary>
        /// Reads "FREQ=WEEKLY;INTERVAL=2;COUNT=4", with or without "RRULE:" (or "RRULE;...:")
        /// before it. Parts other than FREQ, INTERVAL, COUNT and UNTIL are kept as they are.
        /// </summary>
        public static void ParseRecurrence(string text, RecurrencePattern rule)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
            int colon = text.IndexOf(':');
            if (colon >= 0)
            {
                text = text.Substring(colon + 1);
            }
            foreach (string part in text.Trim().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = part.IndexOf('=');
                string name = equals > 0 ? part.Substring(0, equals).Trim().ToUpperInvariant() : string.Empty;
                string value = equals > 0 ? part.Substring(equals + 1).Trim() : string.Empty;
                switch (name)
                {
                    case "FREQ":
                        rule.Frequency = ParseFrequency(value);
                        break;
                    case "INTERVAL":
                        rule.Interval = ParseNumber(value, name);
                        break;
                    case "COUNT":
                        rule.Count = ParseNumber(value, name);
                        break;
                    case "UNTIL":
                        rule.Until = ParseDate(value);
                        break;
                    case "":
                        throw new FormatException("Invalid RRULE part: " + part);
                    default:
                        rule.OtherParts.Add(name + "=" + value);
                        break;
                }
            }
            if (rule.Frequency == FrequencyType.None)
            {
                throw new FormatException("RRULE has no FREQ: " + text);
            }
        }

        private static string FormatDate(DateTime value, bool dateOnly, bool utc)
        {
            if (dateOnly)
            {
                return value.ToString("yyyyMMdd", Invariant);
            }
            return value.ToString("yyyyMMdd'T'HHmmss", Invariant) + (utc ? "Z" : string.Empty);
        }

        private static FrequencyType ParseFrequency(string value)
        {
            var frequency = Enum.GetValues(typeof(FrequencyType)).Cast<FrequencyType>()
                .FirstOrDefault(f => string.Equals(f.ToString(), value, StringComparison.OrdinalIgnoreCase));
            if (frequency == FrequencyType.None)
            {
                throw new FormatException("Invalid RRULE FREQ: " + value);
            }
            return frequency;
        }

        private static int ParseNumber(string value, string name)
        {
            int number;
            if (!int.TryParse(value, NumberStyles.None, Invariant, out number))
            {
                throw new FormatException("Invalid RRULE " + name + ": " + value);
            }
            return number;
        }

        // UNTIL as a DATE, a floating DATE-TIME, or a UTC DATE-TIME (trailing Z, Kind Utc).
        private static DateTime ParseDate(string value)
        {
            DateTime date;
            if (DateTime.TryParseExact(value, "yyyyMMdd'T'HHmmss'Z'", Invariant, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date)
                || DateTime.TryParseExact(value, new[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd" }, Invariant, DateTimeStyles.None, out date))
            {
                return date;
            }
            throw new FormatException("Invalid RRULE UNTIL: " + value);
        }
    }
}
