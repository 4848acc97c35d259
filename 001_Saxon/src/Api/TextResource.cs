using System;
using System.IO;
using System.Text;
using Saxon.Hej.resource;

namespace Saxon.Api
{
    /// <summary>
    /// Holds text content from one of several sources: a string, a TextReader, or a Stream with or
    /// without a known encoding. The source given to the constructor decides which of the accessors
    /// below reads from where.
    /// </summary>
    public class TextResource : IResource
    {
        private TextReader? reader;
        private Stream? inputStream;
        private Encoding? encoding;
        /// <summary>
        /// Set by the string constructor or filled in on the first Content read from a reader. It
        /// is never filled from a stream.
        /// </summary>
        private string? _content;

        /// <summary>
        ///   Create a TextResource initialized with a given text string and with a given URI as its (possibly dummy) URI. 
        /// </summary>
        /// <param name="content">The text content of the resource</param>
        /// <param name="systemId">The system ID of the resource</param>
        public TextResource(String content, Uri systemId)
        {
            reader = null;
            _content = content;
            ResourceUri = systemId;
        }


        /// <summary>
        ///   Create a TextResource initialized with a given Reader  and with a given URI as its (possibly dummy) URI. 
        /// </summary>
        /// <param name="reader">The TextReader providing the content of the resource</param>
        /// <param name="systemId">The system ID of the resource</param>
        public TextResource(TextReader reader, Uri systemId)
        {
            this.reader = reader;
            ResourceUri = systemId;
        }

        /// <summary>
        ///   Create a TextResource initialized with a given Stream and encoding and with a given URI as its (possibly dummy) URI. 
        /// </summary>
        /// <param name="stream">The stream providing the content of the resource</param>
        /// <param name="encoding">the character encoding of the resource</param>
        /// <param name="systemId">The system ID of the resource</param>
        public TextResource(Stream stream, Encoding encoding, Uri systemId)
        {
            // The encoding is fixed here, so this resource behaves like the TextReader case and no
            // encoding detection happens later.
            reader = new StreamReader(stream, encoding);
            ResourceUri = systemId;
        }

        /// <summary>
        ///   Create a TextResource initialized with a given Stream and with a given URI as its (possibly dummy) URI. 
        /// </summary>
        /// <param name="stream">The stream providing the content of the resource. If the resource is serialized as XML,
        ///    the encoding will be determined by sniffing the initial bytes.</param>
        /// <param name="systemId">The system ID of the resource</param>
        public TextResource(Stream stream, Uri systemId)
        {
            // Without an encoding the stream is kept raw, and its encoding is inferred each time
            // it is read as text.
            inputStream = stream;
            ResourceUri = systemId;
        }
        
        /// <summary>
        ///   Create a TextResource initialized with a given Stream and with a given URI as its (possibly dummy) URI. 
        /// </summary>
        /// <param name="stream">The stream providing the content of the resource.</param>
        /// <param name="encoding">The character encoding of the resource</param>
        /// <param name="systemId">The system ID of the resource</param>
        public TextResource(Stream stream, Uri systemId, Encoding encoding)
        {
            inputStream = stream;
            this.encoding = encoding;
            ResourceUri = systemId;
        }


        /// <summary>
        /// Create a Resource from a StreamSource
        /// </summary>
        /// <param name="source">the StreamSource supplying the reader or stream and the system ID</param>

        internal TextResource(Saxon.Ejavax.xml.transform.stream.StreamSource source)
        {
            // If the source supplies both a reader and a stream, both are kept. Reader-based paths
            // take priority in Content and TextReader, but InputStream returns the stream.
            if (source.getReader() != null)
            {
                reader = source.getReader();
            }

            if (source.getInputStream() != null)
            { 
                inputStream = source.getInputStream();
            }

            // RelativeOrAbsolute accepts a relative system ID without throwing.
            ResourceUri = source.getSystemId() == null ? null : new Uri(source.getSystemId(), UriKind.RelativeOrAbsolute);
        }


        /// <summary>
        /// Ask whether the resource holds a TextReader
        /// </summary>
        /// <returns>true if the resource contains a TextReader as its content</returns>

