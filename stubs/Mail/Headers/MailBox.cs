// Stand-in for Limilabs Mail.dll: one mailbox, checked by MimeKit when it is made.
using MimeKit;

namespace Limilabs.Mail.Headers
{
    public class MailBox
    {
        /// <summary>
        /// Takes "user@domain" or "Name &lt;user@domain&gt;"; throws MimeKit's ParseException
        /// (a FormatException) for anything else, such as a Notes name or a ';'-joined list.
        /// </summary>
        public MailBox(string address)
        {
            Address = MailboxAddress.Parse(address);
        }

        internal MailboxAddress Address { get; }
    }
}
