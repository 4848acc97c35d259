namespace Saxon.Hej.serialize
{
    using System.IO;
    using Saxon.Hej.str;

    /// <summary>A UnicodeWriter that sends its output to a .NET TextWriter, which does the encoding.</summary>
    public class UnicodeWriterToWriter : UnicodeWriter
    {
        protected TextWriter writer;

        public UnicodeWriterToWriter(TextWriter writer)
        {
            this.writer = writer;
        }

        public void write(string chars)
        {
            writer.Write(chars);
        }

        public void writeCodePoint(int codePoint)
        {
            if (codePoint < 65536)
            {
                writer.Write((char)codePoint);
            }
            else
            {
                writer.Write(char.ConvertFromUtf32(codePoint));
            }
        }

        public void flush()
        {
            writer.Flush();
        }

        public void close()
        {
            writer.Dispose();
        }
    }
}
