// Stand-in for Ical.Net 4: the recurrence frequencies of an RRULE.
namespace Ical.Net
{
    public enum FrequencyType
    {
        None,
        Secondly,
        Minutely,
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }
}
