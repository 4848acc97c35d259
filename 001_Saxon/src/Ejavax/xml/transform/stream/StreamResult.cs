using System.IO;

namespace Saxon.Ejavax.xml.transform.stream
{
    /// <summary>
    /// A destination for serialized output: a byte stream, a character writer, or a system identifier (URI) to write to.
    /// </summary>
    public class StreamResult : Result
    {
        private Stream outputStream;
        private TextWriter writer;
        private string systemId;

        public StreamResult(Stream outputStream)
        {
            this.outputStream = outputStream;
        }

        public StreamResult(TextWriter writer)
        {
            this.writer = writer;
        }

        public StreamResult(string systemId)
        {
            this.systemId = systemId;
        }

        public Stream getOutputStream() => outputStream;

        public void setOutputStream(Stream outputStream)
        {
            this.outputStream = outputStream;
        }

        public TextWriter getWriter() => writer;

        public string getSystemId() => systemId;

        public void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }
    }
}
