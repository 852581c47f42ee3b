/*
 * Describes one mail folder as a tree node. It links to its parent by ParentFolderId and holds its
 * own child folders, along with counts, ignore and selection flags, delegated permissions and a
 * default time zone.
 */
using System.Collections.Generic;

namespace LotusNotesAgent
{
    public class MailFolder
    {
        #region Properties
        public string FolderId { get; set; }

        public string ParentFolderId { get; set; }

        // Lotus has a different technical name but a real name
        public string InternalFolderName { get; set; }

        public string FolderName { get; set; }

        public string FolderPath { get; set; }

        public int FolderCount { get; set; }

        public int IgnoredCount { get; set; }

        public bool ShouldIgnoreMails { get; set; }

        public bool ShouldIgnoreCreation { get; set; }

        public bool NoSelect { get; set; }

        public bool IsDefault { get; set; }

        public List<MailFolder> ChildFolders { get; set; }
        /// <summary>
        /// The constructor does not set this list, so it stays null until assigned, unlike
        /// ChildFolders.
        /// </summary>
        public List<DelegatedPermission> Permissions { get; set; }

        public string DefaultTimeZone { get; set; }
        #endregion


        public MailFolder()
        {
            // Starts empty rather than null, so children can be added at once.
            ChildFolders = new List<MailFolder>();

        }
    }
}
