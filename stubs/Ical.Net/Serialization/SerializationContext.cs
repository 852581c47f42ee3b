// Stand-in for Ical.Net 4: the serializer context; this stand-in keeps no state in it.
namespace Ical.Net.Serialization
{
    public class SerializationContext
    {
    }
}
