/*
 * Holds the contacts of one job as a chunk of type CONTACTS, saved to a file ending in .contacts.
 */
using System.Collections.Generic;

namespace LotusNotesAgent
{
    public class ContactsChunk : MigrationChunk
    {
        public List<SydedexMailContact> Items { get; set; } = new List<SydedexMailContact>();

        public ContactsChunk(int projectId, int objectId) : base(projectId, objectId, Types.CONTACTS)
        {
        }
    }
}
