// Stand-in for Limilabs Mail.dll: the IMail of this stand-in, a MimeKit MimeMessage.
using System;
using System.IO;
using System.Text;
using MimeKit;

namespace Limilabs.Mail
{
    internal class MimeMail : IMail
    {
        private readonly MimeMessage _message;

        public MimeMail(MimeMessage message)
        {
            _message = message;
        }

        public string MessageID
        {
            get { return _message.MessageId; }
        }

        public string Subject
        {
            get { return _message.Subject; }
        }

        public DateTime? Date
        {
            get
            {
                // MimeKit reads a missing or unparsable Date as DateTimeOffset.MinValue.
                if (!_message.Headers.Contains(HeaderId.Date) || _message.Date == DateTimeOffset.MinValue)
                {
                    return null;
                }
                return _message.Date.LocalDateTime;
            }
        }

        /// <summary>
        /// The whole message as EML, with CRLF line ends.
        /// </summary>
        public override string ToString()
        {
            FormatOptions options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Dos;
            using (var stream = new MemoryStream())
            {
                _message.WriteTo(options, stream);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
