// Stand-in for the Domino COM classes, reading Notes databases from JSON files (format in
// NotesDatabase.cs).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Domino
{
    /// <summary>
    /// A session over the folder named by NOTES_DATA, else "notesdata" in the working folder. A
    /// file "user.id" there holds the ID password; without it any password is accepted.
    /// </summary>
    public class NotesSession : ISession
    {
        private readonly string _folder;

        public NotesSession()
        {
            var folder = Environment.GetEnvironmentVariable("NOTES_DATA");
            _folder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "notesdata" : folder);
        }

        public bool ConvertMime { get; set; } = true;

        public string UserName => Environment.UserName;

        public void Initialize(string pPassword = "")
        {
            var idFile = Path.Combine(_folder, "user.id");
            if (File.Exists(idFile) && File.ReadAllText(idFile).Trim() != pPassword)
                throw new COMException("Notes stand-in: wrong password for the ID file " + idFile + ".");
        }

        /// <summary>Opens "&lt;folder&gt;/&lt;pFile&gt;.json" (the server is ignored), or returns null.</summary>
        public NotesDatabase GetDatabase(string pServer, string pFile, bool bCreateonfail = true)
        {
            var path = Path.Combine(_folder, pFile.Replace('\\', Path.DirectorySeparatorChar) + ".json");
            if (!File.Exists(path))
                return null;
            var db = new NotesDatabase(path, pServer, pFile);
            db.Open();
            return db;
        }

        public NotesDbDirectory GetDbDirectory(string pServer)
        {
            return new NotesDbDirectory(_folder, pServer);
        }
    }
}