        public Boolean hasReader()
        {
            return reader != null;
        }

        /// <summary>
        /// Ask whether the ContentHandler contains an InputStream. 
        /// </summary>
        /// <returns>true if the content handler contains an InputStream</returns>

        public Boolean hasStream()
        {
            return inputStream != null;
        }

        /// <summary>
        /// Get the URI contained in a ContentHandler
        /// </summary>

        public Uri ResourceUri { get; }

        /// <summary>
        /// Return the content of the Resource as a string.
        ///
        /// <para>This method is available only if the Resource has been initialized
        /// with a String, a TextReader, or a Stream</para>
        /// </summary>
        /// <value>the content, as a string</value>

        public String Content
        {
            get
            {
                // The content is cached after the first read from a reader, so a second call does
                // not read the already-closed reader again.
                if (_content != null)
                {
                    return _content;
                }

                if (reader != null)
                {
                    // The reader is consumed and closed here. After this, the TextReader property
                    // returns the cached string, not this closed reader.
                    _content = reader.ReadToEnd();
                    reader.Close();
                    return _content;
                }
                else if (inputStream != null)
                {
                    if (encoding != null)
                    {
                        // Stream content is not cached, so a second call reads from wherever the
                        // stream was left. That is usually its end, which gives an empty string.
                        return new StreamReader(inputStream, encoding).ReadToEnd();
                    }
                    else
                    {
                        // assume no BOM in the input stream
                        string enc = EncodingDetector.inferStreamEncoding(inputStream, "utf-8", null);
                        // The detected name is resolved through Encoding.GetEncoding, which throws
                        // if the name is not a registered encoding.
                        return new StreamReader(inputStream, Encoding.GetEncoding(enc)).ReadToEnd();
                    }
                }
                else
                {
                    // A resource with no source yields an empty string, not null.
                    return "";
                }
            }
        }


        /// <summary>
        /// Return the content of the Resource as a TextReader
        ///
        /// <para>This method is available only if the Resource has been initialized
        /// with a String, a TextReader, or a Stream</para>
        /// </summary>
        /// <value>the content as a TextReader</value>

        public TextReader TextReader
        {
            get
            {
                // The reader is returned as is, so a caller that reads it leaves it consumed for
                // Content.
                if (reader != null && _content == null)
                {
                    return reader;
                }

                if (_content != null)
                {
                    return new StringReader(_content);
                }

                if (inputStream != null)
                {
                    // assume no BOM in the input stream
                    string enc = EncodingDetector.inferStreamEncoding(inputStream, "utf-8", null);
                    // The StreamReader wraps the shared stream, so disposing it also closes
                    // inputStream for any later access.
                    return new StreamReader(inputStream, Encoding.GetEncoding(enc));
                }

                return new StringReader("");
            }
        }

        /// <summary>
        /// Get an InputStream containing the content of the Resource
        ///
        /// <para>This method is available only if the Resource has been initialized
        /// with a String, a TextReader, or a Stream</para>
        /// </summary>
        /// <value>An InputStream containing the content</value>

        public Stream? InputStream
        {
            get
            {
                if (inputStream != null)
                {
                    return inputStream;
                }
                else if (reader != null || _content != null)
                {
                    // Text from a string or reader is re-encoded as UTF-8, whatever encoding it
                    // originally came from.
                    return new MemoryStream(Encoding.UTF8.GetBytes(Content));
                }
                else
                {
                    // This is reached only when no source was supplied.
                    return null;
                }
            }
        }

        /// <summary>
        /// Get an XdmItem containing the content of the Resource
        /// </summary>
        /// <value>An XdmItem containing the content</value>

        public XdmItem GetXdmItem()
        {
            // The value is a string atomic value, so reading it consumes the source in the same
            // way as Content does.
            return new XdmAtomicValue(Content);
        }

        /// <summary>
        /// Get the media type of the resource.
        /// </summary>
        /// <value> Always "text/plain" </value>

        public string ContentType => "text/plain";

    }
}
