// Stand-in for Ical.Net 4: the ORGANIZER address.
namespace Ical.Net.DataTypes
{
    public class Organizer
    {
        public Organizer(string value)
        {
            Value = value;
        }

        internal string Value { get; }
    }
}
