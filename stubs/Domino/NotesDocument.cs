// Stand-in for the Domino COM classes: one document of a Notes database read from a JSON file
// (format in NotesDatabase.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Domino
{
    public class NotesDocument
    {
        private readonly List<NotesItem> _items;

        internal NotesDocument(JToken json)
        {
            NoteID = Convert.ToUInt32((string)json["NoteID"], 16).ToString("X");
            UniversalID = ((string)json["UniversalID"] ?? "").ToUpperInvariant();
            ParentDocumentUNID = ((string)json["ParentDocumentUNID"] ?? "").ToUpperInvariant();
            Created = (DateTime?)json["Created"] ?? DateTime.MinValue;
            _items = json["Items"].Select(i => new NotesItem(i)).ToList();
        }

        /// <summary>Upper-case hex without leading zeros, e.g. "904".</summary>
        public string NoteID { get; }

        public string UniversalID { get; }

        public string ParentDocumentUNID { get; }

        public DateTime Created { get; }

        /// <summary>An object[] of NotesItem, as the COM property's VARIANT.</summary>
        public object[] Items => _items.ToArray<object>();

        /// <summary>The values of the first item of that name; one "" when it is missing or empty.</summary>
        public object[] GetItemValue(string itemName)
        {
            var item = GetFirstItem(itemName);
            return item == null || item.Values.Length == 0 ? new object[] { "" } : item.Values;
        }

        public NotesItem GetFirstItem(string itemName)
        {
            return _items.FirstOrDefault(i => string.Equals(i.Name, itemName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
