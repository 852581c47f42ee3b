using System;

namespace LotusNotesAgent
{
    public static class MaasDate
    {
        /// <summary>
        /// The zone of a Notes zone name: the system zone of that id, or of that name as a Windows
        /// standard time ("Romance" is "Romance Standard Time"); UTC when neither is known.
        /// </summary>
        public static TimeZoneInfo FirstOlsonTimeZoneToTimeZoneInfo(string timeZone)
        {
            foreach (string id in new[] { timeZone, timeZone + " Standard Time" })
            {
                try
                {
                    return TimeZoneInfo.FindSystemTimeZoneById(id);
                }
                catch (TimeZoneNotFoundException)
                {
                }
            }
            return TimeZoneInfo.Utc;
        }
    }
}
