/*
 * Collects a mailbox's folders into one chunk, gives the four Notes system views Inbox, Sent,
 * Drafts and Trash their real names, and writes the chunk as a single zip file with the suffix
 * folders.
 */
using System.Collections.Generic;

namespace LotusNotesAgent
{
    /// <summary>
    /// The mail folders of a mailbox. A Notes system view gets the folder's real name, and keeps
    /// the view name as InternalFolderName.
    /// </summary>
    public class FoldersChunk : MigrationChunk
    {
        /// <summary>
        /// Lookups are exact and case-sensitive, so "($inbox)" is not renamed and keeps its view
        /// name.
        /// </summary>
        private static readonly Dictionary<string, string> _realNames = new Dictionary<string, string>
        {
            { "($Inbox)", "Inbox" },
            { "($Sent)", "Sent" },
            { "($Drafts)", "Drafts" },
            { "($Trash)", "Trash" }
        };

        public List<MailFolder> Folders { get; set; } = new List<MailFolder>();

        public FoldersChunk(int projectId, int objectId) : base(projectId, objectId, Types.FOLDERS)
        {
        }

        public MailFolder AddFolder(string name, int count)
        {
            string realName;
            if (!_realNames.TryGetValue(name, out realName))
            {
                realName = name;
            }
            // FolderPath takes the renamed name, so "($Sent)" gets FolderName and FolderPath
            // "Sent" and keeps "($Sent)" as InternalFolderName.
            MailFolder folder = new MailFolder { InternalFolderName = name, FolderName = realName, FolderPath = realName, FolderCount = count };
            Folders.Add(folder);
            return folder;
        }

        public void SaveToZip(string folderPrefix, string chunkPrefixName)
        {
            // The file is written as folderPrefix plus "{chunkPrefixName}_folders.folders".
            Save(folderPrefix, chunkPrefixName, "folders", this);
        }
    }
}
