// Stand-in for Limilabs Mail.dll: a built or parsed message; ToString() gives its EML text.
using System;

namespace Limilabs.Mail
{
    public interface IMail
    {
        /// <summary>
        /// The Message-ID without its angle brackets, or null when there is none.
        /// </summary>
        string MessageID { get; }

        string Subject { get; }

        /// <summary>
        /// Local time of the Date header, or null when the header is missing or unreadable.
        /// </summary>
        DateTime? Date { get; }
    }
}
