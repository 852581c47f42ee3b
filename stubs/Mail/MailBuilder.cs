// Stand-in for Limilabs Mail.dll: builds an html mail, or parses EML, with MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Limilabs.Mail.Headers;
using MimeKit;

namespace Limilabs.Mail
{
    public class MailBuilder
    {
        private string _messageId;

        public string Subject { get; set; }

        public IList<MailBox> To { get; } = new List<MailBox>();

        public IList<MailBox> From { get; } = new List<MailBox>();

        public IList<MailBox> Cc { get; } = new List<MailBox>();

        public string Html { get; set; }

        /// <summary>
        /// Kept without angle brackets: "&lt;a@b&gt;" is stored as "a@b".
        /// </summary>
        public string MessageID
        {
            get
            {
                return _messageId;
            }
            set
            {
                string id = value?.Trim();
                if (id != null && id.Length >= 2 && id.StartsWith("<") && id.EndsWith(">"))
                {
                    id = id.Substring(1, id.Length - 2).Trim();
                }
                _messageId = id;
            }
        }

        /// <summary>
        /// Left at DateTime.MinValue, the mail gets no Date header. Unspecified and local values
        /// are taken as local time.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Builds the message; throws when MimeKit rejects a value (Message-ID, Date...).
        /// </summary>
        public IMail Create()
        {
            var message = new MimeMessage();
            // A new MimeMessage comes with the current date and a random Message-Id: only the
            // builder's own values are kept.
            message.Headers.Remove(HeaderId.Date);
            message.Headers.Remove(HeaderId.MessageId);
            message.From.AddRange(From.Select(m => m.Address));
            message.To.AddRange(To.Select(m => m.Address));
            message.Cc.AddRange(Cc.Select(m => m.Address));
            if (Subject != null)
            {
                message.Subject = Subject;
            }
            if (Date != DateTime.MinValue)
            {
                message.Date = new DateTimeOffset(Date);
            }
            if (!string.IsNullOrEmpty(MessageID))
            {
                message.MessageId = MessageID;
            }
            message.Body = new BodyBuilder { HtmlBody = Html }.ToMessageBody();
            // 7-bit transfer encodings keep the EML text plain ASCII.
            message.Prepare(EncodingConstraint.SevenBit);
            return new MimeMail(message);
        }

        /// <summary>
        /// Parses EML text (taken as UTF-8); throws MimeKit's FormatException when it is not a
        /// message.
        /// </summary>
        public IMail CreateFromEml(string eml)
        {
            if (eml == null)
            {
                throw new ArgumentNullException(nameof(eml));
            }
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(eml)))
            {
                return new MimeMail(MimeMessage.Load(stream));
            }
        }
    }
}
