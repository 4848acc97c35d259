namespace Saxon.Hej.serialize.charcode
{
    using System;
    using System.Text;
    using Saxon.Hej.trans;

    /// <summary>The set of characters an output encoding can represent.</summary>
    public sealed class CharacterSet
    {
        private readonly Encoding encoding;
        private readonly int limit;

        /// <summary>
        /// Makes the legacy code pages available to Encoding.GetEncoding on .NET Core and later.
        /// </summary>
        static CharacterSet()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        private CharacterSet(Encoding encoding, int limit)
        {
            this.encoding = encoding;
            this.limit = limit;
        }

        /// <summary>The character set of a named encoding; SESU0007 if the encoding is unknown.</summary>
        public static CharacterSet forEncoding(string name)
        {
            // Common encodings are answered by a code-point limit alone, with no Encoding object:
            // c < limit.
            switch (name.ToUpperInvariant())
            {
                case "UTF-8":
                case "UTF8":
                case "UTF-16":
                case "UTF-16BE":
                case "UTF-16LE":
                case "UTF-32":
                    return new CharacterSet(null, int.MaxValue);
                case "US-ASCII":
                case "ASCII":
                    return new CharacterSet(null, 0x80);
                case "ISO-8859-1":
                case "LATIN1":
                    return new CharacterSet(null, 0x100);
            }
            try
            {
                // Exception fallback makes GetBytes throw on an unmappable character instead of
                // substituting one; inCharset relies on that. The limit is not used when an
                // encoding is present.
                return new CharacterSet(Encoding.GetEncoding(name, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback), 0);
            }
            catch (ArgumentException)
            {
                throw new XPathException("Unknown encoding requested: " + name, "SESU0007");
            }
        }

        /// <summary>The .NET encoding for the name, as used to write the output.</summary>
        public static Encoding getEncoding(string name)
        {
            string upper = name.ToUpperInvariant();
            if (upper == "UTF-8" || upper == "UTF8")
            {
                // false means no byte order mark is written.
                return new UTF8Encoding(false);
            }
            try
            {
                return Encoding.GetEncoding(name);
            }
            catch (ArgumentException)
            {
                throw new XPathException("Unknown encoding requested: " + name, "SESU0007");
            }
        }

        public bool inCharset(int c)
        {
            if (encoding == null)
            {
                return c < limit;
            }
            // Code points below 0x80 are taken as representable without probing the encoding.
            if (c < 0x80)
            {
                return true;
            }
            try
            {
                // A surrogate code point or a value above 0x10FFFF throws
                // ArgumentOutOfRangeException here, which is not caught.
                encoding.GetBytes(char.ConvertFromUtf32(c));
                return true;
            }
            catch (EncoderFallbackException)
            {
                return false;
            }
        }
    }
}
