// Stand-in for Ical.Net 4: an ATTENDEE with its CN, ROLE and PARTSTAT parameters.
namespace Ical.Net.DataTypes
{
    public class Attendee
    {
        public Attendee(string value)
        {
            Value = value;
        }

        public string CommonName { get; set; }

        public string Role { get; set; }

        public string ParticipationStatus { get; set; }

        internal string Value { get; }
    }
}
