// Stand-in for the Domino COM classes, reading Notes databases from JSON files (format in
// NotesDatabase.cs).
using System;
using System.IO;
using System.Linq;

namespace Domino
{
    /// <summary>Every *.json file under the data folder, in path order, as a database not open yet.</summary>
    public class NotesDbDirectory
    {
        private readonly string _folder;
        private readonly string _server;
        private string[] _files;
        private int _next;

        internal NotesDbDirectory(string folder, string server)
        {
            _folder = folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            _server = server;
        }

        public NotesDatabase GetFirstDatabase(DB_TYPES type)
        {
            _files = Directory.GetFiles(_folder, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            _next = 0;
            return GetNextDatabase();
        }

        public NotesDatabase GetNextDatabase()
        {
            if (_next >= _files.Length)
                return null;
            var file = _files[_next++];
            var notesPath = file.Substring(_folder.Length, file.Length - _folder.Length - ".json".Length);
            return new NotesDatabase(file, _server, notesPath.Replace(Path.DirectorySeparatorChar, '\\'));
        }
    }
}
