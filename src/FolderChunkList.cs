using System.Collections.Generic;

namespace LotusNotesAgent
{
    /// <summary>
    /// The chunk files that hold one folder's mails, as listed in the uploaded chunk list.
    /// </summary>
    public class FolderChunkList
    {
        public string FolderPath { get; set; }
        public List<string> Chunks { get; set; } = new List<string>();
    }
}
