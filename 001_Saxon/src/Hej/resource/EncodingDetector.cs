namespace Saxon.Hej.resource
{
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using Saxon.Hej.lib;

    /// <summary>Infers the character encoding of a stream from its byte order mark or XML declaration.</summary>
    public static class EncodingDetector
    {
        /// <summary>
        /// The encoding the start of the stream shows (a byte order mark, the encoding pseudo-attribute of
        /// an XML declaration, or UTF-16 byte patterns of "&lt;?"), else <paramref name="defaultEncoding"/>.
        /// The stream is left where it was, so it must support seeking. The inference is written to the
        /// logger as information, if there is one.
        /// </summary>
        /// <exception cref="IOException">if the stream cannot seek, or cannot be read</exception>
        public static string inferStreamEncoding(Stream stream, string defaultEncoding, Logger logger)
        {
            if (!stream.CanSeek)
            {
                throw new IOException("Cannot infer the encoding of a stream that does not support seeking");
            }
            long start = stream.Position;
            byte[] b = new byte[128];
            int n = 0;
            int got;
            while (n < b.Length && (got = stream.Read(b, n, b.Length - n)) > 0)
            {
                n += got;
            }
            stream.Position = start;
            string encoding = infer(b, n) ?? defaultEncoding;
            logger?.info("Inferred encoding: " + encoding);
            return encoding;
        }

        private static string infer(byte[] b, int n)
        {
            if (n >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
            {
                return "utf-8";
            }
            if (n >= 2 && ((b[0] == 0xFE && b[1] == 0xFF) || (b[0] == 0 && b[1] == 0x3C)))
            {
                return "utf-16be";
            }
            if (n >= 2 && ((b[0] == 0xFF && b[1] == 0xFE) || (b[0] == 0x3C && b[1] == 0)))
            {
                return "utf-16le";
            }
            string head = Encoding.ASCII.GetString(b, 0, n);
            if (head.StartsWith("<?xml"))
            {
                int end = head.IndexOf("?>");
                Match m = Regex.Match(end < 0 ? head : head.Substring(0, end), "encoding\\s*=\\s*[\"']([A-Za-z0-9._-]+)[\"']");
                return m.Success ? m.Groups[1].Value : "utf-8";
            }
            return null;
        }
    }
}
