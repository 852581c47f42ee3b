// Stand-in for Ical.Net 4: the dates of one RDATE property.
using System.Collections.Generic;

namespace Ical.Net.DataTypes
{
    public class PeriodList
    {
        internal List<CalDateTime> Values { get; } = new List<CalDateTime>();

        public void Add(CalDateTime value)
        {
            Values.Add(value);
        }
    }
}
