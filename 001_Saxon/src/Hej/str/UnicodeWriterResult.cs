using Saxon.Ejavax.xml.transform;

namespace Saxon.Hej.str
{
    /// <summary>A <see cref="Result"/> that sends serialized output to a <see cref="UnicodeWriter"/>.</summary>
    public class UnicodeWriterResult : Result
    {
        private readonly UnicodeWriter writer;
        /// <summary>
        /// Only identifies the result; nothing here opens output from it.
        /// </summary>
        private string systemId;

        public UnicodeWriterResult(UnicodeWriter writer, string systemId)
        {
            this.writer = writer;
            this.systemId = systemId;
        }

        public UnicodeWriter getUnicodeWriter()
        {
            return writer;
        }

        public string getSystemId()
        {
            return systemId;
        }

        public void setSystemId(string systemId)
        {
            this.systemId = systemId;
        }
    }
}
