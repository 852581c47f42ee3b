// Stand-in for the Domino COM classes: the entries of a view of a Notes database read from a JSON
// file.
using System.Collections.Generic;

namespace Domino
{
    public class NotesViewEntryCollection
    {
        private readonly List<NotesDocument> _documents;

        internal NotesViewEntryCollection(List<NotesDocument> documents)
        {
            _documents = documents;
        }

        public int Count => _documents.Count;

        /// <summary>The entry at a 1-based position.</summary>
        public NotesViewEntry GetNthEntry(int index)
        {
            return new NotesViewEntry(_documents[index - 1]);
        }
    }
}
