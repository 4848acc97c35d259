using System.IO;
using File = Saxon.Ejava.io.File;

namespace Saxon.Ejavax.xml.transform.stream
{
    /// <summary>
    /// An XML source held as a byte stream, a character reader, or only a system identifier (URI) to read it from.
    /// </summary>
    public class StreamSource : Source
    {
        private Stream inputStream;
        private TextReader reader;
        private string systemId;

        public StreamSource(Stream inputStream)
        {
            this.inputStream = inputStream;
        }

        public StreamSource(Stream inputStream, string systemId)
        {
            this.inputStream = inputStream;
            this.systemId = systemId;
        }

        public StreamSource(TextReader reader)
        {
            this.reader = reader;
        }

        public StreamSource(TextReader reader, string systemId)
        {
            this.reader = reader;
            this.systemId = systemId;
        }

        public StreamSource(string systemId)
        {
            this.systemId = systemId;
        }

        /// <summary>A source to be read from the file, whose URI becomes the system identifier.</summary>
        public StreamSource(File f)
        {
            systemId = f.toURI().AbsoluteUri;
        }

        public Stream getInputStream() => inputStream;

        public void setInputStream(Stream inputStream)
        {
            this.inputStream = inputStream;
        }

        public TextReader getReader() => reader;

        public string getSystemId() => systemId;

        public void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }
    }
}
