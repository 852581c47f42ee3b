// Stand-in for the Domino COM classes: NotesDatabase reads one Notes database from a JSON file,
// "<data folder>/<Notes file path>.json" (e.g. mail/jdoe.nsf.json):
//
// {
//   "Title": "John Doe",                                 (optional: defaults to the file name)
//   "Views": [                                           views and folders, in this order
//     { "Name": "($Inbox)", "Documents": ["900", "904"] }  the NoteIDs of its documents, in order
//   ],
//   "Documents": [
//     {
//       "NoteID": "900",                                 hex; unique in the database
//       "UniversalID": "9A4E2C1B7D3F5A6085258D1A00400001",  32 hex digits; unique
//       "ParentDocumentUNID": "...",                     (optional: "" when absent)
//       "Created": "2026-01-05T09:15:00",                (optional: ISO 8601, DateTime.MinValue)
//       "Items": [                                       in order; names may repeat, as in Notes
//         { "Name": "Subject", "Values": "Hello" },
//         { "Name": "SendTo", "Type": "Names", "Values": ["John Doe", "Jane Roe"] },
//         { "Name": "PostedDate", "Type": "DATETIMES", "Values": "2026-01-05T09:15:00" },
//         { "Name": "Size", "Type": "NUMBERS", "Values": 1234 },
//         { "Name": "Body", "Type": "MIME_PART", "Values": ["From: ...", "Subject: ...", "", "Hi"] }
//       ]
//     }
//   ]
// }
//
// An item's "Type" is the name (any case) of an IT_TYPE member; it defaults to Text. "Values" is
// one value or an array of them: DATETIMES values are ISO 8601 strings read as DateTime, NUMBERS
// values are numbers read as double, all other types hold strings. A MIME_PART item holds the raw
// MIME text of the whole message (headers, a blank line, the body): one string, or an array of
// lines joined with CRLF; bare line feeds become CRLF. (LotusLayer writes its own
// "MIME-Version: 1.0" line, so the sample mails leave that header out.)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Domino
{
    public class NotesDatabase
    {
        private readonly Dictionary<uint, NotesDocument> _documents = new Dictionary<uint, NotesDocument>();
        private readonly List<NotesView> _views;

        internal NotesDatabase(string jsonPath, string server, string filePath)
        {
            Server = server;
            FilePath = filePath;
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            var root = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(jsonPath), settings);
            Title = (string)root["Title"] ?? Path.GetFileNameWithoutExtension(jsonPath);
            foreach (var json in root["Documents"])
            {
                var doc = new NotesDocument(json);
                _documents[Convert.ToUInt32(doc.NoteID, 16)] = doc;
            }
            _views = root["Views"].Select(v => new NotesView((string)v["Name"],
                v["Documents"].Select(id => _documents[Convert.ToUInt32((string)id, 16)]).ToList())).ToList();
        }

        public string Server { get; }

        public string FilePath { get; }

        public string Title { get; }

        public bool IsOpen { get; private set; }

        public bool Open()
        {
            IsOpen = true;
            return true;
        }

        /// <summary>An object[] of NotesView, as the COM property's VARIANT.</summary>
        public object Views => _views.ToArray<object>();

        public NotesView GetView(string viewName)
        {
            return _views.FirstOrDefault(v => string.Equals(v.Name, viewName, StringComparison.OrdinalIgnoreCase));
        }

        public NotesDocument GetDocumentByID(string noteID)
        {
            NotesDocument doc;
            return _documents.TryGetValue(Convert.ToUInt32(noteID, 16), out doc) ? doc : null;
        }

        public NotesDocument GetDocumentByUNID(string unid)
        {
            return _documents.Values.FirstOrDefault(d => string.Equals(d.UniversalID, unid, StringComparison.OrdinalIgnoreCase));
        }
    }
}
