using System.Collections.Generic;
using Newtonsoft.Json;

namespace LotusNotesAgent
{
    /// <summary>
    /// Mails of one folder, each a base64 EML.
    /// </summary>
    public class EMLsChunk : MigrationChunk
    {
        public string FolderPath { get; set; }
        public List<string> Items { get; set; } = new List<string>();

        /// <summary>
        /// Length of the text held, to keep a chunk under its size limit.
        /// </summary>
        [JsonIgnore]
        public long Size { get; private set; }

        public EMLsChunk(int projectId, int objectId) : base(projectId, objectId, Types.EMLS)
        {
        }

        public void AddEML(string folderPath, string base64Eml)
        {
            FolderPath = folderPath;
            Items.Add(base64Eml);
            Size += base64Eml.Length;
        }
    }
}
