// Stand-in for the Domino COM classes: a header of a MIME entity of a Notes database read from a
// JSON file.
namespace Domino
{
    public class NotesMIMEHeader
    {
        internal NotesMIMEHeader(string name, string raw, string decoded)
        {
            HeaderName = name;
            Raw = raw;
            Decoded = decoded;
        }

        public string HeaderName { get; }

        /// <summary>The value as stored after the colon, folding included.</summary>
        internal string Raw { get; }

        /// <summary>The value unfolded, with RFC 2047 words decoded.</summary>
        internal string Decoded { get; }

        /// <summary>The value with its parameters, unfolded and trimmed; decoded when asked.</summary>
        public string GetHeaderValAndParams(bool decodeNonASCII = false)
        {
            return decodeNonASCII ? Decoded : Raw.Replace("\r\n", "").Trim();
        }
    }
}
