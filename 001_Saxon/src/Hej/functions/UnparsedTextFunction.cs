namespace Saxon.Hej.functions
{
    using System;
    using System.IO;
    using Saxon.Callbacks;
    using Saxon.Ejavax.xml.transform;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.z;

    /// <summary>
    /// Base of fn:unparsed-text and its kin: reads the text resource at a URI (resolved against the static
    /// base URI) through the execution's resource resolver, the configuration's, then direct access, decoded
    /// in the encoding requested, else the one the resource shows (a byte order mark), else UTF-8.
    /// </summary>
    public abstract class UnparsedTextFunction : SystemFunction
    {
        private const string TEXT_NATURE = "https://www.iana.org/assignments/media-types/text/plain";

        /// <summary>The text of the resource that the arguments (href, encoding?) name.</summary>
        /// <exception cref="XPathException">FOUT1170 if the URI is invalid or the resource cannot be read; FOUT1190 for an unknown encoding, undecodable bytes or a character that XML does not allow</exception>
        protected UnicodeString readText(XPathContext context, Sequence[] arguments)
        {
            string href = arguments[0].head().getStringValue();
            string encoding = getArity() == 2 ? arguments[1].head().getStringValue() : null;
            if (href.Contains('#'))
            {
                throw new XPathException("The URI passed to " + getFunctionName().getLocalPart() + " must not contain a fragment identifier", "FOUT1170", context);
            }
            string uri;
            try
            {
                uri = DocumentFn.resolveURI(href, getStaticBaseUriString(), null);
            }
            catch (XPathException e)
            {
                throw new XPathException(e.Message, "FOUT1170", context);
            }
            if (encoding != null)
            {
                try
                {
                    System.Text.Encoding.GetEncoding(encoding);
                }
                catch (ArgumentException)
                {
                    throw new XPathException("Unknown encoding " + encoding, "FOUT1190", context);
                }
            }
            Configuration config = context.getConfiguration();
            TextReader supplied = context.getController()?.getUnparsedTextURIResolver()?.resolve(new Uri(uri), encoding, config);
            if (supplied != null)
            {
                using (supplied)
                {
                    return readFile(config.getValidCharacterChecker(), supplied, false);
                }
            }
            JJ_ResourceRequest request = new JJ_ResourceRequest { uri = uri, baseUri = getStaticBaseUriString(), relativeUri = href, nature = TEXT_NATURE };
            Source source;
            try
            {
                source = request.resolve(context.getResourceResolver(), config.getResourceResolver(), new DirectResourceResolver(config));
            }
            catch (XPathException e)
            {
                throw e.maybeWithErrorCode("FOUT1170");
            }
            if (!(source is StreamSource ss))
            {
                throw new XPathException("Cannot read the text resource " + uri, "FOUT1170", context);
            }
            using TextReader reader = StandardUnparsedTextResolver.getReaderFromStreamSource(ss, encoding, config, false, false);
            return readFile(config.getValidCharacterChecker(), reader, false);
        }

        /// <summary>All the text of the reader, as readFile without fallback: a character the checker rejects is an error.</summary>
        public static UnicodeString codepoints(IntPredicateProxy checker, TextReader reader) => readFile(checker, reader, false);

        /// <summary>
        /// All the text of the reader, less a leading byte order mark. A character the checker rejects is an
        /// error (FOUT1190), or with <paramref name="fallback"/> is replaced by U+FFFD; so are bytes that the
        /// reader cannot decode.
        /// </summary>
        public static UnicodeString readFile(IntPredicateProxy checker, TextReader reader, bool fallback)
        {
            string text;
            try
            {
                text = reader.ReadToEnd();
            }
            catch (System.Text.DecoderFallbackException e)
            {
                throw new XPathException("The resource cannot be decoded in the given encoding: " + e.Message, "FOUT1190");
            }
            catch (IOException e)
            {
                throw new XPathException("Failed to read the text resource: " + e.Message, "FOUT1170");
            }
            UnicodeBuilder sb = new UnicodeBuilder(text.Length);
            for (int i = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0; i < text.Length; i++)
            {
                int c = char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]) ? char.ConvertToUtf32(text[i], text[++i]) : text[i];
                if (!checker.test(c))
                {
                    if (!fallback)
                    {
                        throw new XPathException("The text resource contains a character that XML does not allow (x" + c.ToString("X") + ")", "FOUT1190");
                    }
                    c = 0xFFFD;
                }
                sb.append(c);
            }
            return sb.toUnicodeString();
        }
    }
}
