// Stand-in for the Domino COM classes: a view or folder of a Notes database read from a JSON file.
using System.Collections.Generic;

namespace Domino
{
    public class NotesView
    {
        private readonly List<NotesDocument> _documents;

        internal NotesView(string name, List<NotesDocument> documents)
        {
            Name = name;
            _documents = documents;
        }

        public string Name { get; }

        public NotesViewEntryCollection AllEntries => new NotesViewEntryCollection(_documents);
    }
}
