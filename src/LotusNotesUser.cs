/*
 * Holds two plain records: a recurring appointment's UNID with its occurrence count, and a user's
 * address, full name, mail file and server.
 */
namespace LotusNotesAgent
{
    internal class LotusRecurrence
    {
        internal string ApptUNID;
        internal int OccurenceCount;

        internal LotusRecurrence()
        {

        }
    }

    public class LotusNotesUser
    {
        public string Email;
        public string FullName;
        public string MailFileName;
        public string MailServerName;

        public LotusNotesUser()
        {

        }
    }
}
