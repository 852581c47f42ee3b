// Stand-in for the Domino COM classes: an entry of a view of a Notes database read from a JSON file.
namespace Domino
{
    public class NotesViewEntry
    {
        internal NotesViewEntry(NotesDocument document)
        {
            Document = document;
        }

        public NotesDocument Document { get; }
    }
}
