// Stand-in for the Domino COM classes: one item of a document of a Notes database read from a
// JSON file (format in NotesDatabase.cs).
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Domino
{
    public class NotesItem
    {
        internal NotesItem(JToken json)
        {
            Name = (string)json["Name"];
            type = (IT_TYPE)Enum.Parse(typeof(IT_TYPE), (string)json["Type"] ?? "Text", true);
            var values = json["Values"] as JArray ?? new JArray(json["Values"]);
            switch (type)
            {
                case IT_TYPE.MIME_PART:
                    var text = string.Join("\r\n", values.Select(v => (string)v));
                    Values = new object[] { text.Replace("\r\n", "\n").Replace("\n", "\r\n") };
                    break;
                case IT_TYPE.DATETIMES:
                    Values = values.Select(v => (object)(DateTime)v).ToArray();
                    break;
                case IT_TYPE.NUMBERS:
                    Values = values.Select(v => (object)(double)v).ToArray();
                    break;
                default:
                    Values = values.Select(v => (object)(string)v).ToArray();
                    break;
            }
        }

        public string Name { get; }

        public IT_TYPE type { get; }

        /// <summary>DateTime for DATETIMES, double for NUMBERS, string otherwise.</summary>
        public object[] Values { get; }

        public string Text => string.Join(";", Values);

        /// <summary>0 when empty, else the size of the values in bytes (8 for a date or number).</summary>
        public int ValueLength => Values.Sum(v => v is string ? Encoding.UTF8.GetByteCount((string)v) : 8);

        public NotesMIMEEntity GetMIMEEntity()
        {
            return type == IT_TYPE.MIME_PART ? NotesMIMEEntity.Parse((string)Values[0]) : null;
        }
    }
}
