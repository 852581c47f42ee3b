// Stand-in for the Domino COM classes: an entity of the MIME tree of a MIME_PART item of a Notes
// database read from a JSON file, parsed with MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Domino
{
    /// <summary>
    /// One MIME entity; the top one carries all the message headers. BoundaryStart is the delimiter
    /// before the entity ("\r\n--boundary\r\n"), BoundaryEnd the close delimiter
    /// ("\r\n--boundary--\r\n") on the last child of a multipart; both are "" where they do not
    /// apply. EncodeContent changes this in-memory tree only, never the document.
    /// </summary>
    public class NotesMIMEEntity
    {
        private const string EncodingHeader = "Content-Transfer-Encoding";

        private readonly List<NotesMIMEHeader> _headers = new List<NotesMIMEHeader>();
        private readonly List<NotesMIMEEntity> _children = new List<NotesMIMEEntity>();
        private readonly NotesMIMEEntity _parent;
        private readonly bool _isMultipart;
        private readonly string _boundary;
        private readonly byte[] _bytes = new byte[0];
        private string _content = "";

        private NotesMIMEEntity(MimeEntity source, NotesMIMEEntity parent)
        {
            _parent = parent;
            foreach (var header in source.Headers)
                _headers.Add(new NotesMIMEHeader(header.Field, TrimNewLine(System.Text.Encoding.UTF8.GetString(header.RawValue)), header.Value));
            ContentType = source.ContentType.MediaType.ToLowerInvariant();

            var multipart = source as Multipart;
            if (multipart != null)
            {
                _isMultipart = true;
                _boundary = multipart.Boundary;
                _content = TrimNewLine(multipart.Preamble ?? "");
                foreach (var child in multipart)
                    _children.Add(new NotesMIMEEntity(child, this));
                return;
            }

            // A leaf keeps its content as stored, still in its transfer encoding; a message/rfc822
            // part holds the whole message. The message's last line break is trimmed.
            var content = new MemoryStream();
            var part = source as MimePart;
            var message = source as MessagePart;
            if (part != null && part.Content != null)
            {
                part.Content.Stream.Position = 0;
                part.Content.Stream.CopyTo(content);
            }
            else if (message != null && message.Message != null)
                message.Message.WriteTo(new FormatOptions { NewLineFormat = NewLineFormat.Dos }, content);
            _bytes = content.ToArray();
            var text = System.Text.Encoding.UTF8.GetString(_bytes);
            _content = parent == null || message != null ? TrimNewLine(text) : text;
            if (_content.Length < text.Length)
                Array.Resize(ref _bytes, _bytes.Length - 2);
        }

        internal static NotesMIMEEntity Parse(string mimeText)
        {
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(mimeText)))
            {
                return new NotesMIMEEntity(MimeEntity.Load(stream), null);
            }
        }

        /// <summary>The top-level media type in lower case, e.g. "multipart" or "text".</summary>
        public string ContentType { get; }

        public NotesMIMEEncoding Encoding
        {
            get
            {
                var header = _headers.FirstOrDefault(IsEncodingHeader);
                return new NotesMIMEEncoding(header == null ? "" : header.Decoded);
            }
        }

        /// <summary>A leaf's content as stored; a multipart's preamble.</summary>
        public string ContentAsText => _content;

        public string Preamble => _isMultipart ? _content : "";

        /// <summary>The header lines as stored, joined with CRLF.</summary>
        public string Headers => string.Join("\r\n", _headers.Select(h => h.HeaderName + ":" + h.Raw));

        public NotesMIMEHeader[] HeaderObjects => _headers.ToArray();

        public string BoundaryStart => _parent == null ? "" : "\r\n--" + _parent._boundary + "\r\n";

        public string BoundaryEnd => _parent == null || _parent._children.Last() != this ? "" : "\r\n--" + _parent._boundary + "--\r\n";

        public NotesMIMEEntity GetFirstChildEntity()
        {
            return _children.FirstOrDefault();
        }

        public NotesMIMEEntity GetNextSibling()
        {
            return _parent?._children.ElementAtOrDefault(_parent._children.IndexOf(this) + 1);
        }

        public NotesMIMEEntity GetParentEntity()
        {
            return _parent;
        }

        /// <summary>Encodes a leaf's content, taken as not encoded, in base64 (the only encoding supported).</summary>
        public void EncodeContent(MIME_ENCODING encoding)
        {
            if (encoding != MIME_ENCODING.ENC_BASE64)
                throw new NotSupportedException("Notes stand-in: cannot encode content as " + encoding + ".");
            if (_isMultipart)
                return;
            _content = Convert.ToBase64String(_bytes, Base64FormattingOptions.InsertLineBreaks);
            var index = _headers.FindIndex(IsEncodingHeader);
            if (index < 0)
                _headers.Add(new NotesMIMEHeader(EncodingHeader, " base64", "base64"));
            else
                _headers[index] = new NotesMIMEHeader(_headers[index].HeaderName, " base64", "base64");
        }

        private static bool IsEncodingHeader(NotesMIMEHeader header)
        {
            return string.Equals(header.HeaderName, EncodingHeader, StringComparison.OrdinalIgnoreCase);
        }

        private static string TrimNewLine(string text)
        {
            return text.EndsWith("\r\n") ? text.Substring(0, text.Length - 2) : text;
        }
    }

    /// <summary>
    /// The value of NotesMIMEEntity.Encoding: compares with MIME_ENCODING, and converts to the
    /// transfer encoding's token ("base64", "binary", ..., the header's own value for an
    /// extension, "" for none).
    /// </summary>
    public struct NotesMIMEEncoding
    {
        // The tokens in MIME_ENCODING order, from ENC_NONE on.
        private static readonly string[] Tokens = { "", "quoted-printable", "base64", "7bit", "8bit", "binary" };

        private readonly MIME_ENCODING _value;
        private readonly string _text;

        internal NotesMIMEEncoding(string headerValue)
        {
            _text = headerValue.Trim();
            var index = Array.IndexOf(Tokens, _text.ToLowerInvariant());
            _value = index < 0 ? MIME_ENCODING.ENC_EXTENSION : MIME_ENCODING.ENC_NONE + index;
            if (index >= 0)
                _text = Tokens[index];
        }

        public static implicit operator string(NotesMIMEEncoding encoding) => encoding._text;

        public static bool operator ==(NotesMIMEEncoding a, MIME_ENCODING b) => a._value == b;

        public static bool operator !=(NotesMIMEEncoding a, MIME_ENCODING b) => a._value != b;

        public override bool Equals(object obj)
        {
            return obj is NotesMIMEEncoding ? ((NotesMIMEEncoding)obj)._value == _value : obj is MIME_ENCODING && (MIME_ENCODING)obj == _value;
        }

        public override int GetHashCode() => _value.GetHashCode();
    }
}
