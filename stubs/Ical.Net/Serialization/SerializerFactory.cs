// Stand-in for Ical.Net 4: hands out the serializer for a type; only CalendarEvent has one.
using System;
using Ical.Net.CalendarComponents;

namespace Ical.Net.Serialization
{
    public class SerializerFactory
    {
        public object Build(Type objectType, SerializationContext ctx)
        {
            if (objectType != null && typeof(CalendarEvent).IsAssignableFrom(objectType))
            {
                return new EventSerializer();
            }
            throw new NotSupportedException("No serializer for " + objectType);
        }
    }
}
