namespace Saxon.Hej.query
{
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.trans;
    using Saxon.Hej.z;

    /// <summary>Reads the text of a query or library module, choosing the character encoding as XQuery says.</summary>
    public static class QueryReader
    {
        private static readonly Regex encodingDeclaration =
            new Regex("^\\s*xquery\\s+(version\\s+[\"'][^\"']*[\"']\\s+)?encoding\\s+[\"']([^\"']*)[\"']");

        /// <summary>The text of a module delivered by a source: from its reader, its byte stream, or the resource its system ID names.</summary>
        public static string readSourceQuery(StreamSource source, IntPredicateProxy charChecker, Configuration config)
        {
            if (source.getReader() != null)
            {
                return checkCharacters(source.getReader().ReadToEnd(), charChecker);
            }
            Stream stream = source.getInputStream() ?? Impl.Overrides.ResourceLoader.urlStream(config, source.getSystemId());
            using (stream)
            {
                return readInputStream(stream, null, charChecker);
            }
        }

        /// <summary>
        /// Read the text of a module from a byte stream (consumed, not closed). The encoding, if null, is taken from a
        /// byte order mark, else from the encoding declaration of the version declaration, else UTF-8. XQST0087 if unknown.
        /// </summary>
        public static string readInputStream(Stream stream, string encoding, IntPredicateProxy charChecker)
        {
            MemoryStream buffer = new MemoryStream();
            stream.CopyTo(buffer);
            byte[] bytes = buffer.ToArray();
            if (encoding == null)
            {
                if (bytes.Length >= 2 && bytes[0] == 0xFE && bytes[1] == 0xFF)
                {
                    encoding = "utf-16BE";
                }
                else if (bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE)
                {
                    encoding = "utf-16";
                }
                else
                {
                    Match m = encodingDeclaration.Match(Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 256)));
                    encoding = m.Success ? m.Groups[2].Value : "utf-8";
                }
            }
            Encoding enc;
            try
            {
                enc = Encoding.GetEncoding(encoding);
            }
            catch (ArgumentException)
            {
                throw new XPathException("Unknown query encoding " + encoding, "XQST0087");
            }
            string text = enc.GetString(bytes);
            return checkCharacters(text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text, charChecker);
        }

        /// <summary>The text, checked to hold only characters allowed in XML (XPST0003 otherwise).</summary>
        private static string checkCharacters(string text, IntPredicateProxy charChecker)
        {
            for (int i = 0; i < text.Length; i++)
            {
                int c = char.IsSurrogatePair(text, i) ? char.ConvertToUtf32(text, i++) : text[i];
                if (!charChecker.test(c))
                {
                    throw new XPathException("Invalid character x" + c.ToString("X") + " in query text", "XPST0003");
                }
            }
            return text;
        }
    }
}
