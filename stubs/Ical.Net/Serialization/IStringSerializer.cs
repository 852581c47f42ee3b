// Stand-in for Ical.Net 4: a serializer that writes an object as iCalendar text.
namespace Ical.Net.Serialization
{
    public interface IStringSerializer
    {
        string SerializeToString(object obj);
    }
}
