namespace Saxon.Hej.lib
{
    using System;
    using System.IO;
    using Saxon.Ejavax.xml.transform.stream;
    using Saxon.Hej.resource;
    using Saxon.Hej.trans;
    using Saxon.Impl.Overrides;

    /// <summary>The default supplier of unparsed text: reads the resource at the URI itself.</summary>
    public class StandardUnparsedTextResolver : UnparsedTextURIResolver
    {
        public TextReader resolve(Uri absoluteURI, string encoding, Configuration config)
        {
            try
            {
                return ResourceLoader.urlReader(config, absoluteURI.AbsoluteUri, encoding);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is UriFormatException)
            {
                throw new XPathException("Failed to read " + absoluteURI + ": " + e.Message, "FOUT1170");
            }
        }

        /// <summary>
        /// A reader of the text of a StreamSource: its reader if it has one; else its stream, decoded in the
        /// encoding given or, failing that, the encoding inferred from the start of the stream (UTF-8 by
        /// default); else the resource named by its system id. With <paramref name="fallback"/>, malformed
        /// input is read as U+FFFD rather than raising an error. With <paramref name="debug"/>, the inferred
        /// encoding is logged.
        /// </summary>
        /// <exception cref="XPathException">if the source holds nothing to read, or its resource cannot be opened</exception>
        public static TextReader getReaderFromStreamSource(StreamSource source, string encoding, Configuration config, bool debug, bool fallback)
        {
            if (source.getReader() != null)
            {
                return source.getReader();
            }
            Stream stream = source.getInputStream();
            try
            {
                if (stream == null)
                {
                    if (source.getSystemId() == null)
                    {
                        throw new XPathException("The source holds no reader, stream or system id", "FOUT1170");
                    }
                    return ResourceLoader.urlReader(config, source.getSystemId(), encoding);
                }
                if (encoding == null)
                {
                    encoding = stream.CanSeek ? EncodingDetector.inferStreamEncoding(stream, "utf-8", debug ? config.getLogger() : null) : "utf-8";
                }
                return ResourceLoader.getReaderFromStream(stream, encoding, fallback);
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is UriFormatException)
            {
                throw new XPathException("Failed to read " + source.getSystemId() + ": " + e.Message, "FOUT1170");
            }
        }
    }
}
